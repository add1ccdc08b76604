/*
 * Copies the password box text into the view model's NewPassword when the add-user button is
 * clicked, because PasswordBox.Password cannot be data-bound.
 */
using System.Windows;
using System.Windows.Controls;
using GaldaTia.ViewModels;

namespace GaldaTia.Views
{
    public partial class UserManagementView : UserControl
    {
        public UserManagementView()
        {
            InitializeComponent();
        }

        private void AddUser_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is UserManagementViewModel vm)
                vm.NewPassword = PwdBox.Password;
        }
    }
}
