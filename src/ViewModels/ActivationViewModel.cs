/*
 * Runs the license activation screen. On construction it fills CurrentHWID from HwidGenerator and
 * wires four commands. Activation needs a non-blank key that LicenseService.ValidateKey accepts
 * for that HWID. It then saves the activated flag, the trimmed key and the HWID into the first
 * Settings row, creating the row if none exists. Next it sets App.IsAppActivated and opens the
 * main window or the login view before closing the window that was active. The demo command clears
 * App.IsAppActivated and opens MainWindow only when a Window is passed as its parameter.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GaldaTia.Models;
using GaldaTia.Services;
using GaldaTia.Views;

namespace GaldaTia.ViewModels
{
    public class ActivationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set once in the constructor; the same value is checked by ValidateKey and saved as
        /// RegisteredHWID.
        /// </summary>
        private string _currentHWID;
        /// <summary>
        /// Bound to the key input; it is passed to ValidateKey as typed but stored trimmed.
        /// </summary>
        private string _inputLicenseKey;

        public string CurrentHWID
        {
            get => _currentHWID;
            set { _currentHWID = value; OnPropertyChanged(nameof(CurrentHWID)); }
        }

        public string InputLicenseKey
        {
            get => _inputLicenseKey;
            set { _inputLicenseKey = value; OnPropertyChanged(nameof(InputLicenseKey)); }
        }

        public ICommand ActivateCommand { get; }
        public ICommand ContinueDemoCommand { get; }
        public ICommand ExitAppCommand { get; }
        public ICommand CopyHwidCommand { get; }

        public ActivationViewModel()
        {
            CurrentHWID = HwidGenerator.GenerateHWID();
            ActivateCommand = new RelayCommand(ActivateSystem);
            ContinueDemoCommand = new RelayCommand(ContinueDemo);
            ExitAppCommand = new RelayCommand(ExecuteExitApp);
            CopyHwidCommand = new RelayCommand(_ =>
            {
                // Clipboard errors are swallowed, so a failed copy shows the user nothing.
                try { Clipboard.SetText(CurrentHWID); } catch { }
            });
        }

        private void ActivateSystem(object parameter)
        {
            // A null, empty or whitespace-only key stops here with a warning, before validation or
            // any database work.
            if (string.IsNullOrWhiteSpace(InputLicenseKey))
            {
                MessageBox.Show("الرجاء إدخال مفتاح الترخيص أولاً.", "مفتاح مفقود",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            bool keyIsValid = LicenseService.ValidateKey(CurrentHWID, InputLicenseKey);
            // A rejected key returns without opening the database, so stored settings stay
            // untouched.
            if (!keyIsValid)
            {
                MessageBox.Show("❌ مفتاح الترخيص غير صحيح. تأكد من المفتاح وحاول مرة أخرى.",
                    "مفتاح خاطئ", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                using (var context = new SyrotroDbContext())
                {
                    // EnsureCreated builds the schema if it is absent, so activation also works on
                    // a first run with no database file.
                    context.Database.EnsureCreated();

                    // Only the first Settings row is used; if the table is empty, a new row is
                    // built with a default office name and currency, zero tax and empty optional
                    // fields.
                    var settings = context.Settings.FirstOrDefault();
                    if (settings == null)
                    {
                        settings = new Setting
                        {
                            OfficeName = "SYROTRO Real Estate",
                            Currency = "USD",
                            TaxPercentage = 0m,
                            IsActivated = true,
                            LicenseKey = InputLicenseKey.Trim(),
                            RegisteredHWID = CurrentHWID,
                            LogoPath = "",
                            AutoBackupPath = "",
                            WhatsAppNumber = "",
                            FacebookUrl = "",
                            InstagramUrl = "",
                            TwitterUrl = "",
                            WebsiteUrl = "",
                            DefaultAdText = "",
                            IsEnglish = false
                        };
                        context.Settings.Add(settings);
                    }
                    else
                    {
                        // An existing row keeps all its other settings; only the three activation
                        // fields are overwritten.
                        settings.IsActivated = true;
                        settings.LicenseKey = InputLicenseKey.Trim();
                        settings.RegisteredHWID = CurrentHWID;
                    }

                    // Nothing is persisted until this call; any exception before or during it goes
                    // to the catch below and leaves App.IsAppActivated unchanged.
                    context.SaveChanges();
                }
                // Set only after a successful save, so the in-memory flag follows what the
                // database holds.
                App.IsAppActivated = true;

                MessageBox.Show("✅ تم تفعيل الترخيص بنجاح! مرحباً بك في نظام عقار.",
                    "تم التفعيل", MessageBoxButton.OK, MessageBoxImage.Information);

                // Captured before the next window is shown, so the new window is not the one
                // closed afterwards.
                var activationWindow = Application.Current.Windows
                    .OfType<Window>()
                    .FirstOrDefault(x => x.IsActive);

                // تخطي شاشة تسجيل الدخول إن كان الخيار مفعّلاً
                if (App.BypassLoginTemporarily)
                {
                    App.OpenMainWindowWithoutLogin();
                }
                else
                {
                    var loginView = new LoginView();
                    loginView.Show();
                }
                // Closing after the next window is open keeps one window alive, which stops WPF's
                // default shutdown mode from ending the app.
                activationWindow?.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ في التفعيل: " + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ContinueDemo(object parameter)
        {
            // Demo mode clears the flag even if an earlier activation set it.
            App.IsAppActivated = false;
            MessageBox.Show("أنت تعمل في وضع التجربة.\nعمليات الحفظ والإضافة والطباعة معطلة حتى تفعيل الترخيص.",
                "وضع التجربة", MessageBoxButton.OK, MessageBoxImage.Warning);

            // Without a Window parameter, only the warning is shown and no main window opens.
            if (parameter is Window demoWindow)
            {
                var mainWindow = new MainWindow();
                mainWindow.Show();
                demoWindow.Close();
            }
        }

        private void ExecuteExitApp(object parameter)
        {
            // Ends the whole application, whatever other windows are open.
            Application.Current.Shutdown();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
