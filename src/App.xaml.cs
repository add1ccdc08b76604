using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.Data.Sqlite;
using GaldaTia.Models;
using GaldaTia.Services;
using GaldaTia.Views;

namespace GaldaTia
{
    public partial class App : Application
    {
        // ─── الجلسة الحالية ───
        public static string LoggedInUser { get; set; } = "";
        public static string LoggedInPermissions { get; set; } = "";
        public static bool IsAdmin { get; set; }

        // ─── الترخيص واللغة ───
        public static bool IsAppActivated { get; set; }
        public static bool BypassLoginTemporarily { get; set; } = false;
        public static string CurrentLanguage { get; set; } = "ar";
        public static SubscriptionStatus SubscriptionState { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            Setting settings;
            try
            {
                using (var db = new SyrotroDbContext())
                {
                    db.Database.EnsureCreated();
                    db.ApplySafeAlterTables();
                }
                using (var conn = new SqliteConnection(SyrotroDbContext.GetConnectionString()))
                {
                    conn.Open();
                    V2SchemaMigration.Apply(conn);
                }
                using var ctx = new SyrotroDbContext();
                settings = ctx.Settings.FirstOrDefault();
            }
            catch (Exception ex)
            {
                MessageBox.Show("تعذّر فتح قاعدة البيانات:\n" + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }
#if DEBUG
            DatabaseSeeder.SeedIfEmpty();
#endif

            if (!AppIntegrityService.VerifyOrInitialize(out var integrityMessage))
            {
                MessageBox.Show(integrityMessage, "فحص سلامة البرنامج", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }

            if (string.IsNullOrWhiteSpace(settings?.AppLanguage))
                new LanguageSelectionWindow().ShowDialog();
            else
            {
                CurrentLanguage = settings.AppLanguage;
                ApplyLanguage(CurrentLanguage);
            }

            IsAppActivated = settings != null && settings.IsActivated &&
                             LicenseService.ValidateKey(LicenseService.GetCurrentHwid(), settings.LicenseKey ?? "");

            BackgroundServices.StartWhatsAppService();
            CloudBackupSyncService.Start();

            if (!IsAppActivated)
                new ActivationView().Show();
            else if (BypassLoginTemporarily)
                OpenMainWindowWithoutLogin();
            else
                new LoginView().Show();

            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            BackgroundServices.StopWhatsAppService();
            base.OnExit(e);
        }

        /// <summary>فتح النافذة الرئيسية مباشرة بعد تحديث حالة الاشتراك كما يفعل تسجيل الدخول.</summary>
        public static void OpenMainWindowWithoutLogin()
        {
            UpdateSubscriptionState(OfflineLicenseService.ResolveStatusAfterLogin(30));
            new MainWindow().Show();
        }

        public static void ApplyLanguage(string lang)
        {
            var culture = lang switch { "en" => "en-US", "fr" => "fr-FR", "tr" => "tr-TR", _ => "ar-SA" };
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(culture);
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            var direction = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            foreach (Window w in Current.Windows)
                w.FlowDirection = direction;
        }

        // ─── الاشتراك ───
        public static void UpdateSubscriptionState(SubscriptionStatus state) => SubscriptionState = state;

        public static bool HasActiveSubscription =>
            SubscriptionState != null && SubscriptionState.IsActive &&
            !SubscriptionState.IsExpired && !SubscriptionState.DeviceTimeTampered;

        public static string GetSubscriptionLockMessage(string feature)
        {
            var s = SubscriptionState;
            string reason = s == null ? "لم يتم التحقق من الاشتراك (وضع التجربة أو قبل تسجيل الدخول)."
                : s.DeviceTimeTampered ? "تم إرجاع ساعة الجهاز إلى الخلف."
                : s.IsExpired && s.LicenseSource != "invalid" ? "انتهت صلاحية الاشتراك."
                : s.StatusMessage;
            var message = $"ميزة «{feature}» مقفلة.\n{reason}";
            if (!string.IsNullOrWhiteSpace(s?.RenewalUrl))
                message += $"\nللتجديد: {s.RenewalUrl}";
            return message;
        }

        public static bool EnsureProtectedFeatureAccess(string feature)
        {
            if (HasActiveSubscription) return true;
            MessageBox.Show(GetSubscriptionLockMessage(feature), "حالة الاشتراك", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
    }
}
