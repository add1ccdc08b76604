/*
 * Defines the user roles and a static session that turns a logged-in user's pipe-style permission
 * string into role flags and capability checks, plus two bindable entry types for a client's
 * phones and addresses. InitFromLogin must run first: it fills the static session fields that
 * every role and capability property reads, and mirrors some of them into App. Role checks nest,
 * so a higher role passes every lower check, and several capabilities can also be granted by a
 * named permission token through Perm.Has.
 */
namespace GaldaTia.ViewModels
{
    /// <summary>
    /// أدوار المستخدمين في النظام
    /// SuperAdmin     → يرى كل شيء، يدير الفروع والمستخدمين
    /// BranchManager  → يدير فرعه فقط
    /// Accountant     → يضيف سندات وشيكات فرعه
    /// DataEntry      → يضيف العملاء والعقارات والصيانة فقط، لا يرى الحذف
    /// </summary>
    public static class AppRoles
    {
        /// <summary>
        /// These exact strings are what Role holds and what the switches in Label and
        /// BuildPermissionsForRole match on, so renaming a value changes every comparison.
        /// </summary>
        public const string SuperAdmin    = "SuperAdmin";
        public const string BranchManager = "BranchManager";
        public const string Accountant    = "Accountant";
        public const string DataEntry     = "DataEntry";

        public static readonly string[] All =
            { SuperAdmin, BranchManager, Accountant, DataEntry };

        /// <summary>
        /// Any string that matches no known role is returned unchanged as its own label, so null or
        /// empty input comes back as is.
        /// </summary>
        public static string Label(string role) => role switch
        {
            SuperAdmin    => "مدير النظام",
            BranchManager => "مدير فرع",
            Accountant    => "محاسب",
            DataEntry     => "موظف إدخال بيانات",
            _             => role
        };
    }

    // ============================================================
    //  AppSession: مركز التحكم بالصلاحيات والجلسة الحالية
    // ============================================================
    public static class AppSession
    {
        // --- الأدوار الأساسية ---
        public static bool IsSuperAdmin   => Role == AppRoles.SuperAdmin
                                           || Perm.Has(Permissions, "admin");
        /// <summary>
        /// Checks cascade upward: a SuperAdmin is also a BranchManager, and both count as
        /// Accountant on the next line, so Role BranchManager makes CanViewReports true without any
        /// token.
        /// </summary>
        public static bool IsBranchManager=> Role == AppRoles.BranchManager || IsSuperAdmin;
        public static bool IsAccountant   => Role == AppRoles.Accountant    || IsBranchManager;

        // --- صلاحيات مبنية على الدور ---
        public static bool CanDelete          => IsSuperAdmin || Perm.Has(Permissions, "delete");
        /// <summary>
        /// True for every role except DataEntry; a DataEntry user passes only when IsSuperAdmin is
        /// true through the "admin" token.
        /// </summary>
        public static bool CanEditReceipt     => Role != AppRoles.DataEntry || IsSuperAdmin;
        public static bool CanViewAllBranches => IsSuperAdmin;
        public static bool CanManageUsers     => IsSuperAdmin || Perm.Has(Permissions, "manage_users");
        /// <summary>
        /// Export, view, checks and technician rights come either from the role chain or from a
        /// single named token, so a DataEntry user holding "view_reports" can still view reports.
        /// </summary>
        public static bool CanExportReports   => IsAccountant || Perm.Has(Permissions, "export_reports");
        public static bool CanViewReports     => IsAccountant || Perm.Has(Permissions, "view_reports");
        public static bool CanManageChecks    => IsAccountant || Perm.Has(Permissions, "manage_checks");
        public static bool CanAssignTech      => IsBranchManager || Perm.Has(Permissions, "assign_technician");
        public static bool CanManageSettings  => IsSuperAdmin || Perm.Has(Permissions, "manage_settings");

