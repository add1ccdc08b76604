/*
 * Entity for the ClientGroupMembers table, where each row is one member of a group client linked
 * to it through ClientId. It implements INotifyPropertyChanged so bound UI can refresh, but only
 * the BirthDateParsed setter and IdentityImagePath raise the event. The other auto-properties
 * change without notifying.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;

namespace GaldaTia.Models
{
    [Table("ClientGroupMembers")]
    public class ClientGroupMember : INotifyPropertyChanged
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// Foreign key to the owning Client; the Client navigation below is resolved through this
        /// value.
        /// </summary>
        public int ClientId { get; set; }

        [ForeignKey("ClientId")]
        public virtual Client Client { get; set; }

        [Required]
        [StringLength(150)]
        public string Name { get; set; } = "";

        [StringLength(100)]
        public string FamilyName { get; set; } = "";

        [StringLength(50)]
        public string IdentityNumber { get; set; } = "";

        [StringLength(20)]
        public string Mobile { get; set; } = "";

        public bool IsAgent { get; set; } = false;

        public decimal SharePercentage { get; set; } = 0m;

        [StringLength(30)]
        public string MemberCode { get; set; } = "";

        [StringLength(150)]
        public string FatherName { get; set; } = "";

        [StringLength(150)]
        public string MotherName { get; set; } = "";

        [StringLength(30)]
        public string BirthDate { get; set; } = ""; // Stored as plain string to prevent SQLite format exceptions

        /// <summary>
        /// Not stored; parses BirthDate on each read using the current culture's rules and returns
        /// null when the text is empty or not a recognizable date.
        /// </summary>
        [NotMapped]
        public DateTime? BirthDateParsed
        {
            get
            {
                if (DateTime.TryParse(BirthDate, out DateTime dt)) return dt;
                return null;
            }
            set
            {
                // Writes the ISO form, so 5 March 1990 becomes "1990-03-05"; assigning null clears
                // BirthDate to an empty string.
                BirthDate = value.HasValue ? value.Value.ToString("yyyy-MM-dd") : "";
                // Both names are raised because BirthDate is an auto-property that does not notify
                // when this setter changes it.
                OnPropertyChanged(nameof(BirthDate));
                OnPropertyChanged(nameof(BirthDateParsed));
            }
        }

        [StringLength(100)]
        public string Role { get; set; } = "";

        [StringLength(300)]
        public string Address { get; set; } = "";

        private string _identityImagePath = "";
        [StringLength(500)]
        public string IdentityImagePath
        {
            get => _identityImagePath;
            set
            {
                // Raises the event only on an actual change, so reassigning the same path causes
                // no refresh.
                if (_identityImagePath != value)
                {
                    _identityImagePath = value;
                    OnPropertyChanged(nameof(IdentityImagePath));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when none is passed; the callers
        /// here pass nameof explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
