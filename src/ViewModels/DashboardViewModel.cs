/*
 * Gathers the dashboard's figures, lists and branding from the database once, when the view model
 * is built, and exposes them as change-notifying properties for binding. The constructor wires the
 * reminder command and then runs LoadDashboardData, which opens one SyrotroDbContext and fills
 * each value in turn. The settings and the last five counters each sit in their own try block, so
 * a failure there falls back to the default or sets only that count to zero and does not stop the
 * rest. Each counter setter also raises its matching Has... flag. The reminder command opens its
 * own context, finds the installment's contract and client, and hands a prepared message to a
 * dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    public class DashboardViewModel : INotifyPropertyChanged
    {
        private int _totalClients;
        private int _totalProperties;
        private int _activeContracts;
        private decimal _monthlyRevenue;
        /// <summary>
        /// The percentage texts keep these defaults when there are no non-archived properties,
        /// because the occupancy step only runs when TotalProperties is above zero.
        /// </summary>
        private string _rentedPercentage = "مؤجر: 0%";
        private string _vacantPercentage = "شاغر: 0%";
        private int _pendingChecksCount;
        private int _openTicketsCount;
        private int _radarMatchCount;
        private int _activeAlertsCount;
        private string _officeName = "مكتب SYROTRO العقاري";
        private string _officeLogo;
        private string _newsTickerText = "🏢 مرحباً بكم في نظام عقار بروماكس AKARPROMAX لإدارة العقارات  •  📌 يمكنك متابعة آخر الأخبار والإعلانات عبر موقعنا الرسمي  •  💼 لمزيد من المعلومات تواصل معنا";
        private string _currentAdImagePath;

        public int TotalClients { get => _totalClients; set { _totalClients = value; OnPropertyChanged(nameof(TotalClients)); } }
        public int TotalProperties { get => _totalProperties; set { _totalProperties = value; OnPropertyChanged(nameof(TotalProperties)); } }
        public int ActiveContracts { get => _activeContracts; set { _activeContracts = value; OnPropertyChanged(nameof(ActiveContracts)); } }
        public decimal MonthlyRevenue { get => _monthlyRevenue; set { _monthlyRevenue = value; OnPropertyChanged(nameof(MonthlyRevenue)); } }

        public string RentedPercentage { get => _rentedPercentage; set { _rentedPercentage = value; OnPropertyChanged(nameof(RentedPercentage)); } }
        public string VacantPercentage { get => _vacantPercentage; set { _vacantPercentage = value; OnPropertyChanged(nameof(VacantPercentage)); } }

        /// <summary>
        /// Raising HasPendingChecks alongside the count keeps bindings on the computed flag
        /// current; the other counter setters below follow the same pattern.
        /// </summary>
        public int PendingChecksCount { get => _pendingChecksCount; set { _pendingChecksCount = value; OnPropertyChanged(nameof(PendingChecksCount)); OnPropertyChanged(nameof(HasPendingChecks)); } }
        public bool HasPendingChecks => PendingChecksCount > 0;

        public int OpenTicketsCount { get => _openTicketsCount; set { _openTicketsCount = value; OnPropertyChanged(nameof(OpenTicketsCount)); OnPropertyChanged(nameof(HasOpenTickets)); } }
        public bool HasOpenTickets => OpenTicketsCount > 0;

        public int RadarMatchCount { get => _radarMatchCount; set { _radarMatchCount = value; OnPropertyChanged(nameof(RadarMatchCount)); OnPropertyChanged(nameof(HasRadarMatches)); } }
        public bool HasRadarMatches => RadarMatchCount > 0;

        public int ActiveAlertsCount { get => _activeAlertsCount; set { _activeAlertsCount = value; OnPropertyChanged(nameof(ActiveAlertsCount)); OnPropertyChanged(nameof(HasActiveAlerts)); } }
        public bool HasActiveAlerts => ActiveAlertsCount > 0;

        public ObservableCollection<Property> RecentProperties { get; set; } = new();
        public ObservableCollection<Client> RecentClients { get; set; } = new();
        public ObservableCollection<RentInstallment> DueInstallments { get; set; } = new();
        public ObservableCollection<DashboardAlert> ActiveAlerts { get; set; } = new();

        public string OfficeName { get => _officeName; set { _officeName = value; OnPropertyChanged(nameof(OfficeName)); } }
        public string OfficeLogo { get => _officeLogo; set { _officeLogo = value; OnPropertyChanged(nameof(OfficeLogo)); OnPropertyChanged(nameof(HasLogo)); } }
        /// <summary>
        /// The file is checked on disk each time HasLogo is read, so a stored path to a missing
        /// file reads as no logo; the flag is only re-announced when OfficeLogo is set.
        /// </summary>
        public bool HasLogo => !string.IsNullOrEmpty(OfficeLogo) && File.Exists(OfficeLogo);
        public string NewsTickerText { get => _newsTickerText; set { _newsTickerText = value; OnPropertyChanged(nameof(NewsTickerText)); } }
        public string CurrentAdImagePath { get => _currentAdImagePath; set { _currentAdImagePath = value; OnPropertyChanged(nameof(CurrentAdImagePath)); OnPropertyChanged(nameof(NoAdImages)); } }
        /// <summary>
        /// True both when no path is set and when the set path no longer points to an existing
        /// file.
        /// </summary>
        public bool NoAdImages => string.IsNullOrEmpty(CurrentAdImagePath) || !File.Exists(CurrentAdImagePath);
        public ICommand SendWhatsAppReminderCommand { get; }

        public DashboardViewModel()
        {
            SendWhatsAppReminderCommand = new RelayCommand(SendWhatsAppReminder);
            // Loading runs synchronously inside the constructor, on the thread that creates the
            // view model.
            LoadDashboardData();
        }

        private void LoadDashboardData()
        {
            try
            {
                // One context serves every query in the load and is disposed when the method
                // returns.
                using var ctx = new SyrotroDbContext();
                
                // Load Branding Settings
                try
                {
                    // Only the first settings row is read; a null OfficeName falls back to the
                    // default name, while a null LogoPath is passed through and leaves HasLogo
                    // false.
                    var settings = ctx.Settings.FirstOrDefault();
                    if (settings != null)
                    {
                        OfficeName = settings.OfficeName ?? "مكتب SYROTRO العقاري";
                        OfficeLogo = settings.LogoPath;
                    }
                }
                catch { /* Ignore if settings table or columns are missing */ }

                // KPIs
                var activeProperties = ctx.Properties.Where(p => !p.IsArchived).ToList();
                // Archived properties are left out here, while TotalClients counts every client
                // row.
                TotalProperties = activeProperties.Count;
                TotalClients = ctx.Clients.Count();
                
                // A contract counts as active when its EndDate is at or after the current moment;
                // the start date is not checked.
                ActiveContracts = ctx.Contracts.Count(c => c.EndDate >= DateTime.Now);

                // Calculate monthly revenue from treasury
                int m = DateTime.Now.Month;
                // Month and year are read once so every row is compared against the same values;
                // revenue is the sum of this month's rows whose Type contains the given text.
                int y = DateTime.Now.Year;
                MonthlyRevenue = ctx.TreasuryTransactions
                                    .Where(t => t.TransactionDate.Month == m && t.TransactionDate.Year == y && t.Type.Contains("إيراد"))
                                    .Sum(t => t.Amount);

                // Occupancy Calculation
                if (TotalProperties > 0)
                {
                    // Distinct property ids make a property with two live contracts count once.
                    // Example: 8 non-archived properties with 3 rented gives 37.5, shown as 37.5%
                    // rented and 62.5% vacant.
                    var rentedPropertyCount = ctx.Contracts.Where(c => c.EndDate >= DateTime.Now && ctx.Properties.Any(p => p.Id == c.PropertyId && !p.IsArchived)).Select(c => c.PropertyId).Distinct().Count();
                    double occupancyRatio = (double)rentedPropertyCount / TotalProperties * 100;
                    RentedPercentage = $"مؤجر: {Math.Round(occupancyRatio, 1)}%";
                    VacantPercentage = $"شاغر: {Math.Round(100 - occupancyRatio, 1)}%";
                }

                // Recent Properties
                var recentProps = ctx.Properties.Where(p => !p.IsArchived).OrderByDescending(p => p.Id).Take(5).ToList();
                // The newest five by highest Id are shown; the collection is cleared and refilled
                // because the property setter raises no change notice, so bound controls must keep
                // the same instance.
                RecentProperties.Clear();
                foreach (var p in recentProps) RecentProperties.Add(p);

                // Recent Clients
                var recentCli = ctx.Clients.OrderByDescending(c => c.Id).Take(5).ToList();
                RecentClients.Clear();
                foreach (var c in recentCli) RecentClients.Add(c);

                // Due Installments
                DateTime upcomingDate = DateTime.Now.AddDays(30);
                // There is no lower date bound, so every unpaid installment already overdue is
                // included along with those due within 30 days; earliest first, at most ten.
                var dueInst = ctx.RentInstallments
                                 .Where(i => i.DueDate <= upcomingDate && i.PaymentStatus != "مسدد")
                                 .OrderBy(i => i.DueDate)
                                 .Take(10)
                                 .ToList();
                DueInstallments.Clear();
                foreach (var inst in dueInst) DueInstallments.Add(inst);

                // Smart Alerts
                try
                {
                    // Unread, undismissed alerts are loaded newest first and capped at twenty, so
                    // ActiveAlertsCount never exceeds twenty.
                    var alerts = ctx.DashboardAlerts
                                    .Where(a => !a.IsRead && !a.IsDismissed)
                                    .OrderByDescending(a => a.TriggerDate)
                                    .Take(20)
                                    .ToList();
                    ActiveAlerts.Clear();
                    foreach (var a in alerts) ActiveAlerts.Add(a);
                    ActiveAlertsCount = alerts.Count;
                }
                catch { ActiveAlertsCount = 0; }

                // Pending checks due in next 7 days
                try
                {
                    // DueDate is text here; with both sides in yyyy-MM-dd form, ordinal string
                    // order matches date order, so Compare <= 0 means due on or before seven days
                    // from today, past-due checks included.
                    var limitStr = DateTime.Today.AddDays(7).ToString("yyyy-MM-dd");
                    PendingChecksCount = ctx.PostDatedChecks
                        .Count(c => c.Status == "Pending" && string.Compare(c.DueDate, limitStr) <= 0);
                }
                catch { PendingChecksCount = 0; }

                // Open maintenance tickets
                try
                {
                    // Both Open and InProgress tickets count as open.
                    OpenTicketsCount = ctx.MaintenanceTickets
                        .Count(t => t.Status == "Open" || t.Status == "InProgress");
                }
                catch { OpenTicketsCount = 0; }

                // New radar matches this week
                try
                {
                    // Only matches not yet acted on and created in the last seven days, measured
                    // from now, are counted.
                    var since = DateTime.Now.AddDays(-7);
                    RadarMatchCount = ctx.RadarMatches
                        .Count(m => !m.IsActedOn && m.CreatedAt >= since);
                }
                catch { RadarMatchCount = 0; }
            }
            catch (Exception ex)
            {
                // Any failure outside the inner try blocks ends the load at that point, leaving
                // later values as they were, and is reported to the user.
                MessageBox.Show("تعذّر تحميل بيانات لوحة التحكم:\n" + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SendWhatsAppReminder(object parameter)
        {
            // Any parameter that is not a RentInstallment is ignored silently.
            if (parameter is not RentInstallment inst) return;

            try
            {
                using var ctx = new SyrotroDbContext();
                var contract = ctx.Contracts.FirstOrDefault(c => c.Id == inst.ContractId);
                // A missing contract ends silently, while a missing client or mobile shows a
                // warning.
                if (contract == null) return;

                var client = ctx.Clients.FirstOrDefault(c => c.Id == contract.ClientId);
                if (client == null || string.IsNullOrWhiteSpace(client.Mobile))
                {
                    MessageBox.Show("عذراً، لا يوجد رقم هاتف مسجل لهذا العميل.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Format Mobile (assume KSA starts with 966 or 0)
                string mobile = client.Mobile;
                // A leading 0 becomes 966 and any plus sign is dropped: 0512345678 becomes
                // 966512345678, and +966512345678 becomes 966512345678.
                if (mobile.StartsWith("0")) mobile = "966" + mobile.Substring(1);
                mobile = mobile.Replace("+", "");

                // Compose pro message
                string message = $"عزيزي العميل {client.Name}،\n" +
                                 $"نود تذكيركم بقرب موعد استحقاق دفعة الإيجار للعقار رقم ({contract.PropertyId})\n" +
                                 $"بمبلغ قدره: {inst.Amount} ر.س\n" +
                                 $"والتي تستحق بتاريخ: {inst.DueDate:yyyy-MM-dd}\n" +
                                 $"نرجو المبادرة بالسداد. شكراً لتعاونكم.";
                                 
                // نافذة التأكيد والتعديل تفتح واتساب بنفسها
                new Views.WhatsAppReminderDialog(client.Name, mobile, message).ShowDialog();
            }
            catch (Exception ex)
            {
                // Errors from the lookups or from opening the dialog are reported here.
                MessageBox.Show("تعذر فتح واتساب: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the name when none is passed, though the setters above always
        /// pass it explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string n = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
