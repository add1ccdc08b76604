/*
 * Code-behind for the financial receipt view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace GaldaTia.Views
{
    public partial class FinancialReceiptView : UserControl
    {
        public FinancialReceiptView()
        {
            InitializeComponent();
        }
    }
}
