/*
 * Modal password prompt. Each edit copies the typed password into EnteredPassword. Enter or the
 * confirm button sets DialogResult to true and closes; cancel sets it to false.
 */
using System.Windows;
using System.Windows.Input;

namespace GaldaTia.Views
{
    public partial class PasswordDialog : Window
    {
        public string EnteredPassword { get; private set; } = "";

        public PasswordDialog()
        {
            InitializeComponent();
            // Focus waits for Loaded, since the box can take keyboard focus only once the window
            // is shown.
            Loaded += (_, _) => PwdBox.Focus();
        }

        private void PwdBox_PasswordChanged(object sender, RoutedEventArgs e) => EnteredPassword = PwdBox.Password;
        private void PwdBox_KeyDown(object sender, KeyEventArgs e) { if (e.Key == Key.Enter) Confirm_Click(sender, e); }
        private void Confirm_Click(object sender, RoutedEventArgs e) { DialogResult = true; Close(); }
        private void Cancel_Click(object sender, RoutedEventArgs e) { DialogResult = false; Close(); }
    }
}
