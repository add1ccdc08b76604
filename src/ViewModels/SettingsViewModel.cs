using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GaldaTia.Models;
using GaldaTia.Services;

namespace GaldaTia.ViewModels
{
    // إعدادات المكتب (SettingsView) وحسابات التواصل (SocialMediaView)
    public class SettingsViewModel : INotifyPropertyChanged
    {
        public Setting CurrentSettings { get; }

        // ── مستخدم جديد ──
        private string _newUserName = "";
        public string NewUserName { get => _newUserName; set { _newUserName = value; OnPropertyChanged(); } }
        public string NewUserPassword { get; set; } = "";
        public ObservableCollection<RoleCheckItem> PermissionItems { get; } = new();

        public ICommand AddUserCommand { get; }
        public ICommand SaveSettingsCommand { get; }
        public ICommand BackupNowCommand { get; }

        public SettingsViewModel()
        {
            // The first settings row, or an unsaved one with Id 0 when the table is empty, which
            // decides Add versus Update on save.
            using (var ctx = new SyrotroDbContext())
                CurrentSettings = ctx.Settings.FirstOrDefault() ?? new Setting();

            // This fixed order is the order the permission checkboxes appear in.
            foreach (var key in new[] { Perm.Admin, Perm.Clients, Perm.Properties, Perm.Contracts,
                                        Perm.Treasury, Perm.Social, Perm.Print, Perm.Delete })
                PermissionItems.Add(new RoleCheckItem(key));

            AddUserCommand      = new RelayCommand(_ => AddUser());
            SaveSettingsCommand = new RelayCommand(_ => SaveSettings());
            BackupNowCommand    = new RelayCommand(_ => BackupNow());
        }

        private void AddUser()
        {
            // The demo check runs before validation, so an unactivated copy shows only the demo
            // notice.
            if (UserManagementViewModel.DemoRefusesAddingUsers()) return;
            if (string.IsNullOrWhiteSpace(NewUserName) || string.IsNullOrWhiteSpace(NewUserPassword))
            {
                MessageBox.Show("الاسم وكلمة المرور مطلوبان.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                // التجزئة نفسها التي يتحقق منها تسجيل الدخول
                var hash = PasswordHasher.Hash(NewUserPassword);
                using var ctx = new SyrotroDbContext();
                ctx.Users.Add(new User
                {
                    Name         = NewUserName.Trim(),
                    Mobile       = "",
                    Email        = "",
                    PasswordHash = hash,
                    Permissions  = string.Join("|", PermissionItems.Where(p => p.IsChecked).Select(p => p.Label))
                });
                ctx.SaveChanges();
                MessageBox.Show($"✅ تم إضافة المستخدم [{NewUserName}].", "نجاح", MessageBoxButton.OK, MessageBoxImage.Information);
                NewUserName = "";
                // Clears all checkboxes so the next user starts with none.
                foreach (var p in PermissionItems) p.IsChecked = false;
            }
            catch (Exception ex) { MessageBox.Show("❌ " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void SaveSettings()
        {
            try
            {
                using var ctx = new SyrotroDbContext();
                // A settings object not found at load has Id 0 and is inserted; otherwise every
                // column is updated through a fresh context.
                if (CurrentSettings.Id == 0) ctx.Settings.Add(CurrentSettings);
                else ctx.Settings.Update(CurrentSettings);
                ctx.SaveChanges();
                MessageBox.Show("✅ تم حفظ الإعدادات.", "الإعدادات", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex) { MessageBox.Show("❌ " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void BackupNow()
        {
            try
            {
                // The returned path of the created archive is shown to the user.
                var zip = CloudBackupSyncService.CreateManualBackupToFolder(CurrentSettings.AutoBackupPath);
                MessageBox.Show("✅ تم إنشاء النسخة الاحتياطية:\n" + zip, "نسخ احتياطي", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex) { MessageBox.Show("❌ تعذّر النسخ الاحتياطي: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string n = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
