/*
 * Shows and edits the brokers linked to one property. The constructor stores the property id,
 * binds the window to itself and loads the data. Each add or delete opens its own short-lived
 * database context, saves, then calls LoadBrokers, which rebuilds the grid and the share total
 * from the database. PropertyTitle has a plain setter, so bindings see a new value only through
 * the change notification raised after loading. A yes/no radio pair shows or collapses the broker
 * section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GaldaTia.Models;
using GaldaTia.ViewModels;

namespace GaldaTia.Views;

public partial class PropertyBrokersWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Fixed for the window's lifetime; every query and every new broker row is keyed by this id.
    /// </summary>
    private readonly int _propertyId;
    public string PropertyTitle { get; set; } = "";

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    public PropertyBrokersWindow(int propertyId)
    {
        InitializeComponent();
        _propertyId = propertyId;
        // Binding to the window itself is what lets the XAML read PropertyTitle.
        DataContext = this;
        LoadBrokers();
    }

    private void LoadBrokers()
    {
        try
        {
            using var ctx = new SyrotroDbContext();
            // Called on each fresh context before the queries below run.
            ctx.ApplySafeAlterTables();

            var prop = ctx.Properties.FirstOrDefault(p => p.Id == _propertyId);
            // If the property row is missing, the title falls back to the bare id so the window
            // still opens.
            PropertyTitle = prop != null ? $"— عقار #{prop.Id} ({prop.OfferType} — {prop.City} {prop.District})" : $"— عقار #{_propertyId}";
            // PropertyTitle does not notify on set, so the change is raised by hand after
            // assigning it.
            OnPropertyChanged(nameof(PropertyTitle));

            // Ordering by AddedDate keeps the grid in insertion order, so a newly added broker
            // appears last.
            var brokers = ctx.PropertyBrokers.Where(b => b.PropertyId == _propertyId).OrderBy(b => b.AddedDate).ToList();
            BrokersGrid.ItemsSource = brokers;
            // The total is summed from the rows just loaded. For example, shares of 40 and 70 give
            // 110, which RefreshShareTotal shows in red.
            RefreshShareTotal(brokers.Sum(b => b.CommissionShare));
        }
        catch (Exception ex) { MessageBox.Show("خطأ في التحميل: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    private void AddBroker_Click(object sender, RoutedEventArgs e)
    {
        var name = TxtBrokerName.Text.Trim();
        if (string.IsNullOrEmpty(name)) { MessageBox.Show("الرجاء إدخال اسم الوسيط.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

        // Each share is checked only on its own against 0-100. The sum across brokers is not
        // limited here; it is only flagged visually.
        if (!decimal.TryParse(TxtBrokerShare.Text, out decimal share) || share < 0 || share > 100)
        { MessageBox.Show("الرجاء إدخال نسبة صحيحة (0-100).", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

        try
        {
            using var ctx = new SyrotroDbContext();
            var broker = new PropertyBroker { PropertyId = _propertyId, BrokerName = name, BrokerIdentity = TxtBrokerIdentity.Text.Trim(), BrokerMobile = TxtBrokerMobile.Text.Trim(), BrokerAddress = TxtBrokerAddress.Text.Trim(), CommissionShare = share, AddedDate = DateTime.Now };
            ctx.PropertyBrokers.Add(broker);
            ctx.SaveChanges();
            // Inputs are cleared only after SaveChanges succeeds, so a failed save keeps what the
            // user typed.
            TxtBrokerName.Text = ""; TxtBrokerIdentity.Text = ""; TxtBrokerMobile.Text = ""; TxtBrokerAddress.Text = ""; TxtBrokerShare.Text = "0";
            // Reloading instead of appending keeps the grid and the total in step with what the
            // database actually holds.
            LoadBrokers();
        }
        catch (Exception ex) { MessageBox.Show("خطأ في الحفظ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    private void DeleteBroker_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.Button btn) return;
        // The row id comes from the button's Tag. A sender that is not a button, or a Tag that is
        // not an integer, is ignored silently.
        if (!int.TryParse(btn.Tag?.ToString(), out int id)) return;

        if (MessageBox.Show("هل تريد حذف هذا الوسيط؟", "تأكيد الحذف", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

        try
        {
            using var ctx = new SyrotroDbContext();
            var b = ctx.PropertyBrokers.Find(id);
            // A row that is already gone is skipped, but the list is still reloaded.
            if (b != null) { ctx.PropertyBrokers.Remove(b); ctx.SaveChanges(); }
            LoadBrokers();
        }
        catch (Exception ex) { MessageBox.Show("خطأ في الحذف: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    private void RefreshShareTotal(decimal total)
    {
        // N1 gives one decimal place, for example 33.333 is shown as 33.3.
        TxtShareTotal.Text = $"إجمالي النسب: {total:N1}%";
        // Exactly 100 stays green; only totals above 100 turn red.
        TxtShareTotal.Foreground = total > 100 ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.DarkGreen;
    }

    private void BrokersYesNo_Changed(object sender, RoutedEventArgs e)
    {
        // An unset (null) check state counts as "no".
        bool hasBrokers = RbHasBrokersYes.IsChecked ?? false;
        BrokersSection.Visibility = hasBrokers ? Visibility.Visible : Visibility.Collapsed;
    }
}
