using System.Windows;
using System.Windows.Controls;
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
            DataContext = new MainViewModel();
        }

        /// <summary>عرض شاشة في منطقة المحتوى.</summary>
        public void SetView(UserControl view) => MainContent.Content = view;

        /// <summary>فتح بوابة الموقع على عنوان الموقع المحفوظ في إعدادات الواجهة.</summary>
        private void Portal_Click(object sender, RoutedEventArgs e) =>
            new SyrotroV2PortalWindow(DesktopAdService.ResolveWebsiteBaseUrl()).Show();

        /// <summary>التنقل بمفتاح الشاشة (من التنبيهات ولوحة التحكم).</summary>
        public void Navigate(string key)
        {
            switch (key)
            {
                case "Contracts": SetView(new ContractsView()); break;
            }
        }

        private void Contracts_Click(object sender, RoutedEventArgs e) => Navigate("Contracts");
    }
}
