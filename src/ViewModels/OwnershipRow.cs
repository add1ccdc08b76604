using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    /// <summary>
    /// Holds one client's ownership share: contact and identity details plus a percentage. Only
    /// Percentage raises PropertyChanged, so bound views refresh when the share is edited. Changes
    /// to the client fields made after binding are not pushed to the view.
    /// </summary>
    public class OwnershipRow : INotifyPropertyChanged
    {
        public int     ClientId            { get; set; }
        public string  ClientName          { get; set; } = "";
        public string  ClientMobile        { get; set; } = "";
        public string  ClientIdentityNumber { get; set; } = "";
        public string  ClientIdentityPath  { get; set; } = "";
        private decimal _percentage;
        public decimal Percentage
        {
            get => _percentage;
            set { _percentage = value; OnPropertyChanged(nameof(Percentage)); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string n = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
