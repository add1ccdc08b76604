/*
 * Code-behind for the contracts view; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaldaTia.Views
{
    public partial class ContractsView : UserControl
    {
        public ContractsView()
        {
            InitializeComponent();
        }
    }
}
