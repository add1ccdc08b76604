using System.Windows;
using System.Windows.Controls;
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
            ((MainViewModel)DataContext).NavigateAction = Navigate;
        }

        /// <summary>عرض شاشة في منطقة المحتوى.</summary>
        public void SetView(UserControl view) => MainContent.Content = view;

        private void Treasury_Click(object sender, RoutedEventArgs e) => SetView(new TreasuryView());
        private void Vouchers_Click(object sender, RoutedEventArgs e) => SetView(new FinancialReceiptView());
        private void Reports_Click(object sender, RoutedEventArgs e) => SetView(new FinancialReportsView());

        /// <summary>التنقل بمفتاح الشاشة (من التنبيهات ولوحة التحكم).</summary>
        public void Navigate(string key)
        {
            switch (key)
            {
                case "PostDatedChecks": SetView(new PostDatedChecksView()); break;
                case "Maintenance": SetView(new MaintenanceTicketsView()); break;
            }
        }
    }
}
