/*
 * Holds one alert's data for display and derives an icon, colours and a date label from Severity
 * and TriggerDate. Only IsRead raises change notifications, so a bound view refreshes the read and
 * unread state as it changes, while the other values are read as they were set.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaldaTia.ViewModels
{
    // ══════════════════════════════════════════════════════════════════
    // عنصر تنبيه واحد (للعرض في الـ ViewModel)
    // ══════════════════════════════════════════════════════════════════
    public class AlertItem : INotifyPropertyChanged
    {
        public int      Id               { get; set; }
        public string   AlertType        { get; set; } = "";
        public string   Severity         { get; set; } = "warning";
        public string   Title            { get; set; } = "";
        public string   Body             { get; set; } = "";
        public DateTime TriggerDate      { get; set; }
        public string   RelatedEntityType{ get; set; } = "";
        public int      RelatedEntityId  { get; set; }

        // ── خصائص العرض ──
        public string SeverityIcon => Severity switch
        {
            "critical" => "🔴",
            "warning"  => "🟡",
            _          => "🔵"
        };

        /// <summary>
        /// Any severity other than "critical" or "warning", including an empty string, takes the
        /// blue branch; SeverityIcon and SeverityBg split the same way. Severity starts as
        /// "warning" when not set.
        /// </summary>
        public string SeverityColor => Severity switch
        {
            "critical" => "#C62828",
            "warning"  => "#F57F17",
            _          => "#1565C0"
        };

        public string SeverityBg => Severity switch
        {
            "critical" => "#FFEBEE",
            "warning"  => "#FFFDE7",
            _          => "#E3F2FD"
        };

        /// <summary>
        /// Only calendar dates are compared, so an alert from 23:59 yesterday reads as yesterday.
        /// Anything older, or any future date, is shown in the yyyy/MM/dd form.
        /// </summary>
        public string DateLabel =>
            TriggerDate.Date == DateTime.Today ? "اليوم" :
            TriggerDate.Date == DateTime.Today.AddDays(-1) ? "أمس" :
            TriggerDate.ToString("yyyy/MM/dd");

        // ── IsRead مع INotifyPropertyChanged ──
        private bool _isRead;
        public bool IsRead
        {
            get => _isRead;
            // IsUnread is notified too because it is computed from IsRead and has no setter to
            // raise its own event. Both events fire even when the value does not change.
            set { _isRead = value; OnPropertyChanged(nameof(IsRead)); OnPropertyChanged(nameof(IsUnread)); }
        }
        public bool IsUnread => !IsRead;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? n = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
