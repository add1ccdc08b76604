/*
 * A dialog that builds a SaleDialogViewModel from the given property and exposes the contract that
 * view model produces.
 */
using System.Windows;
using GaldaTia.Models;
using GaldaTia.ViewModels;

namespace GaldaTia.Views;

public partial class SaleDialog : Window
{
    public SaleDialog(Property property)
    {
        InitializeComponent();
        DataContext = new SaleDialogViewModel(property);
    }

    public Contract? GeneratedContract => (DataContext as SaleDialogViewModel)?.GeneratedContract;
}
