/*
 * Backs a post-dated check screen by loading every check, client and contract from a fresh
 * SyrotroDbContext into observable collections. The status counts and the status-filtered view are
 * then worked out from the in-memory check list. The commands add a new Pending check from the
 * form fields or change an existing check's status. Each write opens its own context, saves, and
 * calls LoadData, so the collections, counts and filter are rebuilt from the database. Errors are
 * reported in a message box rather than thrown to the caller.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    public class PostDatedChecksViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// AllChecks holds every check, newest DueDate first, and FilteredChecks holds the subset
        /// for FilterStatus. Both are cleared and refilled in place, never replaced, so bindings to
        /// them stay attached.
        /// </summary>
        public ObservableCollection<PostDatedCheck> AllChecks { get; } = new();
        public ObservableCollection<PostDatedCheck> FilteredChecks { get; } = new();
        public ObservableCollection<Client> Clients { get; } = new();
        public ObservableCollection<Contract> Contracts { get; } = new();

        // Summary
        private int _pendingCount;
        private int _clearedCount;
        private int _bouncedCount;
        private int _returnedCount;
        private int _overdueCount;

        /// <summary>
        /// These counts are written only by UpdateSummary, and each setter raises its own change
        /// notification.
        /// </summary>
        public int PendingCount { get => _pendingCount; set { _pendingCount = value; OnPropertyChanged(nameof(PendingCount)); } }
        public int ClearedCount { get => _clearedCount; set { _clearedCount = value; OnPropertyChanged(nameof(ClearedCount)); } }
        public int BouncedCount { get => _bouncedCount; set { _bouncedCount = value; OnPropertyChanged(nameof(BouncedCount)); } }
        public int ReturnedCount { get => _returnedCount; set { _returnedCount = value; OnPropertyChanged(nameof(ReturnedCount)); } }
        public int OverdueCount { get => _overdueCount; set { _overdueCount = value; OnPropertyChanged(nameof(OverdueCount)); } }

        // Filter
        private string _filterStatus = "الكل";
        public string FilterStatus
        {
            get => _filterStatus;
            // Setting the filter reruns ApplyFilter at once, so the visible list follows the
            // selection without needing a command.
            set { _filterStatus = value; OnPropertyChanged(nameof(FilterStatus)); ApplyFilter(); }
        }
        /// <summary>
        /// The first entry is the value ApplyFilter treats as no filter. The others must match,
        /// exactly and case-sensitively, the Status text written by AddCheck and UpdateStatus.
        /// </summary>
        public string[] StatusOptions { get; } = new[] { "الكل", "Pending", "Cleared", "Bounced", "Returned" };

        // New check form
        private string _newCheckNumber = "";
        private string _newBankName = "";
        /// <summary>
        /// DueDate is kept as text in yyyy-MM-dd form, so sorting the text also sorts by date. A
        /// form opened on day D defaults to D plus 30 days.
        /// </summary>
        private string _newDueDate = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd");
        private decimal _newAmount;
        private string _newCurrency = "ر.س";
        /// <summary>
        /// Null leaves the new check with no linked client.
        /// </summary>
        private int? _newClientId;
        private string _newNotes = "";

        public string NewCheckNumber { get => _newCheckNumber; set { _newCheckNumber = value; OnPropertyChanged(nameof(NewCheckNumber)); } }
        public string NewBankName { get => _newBankName; set { _newBankName = value; OnPropertyChanged(nameof(NewBankName)); } }
        public string NewDueDate { get => _newDueDate; set { _newDueDate = value; OnPropertyChanged(nameof(NewDueDate)); } }
        public decimal NewAmount { get => _newAmount; set { _newAmount = value; OnPropertyChanged(nameof(NewAmount)); } }
        public string NewCurrency { get => _newCurrency; set { _newCurrency = value; OnPropertyChanged(nameof(NewCurrency)); } }
        public int? NewClientId { get => _newClientId; set { _newClientId = value; OnPropertyChanged(nameof(NewClientId)); } }
        public string NewNotes { get => _newNotes; set { _newNotes = value; OnPropertyChanged(nameof(NewNotes)); } }

        // Selected
        private PostDatedCheck? _selectedCheck;
        public PostDatedCheck? SelectedCheck { get => _selectedCheck; set { _selectedCheck = value; OnPropertyChanged(nameof(SelectedCheck)); } }
        public ICommand AddCheckCommand { get; }
        public ICommand MarkClearedCommand { get; }
        public ICommand MarkBouncedCommand { get; }
        public ICommand MarkReturnedCommand { get; }
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// All three status commands share UpdateStatus, and the third argument names the date
        /// column to stamp. Returned passes an empty string, so no date is set for it.
        /// </summary>
        public PostDatedChecksViewModel()
        {
            AddCheckCommand = new RelayCommand(_ => AddCheck());
            MarkClearedCommand = new RelayCommand(p => UpdateStatus(p, "Cleared", "ClearedDate"));
            MarkBouncedCommand = new RelayCommand(p => UpdateStatus(p, "Bounced", "BouncedDate"));
            MarkReturnedCommand = new RelayCommand(p => UpdateStatus(p, "Returned", ""));
            RefreshCommand = new RelayCommand(_ => LoadData());
            LoadData();
        }

        public void LoadData()
        {
            try
            {
                // The context is disposed when the try block ends, and the loaded entities outlive
                // it untracked. This is why UpdateStatus looks a check up again by Id in a new
                // context before changing it.
                using var ctx = new SyrotroDbContext();
                AllChecks.Clear();
                foreach (var c in ctx.PostDatedChecks.OrderByDescending(c => c.DueDate).ToList())
                    AllChecks.Add(c);

                Clients.Clear();
                foreach (var c in ctx.Clients.OrderBy(c => c.Name).ToList()) Clients.Add(c);

                Contracts.Clear();
                foreach (var c in ctx.Contracts.OrderByDescending(c => c.Id).ToList()) Contracts.Add(c);

                // The summary and the filter both read AllChecks, so they must run after it is
                // refilled.
                UpdateSummary();
                ApplyFilter();
            }
            catch (Exception ex) { MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void AddCheck()
        {
            // A blank check number, or an amount of zero or less, stops the add. Bank, notes and
            // client are optional.
            if (string.IsNullOrWhiteSpace(NewCheckNumber) || NewAmount <= 0)
            {
                MessageBox.Show("يرجى إدخال رقم الشيك والمبلغ.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                using var ctx = new SyrotroDbContext();
                var check = new PostDatedCheck
                {
                    CheckNumber = NewCheckNumber.Trim(),
                    BankName = NewBankName.Trim(),
                    DueDate = NewDueDate,
                    Amount = NewAmount,
                    Currency = NewCurrency,
                    ClientId = NewClientId,
                    Notes = NewNotes.Trim(),
                    Status = "Pending",
                    CreatedAt = DateTime.Now
                };
                ctx.PostDatedChecks.Add(check);
                ctx.SaveChanges();

                // Currency and client are kept for the next entry, while the other fields are
                // cleared and the due date returns to today plus 30 days.
                NewCheckNumber = ""; NewBankName = ""; NewAmount = 0; NewNotes = "";
                NewDueDate = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd");
                // Reloading brings in the new row with the Id the database assigned to it.
                LoadData();
                MessageBox.Show("تم إضافة الشيك بنجاح.", "نجاح", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex) { MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void UpdateStatus(object? param, string newStatus, string dateField)
        {
            // The command parameter is used when it is a check; otherwise the current selection is
            // used, and with neither the call does nothing.
            var check = param as PostDatedCheck ?? SelectedCheck;
            if (check == null) return;

            // Each known status is mapped to a display word for the confirmation text; any other
            // status is shown as given.
            var statusAr = newStatus switch { "Cleared" => "صرف", "Bounced" => "ارتداد", "Returned" => "إرجاع", _ => newStatus };
            var confirm = MessageBox.Show($"هل تؤكد تسجيل {statusAr} الشيك رقم {check.CheckNumber}؟",
                "تأكيد", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirm != MessageBoxResult.Yes) return;

            try
            {
                using var ctx = new SyrotroDbContext();
                var c = ctx.PostDatedChecks.FirstOrDefault(x => x.Id == check.Id);
                // If the row no longer exists, the method returns without saving or reloading.
                if (c == null) return;
                c.Status = newStatus;
                // The status date uses the same yyyy-MM-dd text format as DueDate.
                var dateVal = DateTime.Now.ToString("yyyy-MM-dd");
                if (dateField == "ClearedDate") c.ClearedDate = dateVal;
                if (dateField == "BouncedDate") c.BouncedDate = dateVal;

                // If bounced, create an alert
                if (newStatus == "Bounced")
                {
                    // The alert is added to the same context, so the single SaveChanges below
                    // writes the status change and the alert together.
                    ctx.DashboardAlerts.Add(new DashboardAlert
                    {
                        AlertType = "check_bounce", Severity = "critical",
                        Title = $"شيك مرتد: {c.CheckNumber}",
                        Body = $"ارتد الشيك رقم {c.CheckNumber} بمبلغ {c.Amount:N2} {c.Currency}",
                        RelatedEntityType = "PostDatedCheck", RelatedEntityId = c.Id,
                        TriggerDate = DateTime.Now, CreatedAt = DateTime.Now
                    });
                }

                ctx.SaveChanges();
                LoadData();
            }
            catch (Exception ex) { MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void ApplyFilter()
        {
            FilteredChecks.Clear();
            // For a specific status, the matching checks are copied into a temporary collection.
            // The sentinel value adds AllChecks as it is, keeping its due-date order.
            var src = FilterStatus == "الكل" ? AllChecks : new ObservableCollection<PostDatedCheck>(AllChecks.Where(c => c.Status == FilterStatus));
            foreach (var c in src) FilteredChecks.Add(c);
        }

        private void UpdateSummary()
        {
            var today = DateTime.Now.Date;
            PendingCount  = AllChecks.Count(c => c.Status == "Pending");
            ClearedCount  = AllChecks.Count(c => c.Status == "Cleared");
            BouncedCount  = AllChecks.Count(c => c.Status == "Bounced");
            ReturnedCount = AllChecks.Count(c => c.Status == "Returned");
            // Overdue counts Pending checks whose DueDate parses to a day before today; text that
            // does not parse is skipped. With today D, a check due D minus 1 counts and one due D
            // does not. Overdue checks are also included in PendingCount.
            OverdueCount  = AllChecks.Count(c => c.Status == "Pending" && DateTime.TryParse(c.DueDate, out var d) && d.Date < today);
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));
    }
}
