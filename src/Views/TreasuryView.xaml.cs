/*
 * Code-behind for the treasury view; it only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaldaTia.Views
{
    public partial class TreasuryView : UserControl
    {
        public TreasuryView()
        {
            InitializeComponent();
        }
    }
}
