/*
 * Builds the dashboard's alert list by merging saved, non-dismissed alert records with alerts
 * computed live from contracts, post-dated checks and maintenance tickets. LoadAlerts runs first
 * from the constructor and again on refresh: it fills Alerts, recomputes the counters and badge,
 * and then rebuilds FilteredList through ApplyFilter. Alerts is the master list that the counters
 * are computed from, and FilteredList is the sorted view shown for the selected filter option. The
 * dismiss and mark-read commands change the in-memory items and write back to the database only
 * for alerts that have a database Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    public class DashboardAlertsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        // ── Navigation callback ──────────────────────────────────
        public System.Action<string>? NavigateAction { get; set; }

        // ── Top-bar badge ────────────────────────────────────────
        private int _unreadCount;
        /// <summary>
        /// HasUnread and UnreadLabel are computed from UnreadCount and have no setters, so this
        /// setter raises change notifications for them as well.
        /// </summary>
        public int UnreadCount { get => _unreadCount; set { _unreadCount = value; OnPropertyChanged(nameof(UnreadCount)); OnPropertyChanged(nameof(HasUnread)); OnPropertyChanged(nameof(UnreadLabel)); } }
        public bool HasUnread => UnreadCount > 0;
        /// <summary>
        /// Returns an empty string at zero so the badge shows no number.
        /// </summary>
        public string UnreadLabel => UnreadCount > 0 ? $"{UnreadCount}" : "";

        // ── Summary counters ───────────────────────────────────
        private int _totalContract;
        public int TotalContractAlerts { get => _totalContract; set { _totalContract = value; OnPropertyChanged(nameof(TotalContractAlerts)); } }

        private int _totalChecks;
        /// <summary>
        /// This counter groups every alert type that starts with "check_", so alerts saved in the
        /// database with other check types are counted here too.
        /// </summary>
        public int TotalCheckAlerts { get => _totalChecks; set { _totalChecks = value; OnPropertyChanged(nameof(TotalCheckAlerts)); } }

        private int _totalMaint;
        public int TotalMaintenanceAlerts { get => _totalMaint; set { _totalMaint = value; OnPropertyChanged(nameof(TotalMaintenanceAlerts)); } }

        // ── Collections ──────────────────────────────────────────
        public ObservableCollection<AlertItem> Alerts { get; } = new();
        public ObservableCollection<AlertItem> FilteredList { get; } = new();

        private string _filterType = "الكل";
        /// <summary>
        /// Setting this property re-runs ApplyFilter immediately, so a binding change updates
        /// FilteredList without a reload.
        /// </summary>
        public string FilterType { get => _filterType; set { _filterType = value; OnPropertyChanged(nameof(FilterType)); ApplyFilter(); } }
        /// <summary>
        /// Only the first option has no arm in ApplyFilter's switch, so it falls to the default arm
        /// and shows every alert.
        /// </summary>
        public ObservableCollection<string> FilterOptions { get; } = new() { "الكل", "العقود", "الشيكات", "الصيانة" };

        // ── Commands ─────────────────────────────────────────────
        public ICommand RefreshCommand     { get; }
        public ICommand DismissAllCommand  { get; }
        public ICommand DismissCommand     { get; }
        public ICommand MarkReadCommand    { get; }
        public ICommand NavigateAlertCommand { get; }

        /// <summary>
        /// The RelayCommand instances are created before LoadAlerts, so the database is queried
        /// synchronously while the view model is being constructed.
        /// </summary>
        public DashboardAlertsViewModel()
        {
            RefreshCommand       = new RelayCommand(_ => LoadAlerts());
            DismissAllCommand    = new RelayCommand(_ => DismissAll());
            DismissCommand       = new RelayCommand(DismissOne);
            MarkReadCommand      = new RelayCommand(MarkRead);
            NavigateAlertCommand = new RelayCommand(NavigateToAlert);
            LoadAlerts();
        }

        // ── Load ────────────────────────────────────────────────
        public void LoadAlerts()
        {
            // FilteredList keeps its old items until ApplyFilter runs at the end of this method.
            Alerts.Clear();
            var now   = DateTime.Now;
            var in30   = now.AddDays(30);
            var in60   = now.AddDays(60);

            // This outer try catches failures in creating the context or loading saved alerts.
            // Each live source below has its own try, so a failure in one source does not skip the
            // others. On any failure the counters and filter still run on whatever was added.
            try
            {
                using var ctx = new SyrotroDbContext();

                // 1. Load saved DashboardAlerts (non-dismissed)
                var dbAlerts = ctx.DashboardAlerts
                    .Where(a => !a.IsDismissed)
                    .OrderByDescending(a => a.TriggerDate)
                    .Take(50)
                    .ToList();

                // Saved alerts are added before any live alerts, so the exists checks below let a
                // saved record suppress a live alert for the same entity.
                foreach (var a in dbAlerts)
                    Alerts.Add(new AlertItem
                    {
                        Id               = a.Id,
                        AlertType        = a.AlertType,
                        Severity         = a.Severity,
                        Title            = a.Title,
                        Body             = a.Body,
                        RelatedEntityType = a.RelatedEntityType,
                        RelatedEntityId  = a.RelatedEntityId,
                        IsRead           = a.IsRead,
                        TriggerDate      = a.TriggerDate
                    });

                // 2. Live: contracts expiring in 30 days (warning / critical)
                try
                {
                    var exp30 = ctx.Contracts
                        .Where(c => c.EndDate >= now.Date && c.EndDate <= in30).ToList();
                    foreach (var c in exp30)
                    {
                        // Days truncates toward zero, so an end date 10.6 days ahead gives 10
                        // (warning), and one 7.9 days ahead gives 7 (critical).
                        int days = (c.EndDate - now).Days;
                        // The match requires the contract_expiry type, so a saved alert of another
                        // type on the same contract does not block this one.
                        bool exists = Alerts.Any(a => a.RelatedEntityType == "Contract" && a.RelatedEntityId == c.Id && a.AlertType == "contract_expiry");
                        if (exists) continue;
                        // Id 0 marks an alert that is not stored, so dismissing it or marking it
                        // read changes only memory, and the next load builds it again.
                        Alerts.Add(new AlertItem
                        {
                            Id = 0,   // not in DB → live alert
                            AlertType = "contract_expiry",
                            Severity  = days <= 7 ? "critical" : "warning",
                            Title     = $"🗓️ عقد ينتهي خلال {days} يوم",
                            Body      = $"العقد رقم {c.Id} — العقار {c.PropertyId} — ينتهي بتاريخ {c.EndDate:yyyy/MM/dd}",
                            RelatedEntityType = "Contract",
                            RelatedEntityId   = c.Id,
                            IsRead      = false,
                            TriggerDate = now
                        });
                    }

                    // contracts expiring 31-60 days (info)
                    var exp60 = ctx.Contracts
                        .Where(c => c.EndDate > in30 && c.EndDate <= in60).ToList();
                    foreach (var c in exp60)
                    {
                        // Unlike the 30-day check, any existing Contract alert blocks this one,
                        // whatever its type.
                        bool exists = Alerts.Any(a => a.RelatedEntityType == "Contract" && a.RelatedEntityId == c.Id);
                        if (exists) continue;
                        int days = (c.EndDate - now).Days;
                        Alerts.Add(new AlertItem
                        {
                            AlertType = "contract_expiry",
                            Severity  = "info",
                            Title     = $"📋 عقد ينتهي خلال {days} يوم — تنبيه مبكر",
                            Body      = $"العقد رقم {c.Id} — العقار {c.PropertyId} — ينتهي بتاريخ {c.EndDate:yyyy/MM/dd}",
                            RelatedEntityType = "Contract",
                            RelatedEntityId   = c.Id,
                            TriggerDate       = now
                        });
                    }
                }
                catch { }

                // 3. Post-dated checks due in 7 days
                try
                {
                    var today = DateTime.Today;
                    var dueChecks = ctx.PostDatedChecks
                        .Where(c => c.Status == "Pending").ToList();
                    foreach (var ch in dueChecks)
                    {
                        // DueDate is a string. Values that TryParse cannot read are skipped
                        // without an alert.
                        if (!DateTime.TryParse(ch.DueDate, out var due)) continue;
                        int daysDue = (due - today).Days;
                        // Only the upper bound is checked, so overdue checks of any age stay. A
                        // check due 3 days ago gives -3, which is critical with the overdue title.
                        // One due in 5 days is a warning.
                        if (daysDue > 7) continue;
                        bool exists = Alerts.Any(a => a.RelatedEntityType == "PostDatedCheck" && a.RelatedEntityId == ch.Id);
                        if (exists) continue;
                        var sev = daysDue < 0 ? "critical" : "warning";
                        Alerts.Add(new AlertItem
                        {
                            AlertType = "check_due",
                            Severity  = sev,
                            Title     = daysDue < 0
                                ? $"🏦 شيك متأخر — رقم {ch.CheckNumber}"
                                : $"🏦 شيك يستحق خلال {daysDue} أيام",
                            Body      = $"البنك: {ch.BankName} — المبلغ: {ch.Amount:N2} ر.س — تاريخ الاستحقاق: {ch.DueDate}",
                            RelatedEntityType = "PostDatedCheck",
                            RelatedEntityId   = ch.Id,
                            TriggerDate       = now
                        });
                    }
                }
                catch { }

                // 4. Open maintenance tickets (warning if open, info if in progress)
                try
                {
                    var openTickets = ctx.MaintenanceTickets
                        .Where(t => t.Status == "Open" || t.Status == "InProgress").Take(15).ToList();
                    foreach (var t in openTickets)
                    {
                        bool exists = Alerts.Any(a => a.RelatedEntityType == "Ticket" && a.RelatedEntityId == t.Id);
                        if (exists) continue;
                        string age = "";
                        // The age suffix is added only when the ticket is at least one whole day
                        // old. At zero days the title has no suffix.
                        try { var d = (now - t.CreatedAt).Days; age = d > 0 ? $" — منذ {d} يوم" : ""; } catch { }
                        Alerts.Add(new AlertItem
                        {
                            AlertType = "maintenance_open",
                            Severity  = t.Status == "Open" ? "warning" : "info",
                            Title     = "🔧 بلاغ صيانة " + (t.Status == "Open" ? "مفتوح" : "قيد التنفيذ") + age,
                            Body      = $"{t.IssueTitle} — {t.IssueDescription?.Substring(0, Math.Min(60, t.IssueDescription?.Length ?? 0))}...",
                            RelatedEntityType = "Ticket",
                            RelatedEntityId   = t.Id,
                            TriggerDate = t.CreatedAt
                        });
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                // The error goes to debug output only; the user sees no message.
                System.Diagnostics.Debug.WriteLine($"DashboardAlerts load: {ex.Message}");
            }

            // Update counters
            TotalContractAlerts    = Alerts.Count(a => a.AlertType == "contract_expiry");
            TotalCheckAlerts       = Alerts.Count(a => a.AlertType.StartsWith("check_"));
            TotalMaintenanceAlerts = Alerts.Count(a => a.AlertType == "maintenance_open");
            UnreadCount            = Alerts.Count(a => a.IsUnread);

            ApplyFilter();
        }

        private void ApplyFilter()
        {
            FilteredList.Clear();
            // Each arm filters on the same type tests as the counters above, so a tab's item count
            // matches its counter.
            var items = FilterType switch
            {
                "العقود"  => Alerts.Where(a => a.AlertType == "contract_expiry"),
                "الشيكات" => Alerts.Where(a => a.AlertType.StartsWith("check_")),
                "الصيانة" => Alerts.Where(a => a.AlertType == "maintenance_open"),
                _         => Alerts.AsEnumerable()
            };
            // Severity ranks critical as 0, warning as 1 and any other value as 2, and ties are
            // sorted by oldest TriggerDate first. For example, a warning raised on day 3 is listed
            // before an info alert from day 1 and after any critical alert.
            foreach (var i in items.OrderBy(a => a.Severity == "critical" ? 0 : a.Severity == "warning" ? 1 : 2).ThenBy(a => a.TriggerDate))
                FilteredList.Add(i);
        }

        private void NavigateToAlert(object? param)
        {
            if (param is not AlertItem alert) return;
            // The alert is marked read before navigating, which may write to the database.
            MarkRead(alert);

            // Navigate
            string dest = alert.AlertType switch
            {
                "contract_expiry" => "Contracts",
                "check_due" or "check_overdue" or "check_bounce" => "PostDatedChecks",
                "maintenance_open"=> "Maintenance",
                _                 => ""
            };
            // Alert types with no mapped view leave dest empty, so no navigation happens. Nothing
            // happens either when NavigateAction has not been set.
            if (!string.IsNullOrEmpty(dest))
                NavigateAction?.Invoke(dest);
        }

        /// <summary>
        /// Only alerts with an Id above zero are saved as dismissed. A failed save is ignored, and
        /// the item is still removed from both lists.
        /// </summary>
        private void DismissOne(object? param)
        {
            if (param is not AlertItem alert) return;
            if (alert.Id > 0)
            {
                try
                {
                    using var ctx = new SyrotroDbContext();
                    var rec = ctx.DashboardAlerts.Find(alert.Id);
                    if (rec != null) { rec.IsDismissed = true; ctx.SaveChanges(); }
                }
                catch { }
            }
            Alerts.Remove(alert);
            // Removing the item leaves the rest of the sorted order valid, so FilteredList is not
            // rebuilt.
            FilteredList.Remove(alert);

            UnreadCount           = Alerts.Count(a => a.IsUnread);
            TotalContractAlerts   = Alerts.Count(a => a.AlertType == "contract_expiry");
            TotalCheckAlerts      = Alerts.Count(a => a.AlertType.StartsWith("check_"));
            TotalMaintenanceAlerts= Alerts.Count(a => a.AlertType == "maintenance_open");
        }

        private void DismissAll()
        {
            // Dismiss all DB-persisted alerts
            try
            {
                using var ctx = new SyrotroDbContext();
                // Ids are collected first, and all changes are written in one SaveChanges. If any
                // step throws, nothing is saved, but the lists are still cleared below.
                var ids = Alerts.Where(a => a.Id > 0).Select(a => a.Id).ToList();
                foreach (var id in ids)
                {
                    var rec = ctx.DashboardAlerts.Find(id);
                    if (rec != null) rec.IsDismissed = true;
                }
                ctx.SaveChanges();
            }
            catch { }
            Alerts.Clear();
            FilteredList.Clear();
            // The chained assignment passes 0 down the chain, so each setter runs and raises its
            // own notifications.
            UnreadCount = TotalContractAlerts = TotalCheckAlerts = TotalMaintenanceAlerts = 0;
        }

        private void MarkRead(object? param)
        {
            if (param is not AlertItem alert) return;
            // The flag is set in memory first, so the badge count updates even if the database
            // write below fails.
            alert.IsRead = true;
            UnreadCount = Alerts.Count(a => a.IsUnread);

            // Mark in DB
            if (alert.Id > 0)
            {
                try
                {
                    using var ctx  = new SyrotroDbContext();
                    var dbRec      = ctx.DashboardAlerts.Find(alert.Id);
                    if (dbRec != null) { dbRec.IsRead = true; ctx.SaveChanges(); }
                }
                catch { }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The setters pass names explicitly with nameof. CallerMemberName fills the name only when
        /// it is called with no argument.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));
    }
}
