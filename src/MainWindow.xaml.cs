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
        }

        /// <summary>عرض شاشة في منطقة المحتوى.</summary>
        public void SetView(UserControl view) => MainContent.Content = view;

        private void Properties_Click(object sender, RoutedEventArgs e) => SetView(new PropertiesView());

        /// <summary>التنقل بمفتاح الشاشة (من التنبيهات ولوحة التحكم).</summary>
        public void Navigate(string key)
        {
            switch (key)
            {
            }
        }
    }
}
