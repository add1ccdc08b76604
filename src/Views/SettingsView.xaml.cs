/*
 * Copies password box text into the settings view model by hand, because PasswordBox contents are
 * not bound here.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaldaTia.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }

    private void PwdBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is ViewModels.SettingsViewModel vm)
            vm.NewUserPassword = ((PasswordBox)sender).Password;
    }

    private void OfficePwdBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is ViewModels.SettingsViewModel vm && sender is PasswordBox pb)
        {
            // An empty box leaves the stored office password unchanged, whereas the handler above
            // copies even empty text.
            if (!string.IsNullOrEmpty(pb.Password))
                vm.CurrentSettings.UserPassword = pb.Password;
        }
    }
}
