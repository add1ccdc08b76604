using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using GaldaTia.Data.Contracts;
using GaldaTia.Documents;
using GaldaTia.Services;
using GaldaTia.Views.Dialogs;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Data.Sqlite;

namespace GaldaTia.Views
{
    public partial class MaintenanceTicketsView : UserControl
    {
        public MaintenanceTicketsView() => InitializeComponent();
    }
}
