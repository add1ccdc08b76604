/*
 * Collects a new client's details from the form and stores them through
 * ClientsViewModel.AddClient. After a successful save, or on cancel, the main window shows a fresh
 * clients list. The role choices are the names of active ClientRole lookup items, ordered by
 * SortOrder.
 */
using System.Windows;
using System.Windows.Controls;
using GaldaTia.Models;
using GaldaTia.ViewModels;

namespace GaldaTia.Views
{
    /// <summary>إضافة عميل جديد (فرد أو مجموعة).</summary>
    public partial class AddClientView : UserControl
    {
        public AddClientView()
        {
            InitializeComponent();
            using var db = new SyrotroDbContext();
            RoleBox.ItemsSource = db.LookupItems.Where(i => i.CategoryId == "ClientRole" && i.IsActive)
                .OrderBy(i => i.SortOrder).Select(i => i.Name).ToList();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Each text field is trimmed, so a name of only spaces becomes empty and AddClient
            // rejects it.
            var client = new Client
            {
                Name = NameBox.Text.Trim(),
                Mobile = MobileBox.Text.Trim(),
                IdentityNumber = IdentityBox.Text.Trim(),
                Address = AddressBox.Text.Trim(),
                Role = RoleBox.Text.Trim(),
                MaxFinancialCapacity = CapacityBox.Text.Trim(),
                LocationLink = LocationBox.Text.Trim(),
                IsGroup = IsGroupBox.IsChecked == true,
                GroupName = GroupNameBox.Text.Trim(),
                GroupRole = GroupRoleBox.Text.Trim()
            };
            // A validation message or a thrown exception leaves the form open with its input
            // intact. Only a successful save reaches the switch to the clients view.
            try
            {
                var error = ClientsViewModel.AddClient(client);
                if (error != null) { MessageBox.Show(error, "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            (Window.GetWindow(this) as MainWindow)?.SetView(new ClientsView());
        }

        /// <summary>
        /// Nothing is saved. If the control is not inside a MainWindow, the call does nothing.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
            => (Window.GetWindow(this) as MainWindow)?.SetView(new ClientsView());
    }
}
