/*
 * Login window that copies the PasswordBox value to and from the view model by hand, since
 * Password is not bindable.
 */
using System.Windows;
using GaldaTia.ViewModels;

namespace GaldaTia.Views
{
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
            // Restores the saved password once the window has loaded.
            Loaded += (_, _) =>
            {
                // حارس: استرجاع كلمة المرور المحفوظة فقط عند وجودها.
                if (DataContext is LoginViewModel vm && !string.IsNullOrEmpty(vm.SavedPassword))
                    PasswordBox.Password = vm.SavedPassword;
            };
        }

        /// <summary>
        /// The restore above also raises this event, which copies the saved password back into the
        /// view model.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginViewModel vm)
                vm.Password = ((System.Windows.Controls.PasswordBox)sender).Password;
        }
    }
}
