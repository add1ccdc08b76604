/*
 * Signs a user in against the Users table, fills the application's session state and can remember
 * the credentials on disk. The constructor first creates a default admin when no users exist, then
 * preloads saved credentials so the view can fill its PasswordBox from SavedPassword. DoLogin
 * checks the input, finds the user by name and verified password, upgrades a legacy hash, sets App
 * and AppSession, saves or deletes the credential file, resolves subscription state, then opens
 * MainWindow and closes the login window. Unexpected errors are written to a log file and shown.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        private string _username = "";
        private string _errorMessage = "";
        private bool _rememberMe;

        public string Username
        {
            get => _username;
            set { _username = value; OnPropertyChanged(nameof(Username)); }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            // HasError is raised together with ErrorMessage so visibility bindings follow the
            // text.
            set { _errorMessage = value; OnPropertyChanged(nameof(ErrorMessage)); OnPropertyChanged(nameof(HasError)); }
        }

        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        public ICommand LoginCommand { get; }

        // Set by the View from the PasswordBox (WPF does not support TwoWay binding on PasswordBox)
        public string Password { get; set; } = "";

        public bool RememberMe
        {
            get => _rememberMe;
            set { _rememberMe = value; OnPropertyChanged(nameof(RememberMe)); }
        }

        // Store saved password separately so the View can set the PasswordBox
        public string SavedPassword { get; private set; } = "";

        public LoginViewModel()
        {
            LoginCommand = new RelayCommand(DoLogin);
            // Creating the admin first means a fresh database has an account before any saved name
            // is shown.
            EnsureDefaultAdminExists();
            LoadSavedCredentials();
        }

        private void DoLogin(object _)
        {
            try
            {
                // Whitespace-only input counts as empty; the error is shown through ErrorMessage
                // and nothing is queried.
                if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
                {
                    ErrorMessage = "يرجى إدخال اسم المستخدم وكلمة المرور.";
                    return;
                }

                using var ctx = new SyrotroDbContext();
                // The name filter runs in the database, case-insensitively against the trimmed
                // input; AsEnumerable moves password verification into memory, and if several
                // users share the name the first whose hash verifies wins.
                var user = ctx.Users.Where(u =>
                    u.Name.ToLower() == Username.ToLower().Trim()).AsEnumerable()
                    .FirstOrDefault(u => GaldaTia.Services.PasswordHasher.Verify(Password, u.PasswordHash));

                if (user == null)
                {
                    ErrorMessage = "❌ اسم المستخدم أو كلمة المرور غير صحيحة.";
                    return;
                }
                // A legacy hash is replaced with a current one from the password just verified and
                // saved in the same context.
                if (GaldaTia.Services.PasswordHasher.IsLegacy(user.PasswordHash))
                {
                    user.PasswordHash = GaldaTia.Services.PasswordHasher.Hash(Password);
                    ctx.SaveChanges();
                }

                // Set session context
                App.LoggedInUser = user.Name;
                // Null permissions become an empty string; IsAdmin goes through Perm.Has, so any
                // text containing the admin key grants it.
                App.LoggedInPermissions = user.Permissions ?? "";
                App.IsAdmin = Perm.Has(user.Permissions, Perm.Admin);
                AppSession.InitFromLogin(user, UserManagementViewModel.ExtractBranchId(user.Permissions),
                    UserManagementViewModel.ExtractBranchName(user.Permissions));

                // When RememberMe is off, any earlier saved credentials are deleted.
                if (RememberMe)
                    SaveCredentials();
                else
                    ClearSavedCredentials();

                // ---- Evaluate subscription state before opening main window ----
                var state = GaldaTia.Services.OfflineLicenseService.ResolveStatusAfterLogin(30);
                // The subscription state is stored before MainWindow is built, so the new window
                // sees it.
                App.UpdateSubscriptionState(state);

                // Open main window and close login
                var mainWindow = new MainWindow();
                // The main window is shown before the subscription messages so they appear over
                // it.
                mainWindow.Show();
                
                // Alert about subscription state
                if (state.DeviceTimeTampered || state.IsExpired)
                {
                    // Tampering or expiry shows the lock message; the warning below only appears
                    // when neither applies and zero to seven days remain.
                    MessageBox.Show(App.GetSubscriptionLockMessage("الرسم والطباعة"), 
                                    "حالة الاشتراك", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (state.DaysRemaining >= 0 && state.DaysRemaining <= 7)
                {
                    MessageBox.Show(state.StatusMessage, "تنبيه الاشتراك", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // Only the first open LoginView is closed, and only after the main window exists,
                // so the application keeps a window open throughout.
                foreach (System.Windows.Window w in System.Windows.Application.Current.Windows)
                {
                    if (w is Views.LoginView)
                    {
                        w.Close();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Up to two levels of inner exceptions are added to the details shown.
                var details = "خطأ:\n" + ex.Message;
                if (ex.InnerException != null)
                    details += "\n\nالسبب الداخلي:\n" + ex.InnerException.Message;
                if (ex.InnerException?.InnerException != null)
                    details += "\n\nالسبب الثالث:\n" + ex.InnerException.InnerException.Message;

                // The full exception goes to a relative path, so the log lands in the current
                // working directory; a write failure is ignored.
                try { System.IO.File.WriteAllText("login_error.log", ex.ToString(), System.Text.Encoding.UTF8); } catch { }
                ErrorMessage = "❌ خطأ غير متوقع: " + ex.Message;
                System.Windows.MessageBox.Show(details, "تفاصيل الخطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ---- Credential Memory ----
        private static readonly string _credFile =
            System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "remember.json");

        private void LoadSavedCredentials()
        {
            try
            {
                // With no file the fields keep their defaults and RememberMe stays false.
                if (!System.IO.File.Exists(_credFile)) return;
                var json = System.IO.File.ReadAllText(_credFile);
                var dict = System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, string>>(json);
                if (dict == null) return;
                
                // The username is applied even when no password entry follows.
                if (dict.TryGetValue("u", out string? u))
                    Username = u;
                if (dict.TryGetValue("p", out string? enc) && !string.IsNullOrEmpty(enc))
                {
                    byte[] encryptedBytes = Convert.FromBase64String(enc);
                    // CurrentUser scope means only the same Windows user can decrypt; a failure
                    // jumps to the catch, keeping the username already set and leaving RememberMe
                    // false.
                    byte[] decryptedBytes = System.Security.Cryptography.ProtectedData.Unprotect(encryptedBytes, null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                    // Password decoded: pass to View via SavedPassword
                    Password = System.Text.Encoding.UTF8.GetString(decryptedBytes);
                    SavedPassword = Password;
                }
                // RememberMe is set only after every earlier step succeeded.
                RememberMe = true;
            }
            catch { }
        }

        private void SaveCredentials()
        {
            try
            {
                // The password is encrypted for the current Windows user and stored as Base64 next
                // to the username under the keys u and p.
                byte[] encryptedBytes = System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(Password), null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                string enc = Convert.ToBase64String(encryptedBytes);
                var dict = new System.Collections.Generic.Dictionary<string, string> { { "u", Username }, { "p", enc } };
                System.IO.File.WriteAllText(_credFile, System.Text.Json.JsonSerializer.Serialize(dict));
            }
            catch { }
        }

        private void ClearSavedCredentials()
        {
            // A missing file or a failed delete is treated as nothing to do.
            try { if (System.IO.File.Exists(_credFile)) System.IO.File.Delete(_credFile); }
            catch { }
        }

        private static void EnsureDefaultAdminExists()
        {
            try
            {
                using var ctx = new SyrotroDbContext();
                // Only runs when the table is empty; the name and permissions are both the admin
                // key, so Perm.Has treats the account as admin.
                if (!ctx.Users.Any())
                {
                    var hash = GaldaTia.Services.PasswordHasher.Hash("admin123");
                    ctx.Users.Add(new User
                    {
                        Name = Perm.Admin,
                        Mobile = "",
                        Email = "",
                        PasswordHash = hash,
                        Permissions = Perm.Admin
                    });
                    ctx.SaveChanges();
                }
            }
            catch { }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
