/*
 * Code-behind for the dashboard; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace GaldaTia.Views
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
