/*
 * Code-behind for a view that only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaldaTia.Views;

public partial class SaleContractView : UserControl
{
    public SaleContractView() => InitializeComponent();
}
