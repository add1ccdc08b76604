/*
 * Code-behind for the users view; it only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaldaTia.Views
{
    public partial class UsersView : UserControl
    {
        public UsersView()
        {
            InitializeComponent();
        }
    }
}
