/*
 * Backs a user and branch administration screen: it loads users and active branch lookup items
 * from the database into bound collections, holds the fields of a new-user form, and exposes
 * commands to add or delete users, reset passwords, change roles, and add or delete branches. Each
 * command opens its own short-lived SyrotroDbContext, writes its change, then reloads the affected
 * collection so the bound lists match the database. A user's role and branch are written into the
 * Permissions string by BuildPermsWithMeta and read back on load by DetectRole, ExtractBranchId
 * and ExtractBranchName. Database errors caught in each command are reported through Status.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    public class UserManagementViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Read from AppSession on every access; no PropertyChanged is raised for it anywhere here.
        /// </summary>
        public bool CanManageUsers => AppSession.CanManageUsers;
        public bool IsReadOnly    => !CanManageUsers;

        public ObservableCollection<UserRow> Users    { get; } = new();
        public ObservableCollection<BranchItem> Branches { get; } = new();
        /// <summary>
        /// The collection constructor copies AppRoles.All once, at construction.
        /// </summary>
        public ObservableCollection<string>  RoleOptions { get; } = new(AppRoles.All);

        // ── خصائص النموذج ──
        private string _newName     = "";
        private string _newMobile   = "";
        private string _newEmail    = "";
        private string _newPassword = "";
        private string _newRole     = "DataEntry";
        /// <summary>
        /// Branch id and name for the next new user, kept in step by the SelectedBranch setter; 0
        /// with the default label means no branch, and BuildPermsWithMeta then writes no branch
        /// segment.
        /// </summary>
        private int    _newBranchId = 0;
        private string _newBranchName = "الكل";
        private string _status      = "";

        public string NewName     { get => _newName;     set { _newName = value;     OnPropertyChanged(); } }
        public string NewMobile   { get => _newMobile;   set { _newMobile = value;   OnPropertyChanged(); } }
        public string NewEmail    { get => _newEmail;    set { _newEmail = value;    OnPropertyChanged(); } }
        public string NewPassword { get => _newPassword; set { _newPassword = value; OnPropertyChanged(); } }
        /// <summary>
        /// Also raises NewRoleLabel, which is computed from _newRole and would otherwise keep
        /// showing the old label.
        /// </summary>
        public string NewRole     { get => _newRole;     set
            { _newRole = value; OnPropertyChanged(); OnPropertyChanged(nameof(NewRoleLabel)); } }

        public string NewRoleLabel => AppRoles.Label(_newRole);

        public BranchItem? SelectedBranch { get => _selectedBranch;
            // A null selection falls back to id 0 and the default label. AddUser does not reset
            // this, so users added one after another keep the same branch.
            set { _selectedBranch = value; _newBranchId = value?.Id ?? 0; _newBranchName = value?.Name ?? "الكل"; OnPropertyChanged(); } }
        private BranchItem? _selectedBranch;

        public UserRow? SelectedUser { get => _selectedUser;
            // HasSelection is derived from this value, so its change is raised here as well.
            set { _selectedUser = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasSelection)); } }
        private UserRow? _selectedUser;
        public bool HasSelection => SelectedUser != null;

        /// <summary>
        /// HasStatus is raised alongside, so bindings to it update with every message.
        /// </summary>
        public string Status      { get => _status; set { _status = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasStatus)); } }
        public bool HasStatus     => !string.IsNullOrEmpty(Status);

        // ── فرع جديد ──
        private string _newBranchInput = "";
        public string NewBranchInput { get => _newBranchInput; set { _newBranchInput = value; OnPropertyChanged(); } }

        // ── Commands ──
        public ICommand AddUserCommand      { get; }
        public ICommand DeleteUserCommand   { get; }
        public ICommand ResetPasswordCommand { get; }
        public ICommand ChangeRoleCommand   { get; }
        public ICommand AddBranchCommand    { get; }
        public ICommand DeleteBranchCommand { get; }
        public ICommand RefreshCommand      { get; }

        public UserManagementViewModel()
        {
            // User commands are gated by CanManageUsers and branch commands by
            // AppSession.IsSuperAdmin; Refresh passes no predicate. Reload runs last, so both
            // lists are filled by the time the constructor returns.
            AddUserCommand       = new RelayCommand(_ => AddUser(),            _ => CanManageUsers);
            DeleteUserCommand    = new RelayCommand(DeleteUser,                _ => CanManageUsers);
            ResetPasswordCommand = new RelayCommand(ResetPassword,             _ => CanManageUsers);
            ChangeRoleCommand    = new RelayCommand(ChangeRole,                _ => CanManageUsers);
            AddBranchCommand     = new RelayCommand(_ => AddBranch(),          _ => AppSession.IsSuperAdmin);
            DeleteBranchCommand  = new RelayCommand(DeleteBranch,              _ => AppSession.IsSuperAdmin);
            RefreshCommand       = new RelayCommand(_ => Reload(),             null);
            Reload();
        }

        /// <summary>
        /// Branches load before users; the two loads are independent, and each has its own context
        /// and error handling.
        /// </summary>
        private void Reload() { LoadBranches(); LoadUsers(); }

        // ── تحميل الفروع ──
        private void LoadBranches()
        {
            Branches.Clear();
            // Id 0 is a synthetic entry added before the query, so it stays even if the query
            // fails; DeleteBranch refuses to delete it.
            Branches.Add(new BranchItem { Id = 0, Name = "الكل" });
            try
            {
                using var ctx = new SyrotroDbContext();
                // Only active items in the Branch category are loaded, sorted by name, so the
                // SortOrder set by AddBranch does not change this order.
                var list = ctx.LookupItems
                    .Where(l => l.CategoryId == "Branch" && l.IsActive)
                    .OrderBy(l => l.Name).ToList();
                foreach (var b in list)
                    Branches.Add(new BranchItem { Id = b.Id, Name = b.Name });
            }
            catch (Exception ex) { Status = $"خطأ في تحميل الفروع: {ex.Message}"; }
        }

        // ── تحميل المستخدمين ──
        private void LoadUsers()
        {
            Users.Clear();
            try
            {
                using var ctx = new SyrotroDbContext();
                // All users are materialised first, then each Permissions string is parsed for its
                // role and branch.
                var list = ctx.Users.ToList();
                foreach (var u in list)
                {
                    var role   = DetectRole(u.Permissions);
                    var branch = ExtractBranchName(u.Permissions);
                    // A branch id of 0 or below shows the default label even when a name segment
                    // exists; for example, 'x|branch:5:North' gives id 5 and name North.
                    var bid    = ExtractBranchId(u.Permissions);
                    Users.Add(new UserRow
                    {
                        Id          = u.Id,
                        Name        = u.Name,
                        Mobile      = u.Mobile ?? "",
                        Email       = u.Email  ?? "",
                        Role        = role,
                        BranchId    = bid,
                        BranchName  = bid > 0 ? branch : "الكل",
                        Permissions = u.Permissions ?? ""
                    });
                }
            }
            catch (Exception ex) { Status = $"خطأ في تحميل المستخدمين: {ex.Message}"; }
        }

        // ── إضافة مستخدم ──
        private void AddUser()
        {
            // The activation check runs before validation, so an unactivated app shows its warning
            // even for an empty form.
            if (DemoRefusesAddingUsers()) return;
            if (string.IsNullOrWhiteSpace(NewName) || string.IsNullOrWhiteSpace(NewPassword))
            { Status = "⚠️ الاسم وكلمة المرور مطلوبان."; return; }

            try
            {
                // The hash is computed before the duplicate check, so it is computed even when the
                // insert is then refused.
                var hash = GaldaTia.Services.PasswordHasher.Hash(NewPassword);

                var perms = BuildPermsWithMeta(NewRole, _newBranchId, _newBranchName);

                using var ctx = new SyrotroDbContext();
                // The comparison lowercases both sides and trims the input, and names are stored
                // trimmed, so an existing 'Ali' blocks a new ' ali '.
                if (ctx.Users.Any(u => u.Name.ToLower() == NewName.ToLower().Trim()))
                { Status = "⚠️ المستخدم موجود مسبقاً."; return; }

                ctx.Users.Add(new User
                {
                    Name         = NewName.Trim(),
                    Mobile       = NewMobile,
                    Email        = NewEmail,
                    PasswordHash = hash,
                    Permissions  = perms
                });
                ctx.SaveChanges();
                Status = $"✅ تم إضافة المستخدم [{NewName}] بدور: {AppRoles.Label(NewRole)}";

                // The chained assignment sets each field to the empty string, and each setter
                // raises its own notification. NewRole returns to DataEntry, while the branch
                // selection is kept.
                NewName = NewPassword = NewMobile = NewEmail = "";
                NewRole = "DataEntry";
                // Only users are reloaded, because this command does not change branches.
                LoadUsers();
            }
            catch (Exception ex) { Status = $"❌ خطأ: {ex.Message}"; }
        }

        // ── حذف مستخدم ──
        private void DeleteUser(object? param)
        {
            var u = param as UserRow;
            if (u == null) return;
            // The guard matches the name 'admin' in any letter case; it checks the name, not the
            // role.
            if (u.Name.ToLower() == "admin") { Status = "⚠️ لا يمكن حذف حساب المدير الرئيسي."; return; }

            var ok = MessageBox.Show($"حذف المستخدم [{u.Name}]؟", "تأكيد",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (ok != MessageBoxResult.Yes) return;

            try
            {
                using var ctx = new SyrotroDbContext();
                var user = ctx.Users.Find(u.Id);
                // If the row no longer exists, the success message is still set and the reload
                // drops the stale row.
                if (user != null) { ctx.Users.Remove(user); ctx.SaveChanges(); }
                Status = $"✅ تم حذف [{u.Name}].";
                LoadUsers();
            }
            catch (Exception ex) { Status = $"❌ {ex.Message}"; }
        }

        // ── إعادة تعيين كلمة المرور ──
        private void ResetPassword(object? param)
        {
            var u = param as UserRow;
            if (u == null) return;

            // InputBox returns an empty string on cancel, so the check below treats cancel the
            // same as blank input and stops.
            var newPassword = Microsoft.VisualBasic.Interaction.InputBox(
                $"كلمة المرور الجديدة للمستخدم [{u.Name}]:",
                "إعادة تعيين كلمة المرور", "");
            if (string.IsNullOrWhiteSpace(newPassword)) return;

            try
            {
                var hash = GaldaTia.Services.PasswordHasher.Hash(newPassword);
                using var ctx = new SyrotroDbContext();
                var user = ctx.Users.Find(u.Id);
                // No reload follows, because UserRow holds no password data.
                if (user != null) { user.PasswordHash = hash; ctx.SaveChanges(); }
                Status = $"✅ تم تغيير كلمة مرور [{u.Name}].";
            }
            catch (Exception ex) { Status = $"❌ {ex.Message}"; }
        }

        // ── تغيير الدور ──
        private void ChangeRole(object? param)
        {
            var u = param as UserRow;
            // Both a row parameter and a current selection are required, but the new values come
            // from the passed row, not from SelectedUser.
            if (u == null || SelectedUser == null) return;
            try
            {
                // The whole Permissions string is rebuilt from role and branch, so any other
                // tokens in the old string are replaced.
                var perms = BuildPermsWithMeta(u.Role, u.BranchId, u.BranchName);
                using var ctx = new SyrotroDbContext();
                var user = ctx.Users.Find(u.Id);
                if (user != null) { user.Permissions = perms; ctx.SaveChanges(); }
                Status = $"✅ تم تحديث دور [{u.Name}] إلى: {AppRoles.Label(u.Role)}.";
                LoadUsers();
            }
            catch (Exception ex) { Status = $"❌ {ex.Message}"; }
        }

        // ── إضافة فرع ──
        private void AddBranch()
        {
            // Blank input returns without setting any Status message.
            if (string.IsNullOrWhiteSpace(NewBranchInput)) return;
            try
            {
                using var ctx = new SyrotroDbContext();
                ctx.LookupItems.Add(new LookupItem
                {
                    CategoryId = "Branch",
                    Name       = NewBranchInput.Trim(),
                    IsActive   = true,
                    SortOrder  = 99
                });
                ctx.SaveChanges();
                Status = $"✅ تم إضافة الفرع [{NewBranchInput}].";
                // The input is cleared only after Status is formatted, so the message still shows
                // the entered name.
                NewBranchInput = "";
                LoadBranches();
            }
            catch (Exception ex) { Status = $"❌ {ex.Message}"; }
        }

        // ── حذف فرع ──
        private void DeleteBranch(object? param)
        {
            var b = param as BranchItem;
            // Id 0 is the synthetic entry from LoadBranches and has no database row.
            if (b == null || b.Id == 0) return;
            var ok = MessageBox.Show($"حذف الفرع [{b.Name}]؟", "تأكيد",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (ok != MessageBoxResult.Yes) return;
            try
            {
                using var ctx = new SyrotroDbContext();
                var branch = ctx.LookupItems.Find(b.Id);
                if (branch != null) { ctx.LookupItems.Remove(branch); ctx.SaveChanges(); }
                Status = $"✅ تم حذف الفرع [{b.Name}].";
                LoadBranches();
            }
            catch (Exception ex) { Status = $"❌ {ex.Message}"; }
        }

        // ── مساعدات ──
        // النسخة التجريبية لا تضيف موظفين (كما في UsersViewModel)
        internal static bool DemoRefusesAddingUsers()
        {
            // When the app is activated it returns false with no message; otherwise it shows the
            // warning and returns true so the caller stops.
            if (App.IsAppActivated) return false;
            MessageBox.Show("عذراً، إضافة الموظفين غير متاحة في النسخة التجريبية (Demo). الرجاء تفعيل البرنامج.", "تنبيه الحماية", MessageBoxButton.OK, MessageBoxImage.Warning);
            return true;
        }

        /// <summary>
        /// Builds the stored permission string from three parts: the role's base permissions from
        /// AppSession, a tag for three named roles, and a branch segment when branchId is positive.
        /// For example, Accountant with branch 5 named North gives base|accountant|branch:5:North,
        /// while SuperAdmin with branch 0 gives only the base permissions.
        /// </summary>
        private static string BuildPermsWithMeta(string role, int branchId, string branchName)
        {
            var basePerms = AppSession.BuildPermissionsForRole(role);
            var tag = role switch
            {
                "BranchManager" => "branch_manager",
                "Accountant"    => "accountant",
                "DataEntry"     => "data_entry",
                _               => ""
            };
            var full = tag.Length > 0 ? $"{basePerms}|{tag}" : basePerms;
            if (branchId > 0) full += $"|branch:{branchId}:{branchName}";
            return full;
        }

        private static string DetectRole(string? perms)
        {
            // Order matters: the admin check wins first, then branch_manager is tested before
            // accountant. Contains matches substrings anywhere in the string. A null or unmatched
            // string gives DataEntry.
            if (Perm.Has(perms ?? "", "admin")) return "SuperAdmin";
            else if (perms?.Contains("branch_manager") == true) return "BranchManager";
            else if (perms?.Contains("accountant") == true) return "Accountant";
            else return "DataEntry";
        }

        /// <summary>
        /// Takes the first '|' token that starts with 'branch:' and returns its third ':' segment.
        /// A null string, no such token, or fewer than three segments gives the default label;
        /// 'a|branch:5:North' gives North.
        /// </summary>
        internal static string ExtractBranchName(string? perms)
        {
            if (perms == null) return "الكل";
            var parts = perms.Split('|');
            var branchPart = parts.FirstOrDefault(p => p.StartsWith("branch:"));
            if (branchPart == null) return "الكل";
            var segs = branchPart.Split(':');
            return segs.Length >= 3 ? segs[2] : "الكل";
        }

        /// <summary>
        /// Uses the same token search as ExtractBranchName but returns the second segment as an
        /// int. A null string, no token, or an unparsable segment gives 0, so 'branch:x:North'
        /// gives 0.
        /// </summary>
        internal static int ExtractBranchId(string? perms)
        {
            if (perms == null) return 0;
            var parts = perms.Split('|');
            var branchPart = parts.FirstOrDefault(p => p.StartsWith("branch:"));
            if (branchPart == null) return 0;
            var segs = branchPart.Split(':');
            return segs.Length >= 2 && int.TryParse(segs[1], out int id) ? id : 0;
        }

        // ── INotifyPropertyChanged ──
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills n with the calling property's name when no argument is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? n = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }

    // صف مستخدم في شاشة إدارة المستخدمين
    public class UserRow
    {
        public int    Id          { get; set; }
        public string Name        { get; set; } = "";
        public string Mobile      { get; set; } = "";
        public string Email       { get; set; } = "";
        public string Role        { get; set; } = "";
        public int    BranchId    { get; set; }
        public string BranchName  { get; set; } = "";
        /// <summary>
        /// The raw stored string, kept alongside the Role and BranchId parsed from it.
        /// </summary>
        public string Permissions { get; set; } = "";
    }

    // عنصر فرع في القوائم المنسدلة (إدارة المستخدمين والتقارير)
    public class BranchItem
    {
        /// <summary>
        /// 0 marks the synthetic entry built in LoadBranches; other values are LookupItem ids.
        /// </summary>
        public int    Id   { get; set; }
        public string Name { get; set; } = "";
    }
}
