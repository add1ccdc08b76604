/*
 * Code-behind for financial reports; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace GaldaTia.Views
{
    public partial class FinancialReportsView : UserControl
    {
        public FinancialReportsView()
        {
            InitializeComponent();
        }
    }
}
