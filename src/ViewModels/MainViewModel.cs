/*
 * Builds the main window's state: branding text and a logo path read from the first settings row,
 * and a notification list built from unpaid rent installments, open handovers and unread inbox
 * alerts. The constructor wires the commands, loads branding, then loads notifications, so both
 * database reads run synchronously when the view model is created. RefreshNotificationsCommand
 * reruns LoadNotifications, which empties Notifications, refills it, and sets UnreadCount from the
 * number of items added. Navigation goes through NavigateAction, which the host assigns after
 * construction.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    /// <summary>
    /// Display-only record for one notification row; it raises no change notifications, so values
    /// changed after the item joins a bound collection are not pushed to the UI.
    /// </summary>
    public class NotificationItem
    {
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public string DateString { get; set; } = "";
        public System.Windows.Media.Brush IconColor { get; set; } = System.Windows.Media.Brushes.Gray;
        public string Icon { get; set; } = "";
    }
    
    public class MainViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument; the UnreadCount setter passes HasUnread explicitly because that computed
        /// property has no setter of its own.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // ─── White-Label Branding Properties ────────────────────────────
        private string _officeName = "SYROTRO - برنامج إدارة العقارات";
        public string OfficeName { get => _officeName; set { _officeName = value; OnPropertyChanged(); } }

        private string _logoPath = "";
        public string LogoPath { get => _logoPath; set { _logoPath = value; OnPropertyChanged(); } }

        private ObservableCollection<NotificationItem> _notifications = new();
        /// <summary>
        /// LoadNotifications clears and refills this same instance, so the setter raises a change
        /// only when a whole collection is swapped in.
        /// </summary>
        public ObservableCollection<NotificationItem> Notifications
        {
            get => _notifications;
            set { _notifications = value; OnPropertyChanged(); }
        }

        private int _unreadCount = 0;
        public int UnreadCount
        {
            get => _unreadCount;
            set 
            { 
                // Skipping equal values avoids redundant notifications, since one refresh can
                // assign the count twice.
                if (_unreadCount != value)
                {
                    _unreadCount = value; 
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(HasUnread));
                }
            }
        }

        public bool HasUnread => UnreadCount > 0;

        public ICommand NavigateToChecksCommand { get; }
        public ICommand NavigateToMaintenanceCommand { get; }
        public ICommand RefreshNotificationsCommand { get; }
        /// <summary>
        /// Receives a page key such as "PostDatedChecks" or "Maintenance"; while it is null both
        /// navigation commands do nothing.
        /// </summary>
        public System.Action<string>? NavigateAction { get; set; }

        public MainViewModel()
        {
            NavigateToChecksCommand = new RelayCommand(_ => NavigateAction?.Invoke("PostDatedChecks"));
            NavigateToMaintenanceCommand = new RelayCommand(_ => NavigateAction?.Invoke("Maintenance"));
            RefreshNotificationsCommand = new RelayCommand(_ => LoadNotifications());

            // LoadWhiteLabelSettings calls EnsureCreated, which creates the database schema if it
            // does not exist yet, before the notification queries run.
            LoadWhiteLabelSettings();
            LoadNotifications();
        }

        private void LoadWhiteLabelSettings()
        {
            // Any exception here is swallowed, leaving the built-in office name and the empty logo
            // path in place.
            try
            {
                using var db = new SyrotroDbContext();
                db.Database.EnsureCreated();
                // Only the first settings row is read; a blank office name in it keeps the
                // built-in name, and a null logo path becomes an empty string.
                var settings = db.Settings.FirstOrDefault();
                if (settings != null)
                {
                    OfficeName = string.IsNullOrWhiteSpace(settings.OfficeName) ? OfficeName : settings.OfficeName;
                    LogoPath = settings.LogoPath ?? "";
                }
            }
            catch { /* Settings table might not exist yet or empty */ }
        }

        /// <summary>
        /// Order of the list: unpaid installments by due date, then open handovers by date, then up
        /// to ten unread alerts newest first. Installments and handovers each fetch their contracts
        /// in one extra query, keyed by contract Id, instead of a join.
        /// </summary>
        public void LoadNotifications()
        {
            try
            {
                using var db = new SyrotroDbContext();
                // The list is emptied before any query, so if a query throws, the list stays empty
                // or partly filled and the outer catch only writes a debug line.
                Notifications.Clear();
                int count = 0;

                // The window reaches three days ahead and has no lower bound, so overdue items
                // stay in: with today the 10th, anything dated up to the 13th at midnight
                // qualifies, including items from last month.
                var nearDate = DateTime.Today.AddDays(3);
                
                // 1. Rent Installments (Left-join manual)
                var rawInstallments = db.RentInstallments
                    .Where(r => r.PaidDate == null && r.DueDate <= nearDate)
                    .OrderBy(r => r.DueDate).ToList();

                var contractIds = rawInstallments.Select(i => i.ContractId).Distinct().ToList();
                // Loads only the contracts referenced by the installments and indexes them by Id
                // for the loop below.
                var cDict = db.Contracts.Where(c => contractIds.Contains(c.Id)).ToDictionary(c => c.Id);

                // The brushes are created once per refresh and shared by every item of the same
                // kind; brushRed is reused for overdue handovers.
                var brushRed = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#E53935"));
                var brushOrange = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FB8C00"));

                foreach (var inst in rawInstallments)
                {
                    // When the installment's contract is missing, TryGetValue leaves contract
                    // null, and the name falls back to the fixed unknown label.
                    cDict.TryGetValue(inst.ContractId, out var contract);
                    string landlordName = contract?.LandlordName ?? "غير معروف";
                    // The comparison with today is strict: an item dated yesterday gets brushRed
                    // and the overdue title, while one dated at today's midnight counts as
                    // upcoming and gets brushOrange.
                    var iconBrush = inst.DueDate < DateTime.Today ? brushRed : brushOrange;
                    string title = inst.DueDate < DateTime.Today ? "قسط متأخر!" : "قسط مستحق قريباً";
                    
                    Notifications.Add(new NotificationItem {
                        Title = title,
                        Description = $"تأجير {landlordName} - مبلغ: {inst.Amount} ر.س",
                        DateString = inst.DueDate.ToString("yyyy/MM/dd"),
                        Icon = "💰",
                        IconColor = iconBrush
                    });
                    count++;
                }
                
                // 2. Handover Schedules (Left-join manual)
                var rawSchedules = db.HandoverSchedules
                    .Where(h => !h.IsCompleted && h.HandoverDate <= nearDate)
                    .OrderBy(h => h.HandoverDate).ToList();

                var hContractIds = rawSchedules.Select(s => s.ContractId).Distinct().ToList();
                var hcDict = db.Contracts.Where(c => hContractIds.Contains(c.Id)).ToDictionary(c => c.Id);

                var blueBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E88E5"));

                foreach (var sched in rawSchedules)
                {
                    hcDict.TryGetValue(sched.ContractId, out var contract);
                    string landlordName = contract?.LandlordName ?? "غير معروف";
                    var iconBrush = sched.HandoverDate < DateTime.Today ? brushRed : blueBrush;
                    string title = sched.HandoverDate < DateTime.Today ? "موعد تسليم متأخر!" : "موعد تسليم قريباً";
                    
                    Notifications.Add(new NotificationItem {
                        Title = title,
                        Description = sched.Description + " - " + landlordName,
                        DateString = sched.HandoverDate.ToString("yyyy/MM/dd"),
                        Icon = "🔑",
                        IconColor = iconBrush
                    });
                    count++;
                }
                
                // This is the count after the first two sections; if the inbox query below throws,
                // this value stands because the inner catch swallows the error.
                UnreadCount = count;

                // 3. Dashboard Alerts (InApp Inbox Table)
                try
                {
                    // Only unread, undismissed alerts are shown, newest trigger date first, capped
                    // at ten per refresh.
                    var inbox = db.DashboardAlerts
                        .Where(a => !a.IsRead && !a.IsDismissed)
                        .OrderByDescending(a => a.TriggerDate)
                        .Take(10)
                        .ToList();

                    var alertCritical = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#E53935"));
                    var alertWarning = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FB8C00"));
                    var alertInfo = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E88E5"));

                    foreach (var alert in inbox)
                    {
                        // Severity must equal "critical" or "warning" exactly; any other value,
                        // including null, gets alertInfo.
                        var alertIconBrush = alert.Severity == "critical" ? alertCritical : alert.Severity == "warning" ? alertWarning : alertInfo;
                        string alertIcon = alert.AlertType switch
                        {
                            "poa_expiry" or "poa_expired" => "📜",
                            "check_overdue" or "check_bounce" => "🏦",
                            "radar_match" => "🎯",
                            _ => "🔔"
                        };

                        Notifications.Add(new NotificationItem
                        {
                            Title = alert.Title,
                            Description = alert.Body,
                            DateString = alert.TriggerDate.ToString("yyyy/MM/dd"),
                            Icon = alertIcon,
                            IconColor = alertIconBrush
                        });
                        count++;
                    }
                    // The final count covers all three sections, for example 2 installments, 1
                    // handover and 4 alerts give 7.
                    UnreadCount = count;
                }
                catch { /* Ignore inbox notifications error */ }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Error loading notifications: " + ex.Message);
            }
        }
    }
}
