/*
 * Drives the maintenance page: it keeps every ticket in AllTickets, a status and priority subset
 * in FilteredTickets, three status counts, and lookup lists of non-archived properties, clients
 * and active technicians. Each write opens its own short-lived database context, reads the ticket
 * again by Id, saves, and then calls LoadData, which refills the lists, recounts the summary and
 * reapplies the filter. Ticket commands take the ticket as their parameter or fall back to
 * SelectedTicket. StartProgress and AssignTechnician move a ticket toward InProgress, and
 * ResolveTicket closes it and can post a maintenance debit to the agency ledger.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    public class MaintenanceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds every ticket, newest first, and is the source for both the summary counts and the
        /// filtered view; only LoadData refills it.
        /// </summary>
        public ObservableCollection<MaintenanceTicket> AllTickets { get; } = new();
        /// <summary>
        /// ApplyFilter rebuilds this list from AllTickets whenever a filter changes or data
        /// reloads; it holds the same ticket instances, not copies.
        /// </summary>
        public ObservableCollection<MaintenanceTicket> FilteredTickets { get; } = new();
        public ObservableCollection<Property> Properties { get; } = new();
        public ObservableCollection<Client> Clients { get; } = new();
        public ObservableCollection<TechnicianDirectory> Technicians { get; } = new();

        // ─── Summary Cards ─────────────────────────────────────────────
        private int _openCount;
        public int OpenCount { get => _openCount; set { _openCount = value; OnPropertyChanged(); } }

        private int _inProgressCount;
        public int InProgressCount { get => _inProgressCount; set { _inProgressCount = value; OnPropertyChanged(); } }

        private int _resolvedCount;
        public int ResolvedCount { get => _resolvedCount; set { _resolvedCount = value; OnPropertyChanged(); } }

        // ─── Filter ────────────────────────────────────────────────────
        public string[] StatusOptions { get; } = { "الكل", "Open", "InProgress", "Resolved" };
        /// <summary>
        /// The first entry of each options array is the no-filter value that ApplyFilter checks
        /// for; the other entries are compared exactly, including case, with ticket Status and
        /// Priority.
        /// </summary>
        public string[] PriorityOptions { get; } = { "الكل", "urgent", "high", "normal", "low" };

        private string _filterStatus = "الكل";
        public string FilterStatus
        {
            get => _filterStatus;
            // Setting a filter rebuilds FilteredTickets at once from the tickets already in
            // memory, with no database query.
            set { _filterStatus = value; OnPropertyChanged(); ApplyFilter(); }
        }

        private string _filterPriority = "الكل";
        public string FilterPriority
        {
            get => _filterPriority;
            set { _filterPriority = value; OnPropertyChanged(); ApplyFilter(); }
        }

        // ─── Selected & Form ───────────────────────────────────────────
        private MaintenanceTicket? _selected;
        public MaintenanceTicket? SelectedTicket
        {
            get => _selected;
            set { _selected = value; OnPropertyChanged(); }
        }

        private int? _formPropertyId;
        public int? FormPropertyId { get => _formPropertyId; set { _formPropertyId = value; OnPropertyChanged(); } }

        private int? _formClientId;
        public int? FormClientId { get => _formClientId; set { _formClientId = value; OnPropertyChanged(); } }

        private int? _formTechnicianId;
        /// <summary>
        /// Used both as the technician for a new ticket and as the technician that AssignTechnician
        /// applies to an existing one.
        /// </summary>
        public int? FormTechnicianId { get => _formTechnicianId; set { _formTechnicianId = value; OnPropertyChanged(); } }

        private string _formIssueTitle = "";
        public string FormIssueTitle { get => _formIssueTitle; set { _formIssueTitle = value; OnPropertyChanged(); } }

        private string _formDescription = "";
        public string FormDescription { get => _formDescription; set { _formDescription = value; OnPropertyChanged(); } }

        private string _formCategory = "";
        public string FormCategory { get => _formCategory; set { _formCategory = value; OnPropertyChanged(); } }

        private string _formPriority = "normal";
        public string FormPriority { get => _formPriority; set { _formPriority = value; OnPropertyChanged(); } }

        private decimal _formEstCost;
        public decimal FormEstCost { get => _formEstCost; set { _formEstCost = value; OnPropertyChanged(); } }

        private string _formNotes = "";
        public string FormNotes { get => _formNotes; set { _formNotes = value; OnPropertyChanged(); } }

        private bool _formDeductOwner = false;
        /// <summary>
        /// This value is stored on the ticket; ResolveTicket later reads the stored flag, not this
        /// field, when deciding on a ledger entry.
        /// </summary>
        public bool FormDeductOwner { get => _formDeductOwner; set { _formDeductOwner = value; OnPropertyChanged(); } }

        private string _newTechnicianName = "";
        public string NewTechnicianName { get => _newTechnicianName; set { _newTechnicianName = value; OnPropertyChanged(); } }

        private decimal _finalCost;
        /// <summary>
        /// This is the cost entered for the resolution step; ResolveTicket writes it to the ticket
        /// and resets it to 0 after a successful save.
        /// </summary>
        public decimal FinalCost { get => _finalCost; set { _finalCost = value; OnPropertyChanged(); } }

        // ─── Commands ──────────────────────────────────────────────────
        public ICommand AddTicketCommand { get; }
        public ICommand StartProgressCommand { get; }
        public ICommand ResolveTicketCommand { get; }
        public ICommand AssignTechnicianCommand { get; }
        public ICommand AddTechnicianCommand { get; }
        public ICommand RefreshCommand { get; }

        public MaintenanceViewModel()
        {
            AddTicketCommand = new RelayCommand(_ => AddTicket());
            StartProgressCommand = new RelayCommand(p => StartProgress(p));
            ResolveTicketCommand = new RelayCommand(p => ResolveTicket(p));
            AssignTechnicianCommand = new RelayCommand(p => AssignTechnician(p));
            AddTechnicianCommand = new RelayCommand(_ => AddTechnician());
            RefreshCommand = new RelayCommand(_ => LoadData());
            LoadData();
        }

        /// <summary>
        /// Each list is cleared just before its query, so an exception part way through leaves that
        /// list empty, later lists with their previous contents, and the summary and filter not
        /// recomputed.
        /// </summary>
        public void LoadData()
        {
            try
            {
                using var db = new SyrotroDbContext();
                AllTickets.Clear();
                foreach (var t in db.MaintenanceTickets.OrderByDescending(t => t.CreatedAt).ToList())
                    AllTickets.Add(t);

                Properties.Clear();
                // Archived properties are excluded, so they cannot be picked for a new ticket.
                foreach (var p in db.Properties.Where(p => !p.IsArchived).OrderBy(p => p.SubType).ToList())
                    Properties.Add(p);

                Clients.Clear();
                foreach (var c in db.Clients.OrderBy(c => c.Name).ToList())
                    Clients.Add(c);

                Technicians.Clear();
                foreach (var t in db.TechnicianDirectory.Where(t => t.IsActive).OrderBy(t => t.Name).ToList())
                    Technicians.Add(t);

                // The summary has to follow the ticket reload, and ApplyFilter rebuilds
                // FilteredTickets from the new AllTickets instances.
                UpdateSummary();
                ApplyFilter();
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine("[Maintenance] LoadData error: " + ex.Message);
            }
        }

        private void AddTicket()
        {
            if (FormPropertyId == null || string.IsNullOrWhiteSpace(FormIssueTitle))
            {
                MessageBox.Show("يرجى تحديد العقار وعنوان البلاغ.", "تنبيه",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                using var db = new SyrotroDbContext();
                // Text fields are trimmed, the status starts as Open with a final cost of 0, and
                // BranchName stays null when AppSession.BranchId is 0 and otherwise takes the
                // session's branch name.
                db.MaintenanceTickets.Add(new MaintenanceTicket
                {
                    PropertyId = FormPropertyId.Value,
                    TenantClientId = FormClientId,
                    TechnicianId = FormTechnicianId,
                    IssueTitle = FormIssueTitle.Trim(),
                    IssueDescription = FormDescription.Trim(),
                    Category = FormCategory.Trim(),
                    Priority = FormPriority,
                    Status = "Open",
                    EstimatedCost = FormEstCost,
                    FinalCost = 0,
                    Currency = "ر.س",
                    Notes = FormNotes.Trim(),
                    DeductFromOwnerLedger = FormDeductOwner,
                    CreatedAt = System.DateTime.Now,
                    BranchName = AppSession.BranchId == 0 ? null : AppSession.BranchName
                });
                db.SaveChanges();
                // The form is reset only after SaveChanges succeeds, so a failed insert keeps the
                // user's input for another attempt.
                ResetForm();
                LoadData();
                MessageBox.Show("تم إضافة البلاغ بنجاح.", "نجاح",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void StartProgress(object? param)
        {
            // A parameter that is not a ticket is ignored in favour of SelectedTicket; with
            // neither, the command does nothing.
            var ticket = param as MaintenanceTicket ?? SelectedTicket;
            if (ticket == null) return;
            // Passing nulls leaves ResolvedAt and FinalCost unchanged; the status becomes
            // InProgress whatever it was before.
            UpdateTicketStatus(ticket.Id, "InProgress", null, null);
        }

        /// <summary>
        /// The confirmation shows FinalCost with two decimals, and that same view-model value, not
        /// the ticket's estimate, becomes the ticket's final cost.
        /// </summary>
        private void ResolveTicket(object? param)
        {
            var ticket = param as MaintenanceTicket ?? SelectedTicket;
            if (ticket == null) return;

            var result = MessageBox.Show(
                $"هل تؤكد إغلاق البلاغ رقم {ticket.Id}؟\nالتكلفة النهائية: {FinalCost:N2} ر.س",
                "تأكيد الإغلاق", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;

            try
            {
                using var db = new SyrotroDbContext();
                // The ticket is read again from the database, so the flag and status checked below
                // are the stored values rather than those of the bound instance.
                var t = db.MaintenanceTickets.FirstOrDefault(t => t.Id == ticket.Id);
                if (t == null) return;
                // This has to be read before the status is overwritten on the next lines, or every
                // resolution would look like a repeat.
                bool alreadyResolved = t.Status == "Resolved"; // خصم المالك قُيِّد عند الإغلاق الأول

                t.Status = "Resolved";
                t.ResolvedAt = System.DateTime.Now;
                t.FinalCost = FinalCost;

                // Example: a ticket with the deduct flag, status InProgress and FinalCost 250 gets
                // one debit of 250 in the ticket's currency; resolving it again with 300 updates
                // FinalCost and ResolvedAt but adds no second entry, and a cost of 0 posts
                // nothing.
                if (t.DeductFromOwnerLedger && FinalCost > 0 && !alreadyResolved)
                {
                    db.AgencyLedger.Add(new AgencyLedgerEntry
                    {
                        TransactionDate = System.DateTime.Now,
                        EntryType = "debit",
                        Amount = FinalCost,
                        BaseAmount = FinalCost,
                        Currency = t.Currency,
                        Category = "maintenance",
                        Description = $"تكلفة صيانة — بلاغ #{t.Id}: {t.IssueTitle}",
                        RelatedPropertyId = t.PropertyId,
                        CreatedAt = System.DateTime.Now
                    });
                }
                // The status change and the ledger entry are written together by this one
                // SaveChanges call.
                db.SaveChanges();
                // Cleared so the next confirmation does not carry over this cost.
                FinalCost = 0;
                LoadData();
                MessageBox.Show("تم إغلاق البلاغ بنجاح.", "نجاح",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AssignTechnician(object? param)
        {
            var ticket = param as MaintenanceTicket ?? SelectedTicket;
            // Without a technician chosen in the form, nothing happens and no message is shown.
            if (ticket == null || FormTechnicianId == null) return;
            try
            {
                using var db = new SyrotroDbContext();
                var t = db.MaintenanceTickets.FirstOrDefault(t => t.Id == ticket.Id);
                if (t == null) return;
                t.TechnicianId = FormTechnicianId;
                // Assignment promotes Open tickets to InProgress; tickets that are already
                // InProgress or Resolved keep their status.
                if (t.Status == "Open") t.Status = "InProgress";
                db.SaveChanges();
                LoadData();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // إضافة فني إلى دليل الفنيين ليُختار في البلاغ أو يُسند إليه
        private void AddTechnician()
        {
            if (string.IsNullOrWhiteSpace(NewTechnicianName)) return;
            try
            {
                using var db = new SyrotroDbContext();
                var technician = new TechnicianDirectory { Name = NewTechnicianName.Trim() };
                db.TechnicianDirectory.Add(technician);
                db.SaveChanges();
                NewTechnicianName = "";
                // الفنيون فقط: إعادة تحميل كل البيانات تفرّغ قائمتي العقار والعميل تحت النموذج
                Technicians.Clear();
                foreach (var t in db.TechnicianDirectory.Where(t => t.IsActive).OrderBy(t => t.Name).ToList())
                    Technicians.Add(t);
                // After SaveChanges the generated Id is on the entity, so the form's technician
                // selection can point at the new entry in the refreshed list.
                FormTechnicianId = technician.Id;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Null resolvedAt or finalCost leaves that column as stored, and any non-null value
        /// overwrites it; it reloads on success and reports failures in a message box.
        /// </summary>
        private void UpdateTicketStatus(int ticketId, string newStatus,
            System.DateTime? resolvedAt, decimal? finalCost)
        {
            try
            {
                using var db = new SyrotroDbContext();
                var t = db.MaintenanceTickets.FirstOrDefault(t => t.Id == ticketId);
                if (t == null) return;
                t.Status = newStatus;
                if (resolvedAt != null) t.ResolvedAt = resolvedAt;
                if (finalCost != null) t.FinalCost = finalCost.Value;
                db.SaveChanges();
                LoadData();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("خطأ: " + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The two conditions apply in sequence, so both must match: InProgress with urgent keeps
        /// only tickets that have both values, and the no-filter value on either side skips that
        /// condition.
        /// </summary>
        private void ApplyFilter()
        {
            FilteredTickets.Clear();
            var src = AllTickets.AsEnumerable();
            if (FilterStatus != "الكل") src = src.Where(t => t.Status == FilterStatus);
            if (FilterPriority != "الكل") src = src.Where(t => t.Priority == FilterPriority);
            foreach (var t in src) FilteredTickets.Add(t);
        }

        private void UpdateSummary()
        {
            // The counts cover all tickets whatever the filter, and a status outside the three
            // known values is counted in none of them.
            OpenCount = AllTickets.Count(t => t.Status == "Open");
            InProgressCount = AllTickets.Count(t => t.Status == "InProgress");
            ResolvedCount = AllTickets.Count(t => t.Status == "Resolved");
        }

        /// <summary>
        /// Restores the new-ticket defaults; FinalCost and NewTechnicianName are not touched here.
        /// </summary>
        private void ResetForm()
        {
            FormPropertyId = null; FormClientId = null; FormTechnicianId = null;
            FormIssueTitle = ""; FormDescription = "";
            FormCategory = ""; FormPriority = "normal"; FormEstCost = 0;
            FormNotes = ""; FormDeductOwner = false;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
