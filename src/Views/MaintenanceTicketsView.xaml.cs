/*
 * Code-behind for a WPF user control; its constructor builds the XAML-declared interface through
 * InitializeComponent.
 */
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using GaldaTia.Services;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Data.Sqlite;

namespace GaldaTia.Views
{
    public partial class MaintenanceTicketsView : UserControl
    {
        public MaintenanceTicketsView() => InitializeComponent();
    }
}
