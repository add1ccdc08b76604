/*
 * Hosts the properties list and opens the dialogs it needs. Once loaded, it subscribes to the view
 * model's sale and office-authorization requests. Button handlers take the Property from the
 * clicked element's DataContext. Dialogs that need owner data get rows loaded fresh from the
 * database by LoadOwnerships and a per-property folder from PropertyDir, which creates that folder
 * on disk as a side effect.
 */
using GaldaTia.Models;
using GaldaTia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GaldaTia.Views
{
    public partial class PropertiesView : UserControl
    {
        public PropertiesView()
        {
            InitializeComponent();
            Loaded += (_, _) =>
            {
                // Subscription happens in Loaded, when DataContext is expected to be set. A
                // DataContext that is not a PropertiesViewModel leaves both requests unhandled.
                if (DataContext is ViewModels.PropertiesViewModel vm)
                {
                    vm.RequestOpenSaleDialog += OpenSaleDialog;
                    vm.RequestOfficeAuthorization += OpenOfficeAuthorizationDialog;
                }
            };
        }

        private void OpenSaleDialog(Property prop)
        {
            // Setting Owner to the containing window keeps the modal dialog above that window
            // while it is open.
            var dlg = new SaleDialog(prop) { Owner = Window.GetWindow(this) };
            dlg.ShowDialog();
        }

        private void OpenOfficeAuthorizationDialog(Property prop)
        {
            var dlg = new OfficeAuthorizationWindow(prop, LoadOwnerships(prop), PropertyDir(prop)) { Owner = Window.GetWindow(this) };
            dlg.ShowDialog();
        }

        private void Acknowledgment_Click(object sender, RoutedEventArgs e)
        {
            // A click from an element whose DataContext is not a Property is ignored.
            if ((sender as FrameworkElement)?.DataContext is not Property prop) return;
            // prop.Id is passed as the serial that the acknowledgment prints in its header and
            // body.
            var dlg = new PrintAcknowledgmentWindow(prop, LoadOwnerships(prop), prop.Id, PropertyDir(prop)) { Owner = Window.GetWindow(this) };
            dlg.ShowDialog();
        }

        private void Brokers_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not Property prop) return;
            var dlg = new PropertyBrokersWindow(prop.Id) { Owner = Window.GetWindow(this) };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Loads the property's ownerships, then looks up each client by id; ownerships whose
        /// client is missing are skipped. On a database error a message is shown and the rows
        /// gathered so far are returned, possibly none.
        /// </summary>
        private static System.Collections.ObjectModel.ObservableCollection<GaldaTia.ViewModels.OwnershipRow> LoadOwnerships(Property prop)
        {
            var ownerships = new System.Collections.ObjectModel.ObservableCollection<GaldaTia.ViewModels.OwnershipRow>();
            try
            {
                using var db = new SyrotroDbContext();
                var ownRows = db.Ownerships.Where(o => o.PropertyId == prop.Id).ToList();
                foreach (var o in ownRows)
                {
                    // Find issues one lookup per ownership unless the client is already tracked by
                    // this context. Null client fields become empty strings in the row.
                    var cl = db.Clients.Find(o.ClientId);
                    if (cl != null)
                    {
                        ownerships.Add(new GaldaTia.ViewModels.OwnershipRow
                        {
                            ClientId = cl.Id,
                            ClientName = cl.Name ?? "",
                            ClientMobile = cl.Mobile ?? "",
                            ClientIdentityNumber = cl.IdentityNumber ?? "",
                            Percentage = o.Percentage
                        });
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show("تعذّر تحميل الملاك:\n" + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error); }
            return ownerships;
        }

        /// <summary>
        /// The base folder comes from the first Settings row's DocumentsBasePath. If that is null
        /// or blank, or the read fails, a folder under the application directory is used. For
        /// example, base B and Id 7 give B\Property_7.
        /// </summary>
        private static string PropertyDir(Property prop)
        {
            string baseDir;
            try
            {
                using var db = new SyrotroDbContext();
                baseDir = db.Settings.FirstOrDefault()?.DocumentsBasePath ?? "";
            }
            catch { baseDir = ""; }
            if (string.IsNullOrWhiteSpace(baseDir)) baseDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SYROTRO_Files");

            string propertyDir = System.IO.Path.Combine(baseDir, $"Property_{prop.Id}");
            // CreateDirectory keeps an existing folder, so repeated calls on each dialog open
            // reuse the same path. Its exceptions are not caught here.
            System.IO.Directory.CreateDirectory(propertyDir);
            return propertyDir;
        }

        private void AddProperty_Click(object sender, RoutedEventArgs e)
        {
            // Navigation goes through the hosting MainWindow, and the null check covers a control
            // that is not in any window.
            var main = (MainWindow)Window.GetWindow(this);
            main?.SetView(new AddPropertyView());
        }
    }
}
