/*
 * Hosts the application shell, which has one content area whose screen is replaced by each menu
 * click handler. Each handler builds a new view instance, so no screen keeps its state between
 * visits. The main view model gets Navigate as its NavigateAction, and so does the alerts view
 * model, so these screens can open the contracts, post-dated checks or maintenance screens by
 * string key. The settings screen opens only after the password dialog succeeds and the entered
 * password matches.
 */
using System.Windows;
using System.Windows.Controls;
using GaldaTia.Models;
using GaldaTia.Services;
using GaldaTia.ViewModels;
using GaldaTia.Views;

namespace GaldaTia
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The view model must be set here before the next line casts DataContext to hand it
            // the navigation callback.
            DataContext = new MainViewModel();
            ((MainViewModel)DataContext).NavigateAction = Navigate;
            // The dashboard is the first screen shown at startup.
            SetView(new DashboardView());
        }

        // ── لوحة التحكم والتنبيهات والمستخدمون والإعدادات ──
        private void Dashboard_Click(object sender, RoutedEventArgs e) => SetView(new DashboardView());
        /// <summary>
        /// Alerts gets its own view model wired to Navigate, so choosing an alert can switch
        /// screens by key.
        /// </summary>
        private void Alerts_Click(object sender, RoutedEventArgs e) =>
            SetView(new DashboardAlertsView { DataContext = new DashboardAlertsViewModel { NavigateAction = Navigate } });
        private void Users_Click(object sender, RoutedEventArgs e) => SetView(new UserManagementView());
        private void SocialMedia_Click(object sender, RoutedEventArgs e) => SetView(new SocialMediaView());

        // الإعدادات محمية بكلمة مرور المكتب (Setting.UserPassword)
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new PasswordDialog { Owner = this };
            // Cancelling or closing the dialog returns before the database is read.
            if (dlg.ShowDialog() != true) return;
            // The using statement covers only the comparison, so the context is disposed before
            // the settings view is created. The stored password comes from the first Settings row,
            // and a built-in fallback is used when there is no row or its value is null.
            using (var ctx = new SyrotroDbContext())
                if (dlg.EnteredPassword != (ctx.Settings.FirstOrDefault()?.UserPassword ?? "1234"))
                {
                    MessageBox.Show("❌ كلمة مرور المكتب غير صحيحة.", "الإعدادات", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            SetView(new SettingsView());
        }

        private void Clients_Click(object sender, RoutedEventArgs e) => SetView(new ClientsView());
        private void Properties_Click(object sender, RoutedEventArgs e) => SetView(new PropertiesView());
        private void Treasury_Click(object sender, RoutedEventArgs e) => SetView(new TreasuryView());
        private void Vouchers_Click(object sender, RoutedEventArgs e) => SetView(new FinancialReceiptView());
        private void Reports_Click(object sender, RoutedEventArgs e) => SetView(new FinancialReportsView());
        /// <summary>
        /// Contracts goes through Navigate, so the menu and the key-based callers share one mapping
        /// from key to view.
        /// </summary>
        private void Contracts_Click(object sender, RoutedEventArgs e) => Navigate("Contracts");

        /// <summary>فتح بوابة الموقع على عنوان الموقع المحفوظ في إعدادات الواجهة.</summary>
        private void Portal_Click(object sender, RoutedEventArgs e) =>
            new SyrotroV2PortalWindow(DesktopAdService.ResolveWebsiteBaseUrl()).Show();

        /// <summary>عرض شاشة في منطقة المحتوى.</summary>
        public void SetView(UserControl view) => MainContent.Content = view;

        /// <summary>التنقل بمفتاح الشاشة (من التنبيهات ولوحة التحكم).</summary>
        public void Navigate(string key)
        {
            // A key that matches no case leaves the current screen unchanged.
            switch (key)
            {
                case "Contracts": SetView(new ContractsView()); break;
                case "PostDatedChecks": SetView(new PostDatedChecksView()); break;
                case "Maintenance": SetView(new MaintenanceTicketsView()); break;
            }
        }
    }
}
