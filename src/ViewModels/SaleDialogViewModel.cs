/*
 * Drives a property sale dialog in which the buyer is either picked from a client list loaded at
 * construction or typed in, and any change to price or rate recomputes the commission amount. On
 * confirm, one database transaction may add a new client, updates the stored property's sale
 * status, archive flag, sale fields and buyer details, adds a sale contract, and adds an income
 * treasury record when the commission is positive. GeneratedContract and Confirmed are set only
 * after commit, and the window bound to this view model is then closed with a true result, while
 * cancel closes it with false. SaleInstallmentItem is a separate bindable row with its own
 * defaults.
 */
using System.Windows;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    /// <summary>
    /// Bindable row whose setters each raise PropertyChanged for their own property; Currency and
    /// Notes turn null into their defaults instead of storing it.
    /// </summary>
    public class SaleInstallmentItem : System.ComponentModel.INotifyPropertyChanged
    {
        private decimal _amount;
        public decimal Amount { get => _amount; set { _amount=value; OnPropertyChanged(nameof(Amount)); } }
        private string _currency = "ر.س";
        public string Currency { get => _currency; set { _currency=value??"ر.س"; OnPropertyChanged(nameof(Currency)); } }
        /// <summary>
        /// Evaluated once per instance at creation, so a new row is due one month after the moment
        /// it was built, time of day included.
        /// </summary>
        private System.DateTime _dueDate = System.DateTime.Now.AddMonths(1);
        public System.DateTime DueDate { get => _dueDate; set { _dueDate=value; OnPropertyChanged(nameof(DueDate)); } }
        private string _notes = "";
        public string Notes { get => _notes; set { _notes=value??""; OnPropertyChanged(nameof(Notes)); } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string? n=null)
            => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));
    }

    public class SaleDialogViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public Property Property { get; }
        public bool Confirmed { get; private set; }
        public Contract? GeneratedContract { get; private set; }

        // ── Buyer ──
        private bool _buyerFromList = true;
        public bool BuyerFromList
        {
            get => _buyerFromList;
            // Raises both BuyerFromList and BuyerExternal so controls bound to either side stay in
            // step. Switching back to the list refills the buyer fields from the selected client,
            // while switching to external leaves the previous values in place to be edited.
            set { _buyerFromList = value; OnPropertyChanged(nameof(BuyerFromList)); OnPropertyChanged(nameof(BuyerExternal)); UpdateBuyerFromClient(); }
        }
        public bool BuyerExternal { get => !_buyerFromList; set => BuyerFromList = !value; }

        public ObservableCollection<Client> Clients { get; } = new();
        private Client? _selectedClient;
        /// <summary>
        /// Choosing a client overwrites any typed buyer fields, but only while BuyerFromList is
        /// true.
        /// </summary>
        public Client? SelectedClient { get => _selectedClient; set { _selectedClient = value; OnPropertyChanged(nameof(SelectedClient)); UpdateBuyerFromClient(); } }

        private string _buyerName = "", _buyerIdentity = "", _buyerMobile = "", _buyerAddress = "";
        public string BuyerName     { get => _buyerName;     set { _buyerName     = value; OnPropertyChanged(nameof(BuyerName)); } }
        public string BuyerIdentity { get => _buyerIdentity; set { _buyerIdentity = value; OnPropertyChanged(nameof(BuyerIdentity)); } }
        public string BuyerMobile   { get => _buyerMobile;   set { _buyerMobile   = value; OnPropertyChanged(nameof(BuyerMobile)); } }
        public string BuyerAddress  { get => _buyerAddress;  set { _buyerAddress  = value; OnPropertyChanged(nameof(BuyerAddress)); } }

        // ── Price & Commission ──
        private decimal _soldPrice;
        /// <summary>
        /// Each setter of SoldPrice and CommissionRate calls RecalcCommission, so CommissionAmount
        /// follows them; setting CommissionAmount directly holds only until one of them changes
        /// again.
        /// </summary>
        public decimal SoldPrice { get => _soldPrice; set { _soldPrice = value; OnPropertyChanged(nameof(SoldPrice)); RecalcCommission(); } }
        private decimal _commissionRate;
        public decimal CommissionRate { get => _commissionRate; set { _commissionRate = value; OnPropertyChanged(nameof(CommissionRate)); RecalcCommission(); } }
        private decimal _commissionAmount;
        public decimal CommissionAmount { get => _commissionAmount; set { _commissionAmount = value; OnPropertyChanged(nameof(CommissionAmount)); } }

        /// <summary>
        /// Kept as text so the user can type it; it is parsed only in Confirm.
        /// </summary>
        private string _saleDate;
        public string SaleDate { get => _saleDate; set { _saleDate = value; OnPropertyChanged(nameof(SaleDate)); } }

        private string _notes = "";
        public string Notes { get => _notes; set { _notes = value; OnPropertyChanged(nameof(Notes)); } }

        public ICommand ConfirmCommand { get; }
        public ICommand CancelCommand  { get; }

        public SaleDialogViewModel(Property property)
        {
            Property      = property;
            // SoldPrice is set while the rate is still 0, so the commission is briefly 0 until
            // CommissionRate is assigned on the next line.
            SoldPrice     = property.Price;
            // A stored rate of zero or below falls back to 2.5 percent.
            CommissionRate = property.CommissionRate > 0 ? property.CommissionRate : 2.5m;
            // In a custom format, "/" is replaced by the current culture's date separator, and
            // Confirm parses the text with the same culture.
            SaleDate      = System.DateTime.Today.ToString("yyyy/MM/dd");

            ConfirmCommand = new RelayCommand(_ => Confirm(), _ => CanConfirm());
            CancelCommand  = new RelayCommand(_ => Cancel());
            LoadClients();
            RecalcCommission();
        }

        /// <summary>
        /// Loads every client ordered by name; on failure a message is shown and the list stays
        /// empty, so only a typed buyer can be used.
        /// </summary>
        private void LoadClients()
        {
            try
            {
                using var db = new SyrotroDbContext();
                foreach (var c in db.Clients.OrderBy(c => c.Name)) Clients.Add(c);
            }
            catch (Exception ex) { System.Windows.MessageBox.Show("تعذّر تحميل العملاء:\n" + ex.Message, "خطأ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); }
        }

        private void UpdateBuyerFromClient()
        {
            // Null client fields become empty strings, so the buyer properties never hold null
            // from this path.
            if (BuyerFromList && SelectedClient != null)
            {
                BuyerName     = SelectedClient.Name ?? "";
                BuyerIdentity = SelectedClient.IdentityNumber ?? "";
                BuyerMobile   = SelectedClient.Mobile ?? "";
                BuyerAddress  = SelectedClient.Address ?? "";
            }
        }

        private void RecalcCommission()
        {
            // Rate is a percentage: 500000 at 2.5 gives 12500.00. Math.Round with no mode rounds a
            // midpoint to even, so 1234.565 becomes 1234.56.
            CommissionAmount = Math.Round(SoldPrice * CommissionRate / 100m, 2);
        }

        /// <summary>
        /// Only price and buyer name are required; identity, mobile and address may stay empty.
        /// </summary>
        private bool CanConfirm() => SoldPrice > 0 && !string.IsNullOrWhiteSpace(BuyerName);

        private void Confirm()
        {
            try
            {
                var saleDate = System.DateTime.Parse(SaleDate); // قبل أي حفظ: تاريخ خاطئ لا يترك مشترياً جديداً
                using var db = new SyrotroDbContext();
                using var tx = db.Database.BeginTransaction(); // المشتري الجديد يُحفظ مع البيع أو لا يُحفظ

                // Ensure buyer client exists
                int? buyerClientId = null;
                // With the list option on but no client selected, the else branch runs and creates
                // a client from the typed fields.
                if (BuyerFromList && SelectedClient != null)
                {
                    buyerClientId = SelectedClient.Id;
                }
                else
                {
                    var newClient = new Client { Name = BuyerName, IdentityNumber = BuyerIdentity, Mobile = BuyerMobile, Address = BuyerAddress, Role = "مشتري" };
                    db.Clients.Add(newClient);
                    // This early save, inside the open transaction, is what gives the new client
                    // an Id to link below.
                    db.SaveChanges();
                    buyerClientId = newClient.Id;
                }

                // Update property
                var prop = db.Properties.Find(Property.Id);
                // If the property row no longer exists, the contract and commission record are
                // still added.
                if (prop != null)
                {
                    prop.SaleStatus      = "مباع";
                    prop.IsArchived      = true;
                    prop.SoldDate        = saleDate;
                    prop.SoldPrice       = SoldPrice;
                    prop.CommissionRate  = CommissionRate;
                    prop.BuyerClientId   = buyerClientId;
                    prop.BuyerName       = BuyerName;
                    prop.BuyerIdentity   = BuyerIdentity;
                    prop.BuyerMobile     = BuyerMobile;
                    prop.BuyerAddress    = BuyerAddress;
                }

                // Create sale contract
                var ct = new Contract
                {
                    PropertyId       = Property.Id,
                    ClientId         = buyerClientId ?? 0,
                    ContractType     = "عقد بيع",
                    StartDate        = saleDate,
                    EndDate          = saleDate,
                    TotalAmount      = SoldPrice,
                    CommissionRate   = CommissionRate,
                    CommissionAmount = CommissionAmount,
                    SellerName       = Property.OwnerName ?? "",
                    SellerIdentity   = Property.CommissionerIdentity ?? "",
                    ContractBuyerName     = BuyerName,
                    ContractBuyerIdentity = BuyerIdentity,
                    ContractBuyerMobile   = BuyerMobile,
                    Notes = Notes,
                    BranchId = AppSession.BranchId == 0 ? null : AppSession.BranchId
                };
                // Property.Id and OwnerName come from the object passed to the constructor, not
                // from the row reloaded above.
                db.Contracts.Add(ct);

                // Commission income transaction
                if (CommissionAmount > 0)
                {
                    // A branch id of 0 is stored as no branch, here and on the contract.
                    db.TreasuryTransactions.Add(new TreasuryTransaction
                    {
                        Type              = "إيراد",
                        Amount            = CommissionAmount,
                        TransactionDate   = saleDate,
                        Description       = $"عمولة بيع عقار #{Property.Id} — {BuyerName}",
                        BranchId          = AppSession.BranchId == 0 ? null : AppSession.BranchId,
                        BranchName        = AppSession.BranchId == 0 ? null : AppSession.BranchName
                    });
                }

                // If anything before Commit throws, the transaction is disposed uncommitted and
                // rolls back, Confirmed stays false and the dialog stays open.
                db.SaveChanges();
                tx.Commit();
                GeneratedContract = ct;
                Confirmed = true;

                // Finds the window whose DataContext is this instance and closes it with a true
                // dialog result.
                foreach (System.Windows.Window w in System.Windows.Application.Current.Windows)
                    if (w.DataContext == this) { w.DialogResult = true; w.Close(); break; }
            }
            catch (Exception ex)
            {
                // The inner exception's message follows on a second line and is empty when there
                // is none.
                System.Windows.MessageBox.Show("خطأ: " + ex.Message + "\n" + ex.InnerException?.Message, "خطأ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Leaves Confirmed false and GeneratedContract null, closing the bound window with a false
        /// result.
        /// </summary>
        private void Cancel()
        {
            foreach (System.Windows.Window w in System.Windows.Application.Current.Windows)
                if (w.DataContext == this) { w.DialogResult = false; w.Close(); break; }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
