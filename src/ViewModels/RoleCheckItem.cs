/*
 * Pairs a fixed label with a checked flag for data binding, raising a change notification whenever
 * the flag is assigned so a bound view can refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaldaTia.ViewModels
{
    public class RoleCheckItem : INotifyPropertyChanged
    {
        public string Label { get; }
        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Every assignment raises the notification, including one that leaves the value
                // unchanged.
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public RoleCheckItem(string label) => Label = label;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName]string? n=null)
        {
            PropertyChanged?.Invoke(this, new(n));
        }
    }
}
