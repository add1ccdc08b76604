/*
 * Code-behind for a WPF user control whose constructor does nothing beyond building its
 * XAML-declared interface.
 */
using GaldaTia.Services;
using GaldaTia.ViewModels;
using Microsoft.Data.Sqlite;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;

namespace GaldaTia.Views
{
    public partial class OfficeAuthContractView : UserControl
    {
        public OfficeAuthContractView()
        {
            InitializeComponent();
        }
    }
}
