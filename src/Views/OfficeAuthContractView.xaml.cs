using GaldaTia.Data.Contracts;
using GaldaTia.Data.Validation;
using GaldaTia.Documents;
using GaldaTia.Integrations.SyrotroPass;
using GaldaTia.Services;
using GaldaTia.ViewModels;
using GaldaTia.Views.Dialogs;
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
