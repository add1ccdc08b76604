/*
 * Window showing one client's profile, backed by a view model built from the client passed in.
 */
using System.Windows;
using GaldaTia.Models;
using GaldaTia.ViewModels;

namespace GaldaTia.Views
{
    public partial class ClientProfileView : Window
    {
        public ClientProfileView(Client client)
        {
            InitializeComponent();
            DataContext = new ClientProfileViewModel(client);
        }
    }
}
