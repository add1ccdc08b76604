using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GaldaTia.ViewModels;
using GaldaTia.Models;

namespace GaldaTia.Views
{
    public partial class ClientsView : UserControl {
        public ClientsView() { InitializeComponent(); }

        private void AddClient_Click(object sender, RoutedEventArgs e) {
            // Assumes the host window is MainWindow; if no host window is found, navigation is
            // skipped.
            MainWindow? main = (MainWindow?)Window.GetWindow(this);
            if (main != null) main.SetView(new AddClientView());
        }

        /// <summary>يفتح نافذة ملف العميل عند الضغط المزدوج على صف في الجدول.</summary>
        private void ClientRow_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only rows bound to a Client open a profile; any other row is ignored.
            if (sender is DataGridRow { DataContext: Client client })
            {
                var win = new ClientProfileView(client)
                {
                    Owner = Window.GetWindow(this)
                };
                // ShowDialog blocks until the profile closes, so the reload below sees any edits
                // made in it.
                win.ShowDialog();

                // حدّث بيانات الجدول بعد الإغلاق لعكس أي تعديلات في الملف.
                if (DataContext is ClientsViewModel vm)
                    vm.LoadClients();
            }
        }
    }
}