        // --- الفرع الفعّال ---
        public static int EffectiveBranchId => CanViewAllBranches ? 0 : BranchId;

        // --- بناء قائمة الصلاحيات حسب الدور ---
        public static string BuildPermissionsForRole(string role) => role switch
        {
            AppRoles.SuperAdmin    => "admin",
            AppRoles.BranchManager => string.Join("|", "clients","properties","contracts",
                                                       "treasury","print","view_reports",
                                                       "export_reports","manage_maintenance","manage_checks"),
            AppRoles.Accountant    => string.Join("|", "treasury","print","contracts",
                                                       "view_reports","export_reports","manage_vouchers","manage_checks"),
            AppRoles.DataEntry     => string.Join("|", "clients","properties","manage_maintenance"),
            _                      => ""
        };

        // --- تحميل الجلسة من نموذج المستخدم ---
        public static void InitFromLogin(Models.User user, int branchId = 0, string branchName = "الكل")
        {
            // Permissions is assigned before the role is chosen because the "admin" test and
            // IsSuperAdmin read this static property, not the user object.
            UserId      = user.Id.ToString();
            UserName    = user.Name;
            Permissions = user.Permissions ?? "";
            BranchId    = branchId;
            BranchName  = branchName;

            // تحديد الدور من الصلاحيات
            if (Perm.Has(Permissions, "admin"))
                Role = AppRoles.SuperAdmin;
            else if (user.Permissions?.Contains("branch_manager") == true)
                Role = AppRoles.BranchManager;
            else if (user.Permissions?.Contains("accountant") == true)
                Role = AppRoles.Accountant;
            else
                Role = AppRoles.DataEntry;

            // توافق مع الكود القديم
            App.LoggedInUser        = user.Name;
            // A null permission string is stored as empty here, matching the session field.
            App.LoggedInPermissions = user.Permissions ?? "";
            // Read after Role is set, so App.IsAdmin reflects the new user rather than the
            // previous session.
            App.IsAdmin             = IsSuperAdmin;
        }

        // --- متغيرات الجلسة ---
        public static string UserId      { get; set; } = "0";
        public static string UserName    { get; set; } = "";
        /// <summary>
        /// The defaults leave a session that has not logged in with the lowest role and no
        /// permission tokens.
        /// </summary>
        public static string Role        { get; set; } = AppRoles.DataEntry;
        public static int    BranchId    { get; set; } = 0;
        public static string BranchName  { get; set; } = "الكل";
        public static string Permissions { get; set; } = "";
    }

    // ============================================================
    //  ClientPhoneEntry: موبايل في قائمة الهواتف
    // ============================================================
    public class ClientPhoneEntry : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Each setter raises PropertyChanged on every assignment, even when the value is
        /// unchanged, so bound views refresh each time.
        /// </summary>
        private string _phoneNumber = "";
        public string PhoneNumber
        {
            get => _phoneNumber;
            set { _phoneNumber = value; OnPropertyChanged(); }
        }

        private string _label = "أساسي";
        public string Label
        {
            get => _label;
            set { _label = value; OnPropertyChanged(); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills n with the calling property's name, so setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this,
                new System.ComponentModel.PropertyChangedEventArgs(n));
    }

    // ============================================================
    //  ClientAddressEntry: عنوان في قائمة العناوين
    // ============================================================
    public class ClientAddressEntry : System.ComponentModel.INotifyPropertyChanged
    {
        private string _addressText = "";
        public string AddressText
        {
            get => _addressText;
            set { _addressText = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// New address entries start with this default label until the user changes it.
        /// </summary>
        private string _label = "محل الإقامة";
        public string Label
        {
            get => _label;
            set { _label = value; OnPropertyChanged(); }
        }

        private string _mapLink = "";
        public string MapLink
        {
            get => _mapLink;
            set { _mapLink = value; OnPropertyChanged(); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this,
                new System.ComponentModel.PropertyChangedEventArgs(n));
    }
}
