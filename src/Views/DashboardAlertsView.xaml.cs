/*
 * Code-behind for dashboard alerts; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace GaldaTia.Views
{
    public partial class DashboardAlertsView : UserControl
    {
        public DashboardAlertsView()
        {
            InitializeComponent();
        }
    }
}
