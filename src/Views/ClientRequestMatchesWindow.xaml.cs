/*
 * Window listing properties that match one client request; its view model receives both the
 * request and a reference to this window.
 */
using System.Windows;
using GaldaTia.Models;
using GaldaTia.ViewModels;

namespace GaldaTia.Views
{
    /// <summary>نافذة عرض العقارات المطابقة لطلب عميل محدد.</summary>
    public partial class ClientRequestMatchesWindow : Window
    {
        public ClientRequestMatchesWindow(ClientRequest request)
        {
            InitializeComponent();
            DataContext = new ClientRequestMatchesViewModel(request, this);
        }
    }
}
