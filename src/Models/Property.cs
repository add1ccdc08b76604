/*
 * Declares the Properties entity and three child entities keyed by PropertyId: installment lines,
 * boundary sides and file attachments. Property holds listing data such as type, price, area and
 * facades, plus an inline commissioner and power-of-attorney block and payment-mode flags. It also
 * tracks sales through an optional buyer Client and separate free-text buyer fields. Owner and
 * buyer links use nullable foreign keys, so both are optional, and the child collections are
 * uninitialized virtual navigations. Only PropertyInstallment raises change notifications, and
 * only for Amount.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;

namespace GaldaTia.Models
{
    [Table("Properties")]
    public class Property
    {
        [Key]
        public int Id { get; set; }

        [StringLength(50)]
        public string Type { get; set; }

        [StringLength(50)]
        public string OfferType { get; set; }

        public decimal Price { get; set; }

        [StringLength(100)]
        public string City { get; set; }

        [StringLength(100)]
        public string District { get; set; }

        [StringLength(50)]
        public string ConstructionStatus { get; set; }

        public bool IsArchived { get; set; }

        [StringLength(50)]
        public string SubType { get; set; }

        [StringLength(50)]
        public string OwnershipDocument { get; set; }

        public bool HasNorthFacade { get; set; }
        public bool HasSouthFacade { get; set; }
        public bool HasEastFacade { get; set; }
        public bool HasWestFacade { get; set; }
        /// <summary>
        /// A double, unlike the decimal money fields; the unit it is measured in is stored
        /// separately in AreaUnit.
        /// </summary>
        public double TotalArea { get; set; }

        [StringLength(500)]
        public string KmzFilePath { get; set; }

        [StringLength(50)]
        public string OwnerStatus { get; set; }

        [StringLength(150)]
        public string OwnerName { get; set; }

        // ================= بيانات الوكيل الشرعي للعقار (Inline POA) =================
        [StringLength(150)]
        public string CommissionerName { get; set; }

        [StringLength(50)]
        public string CommissionerIdentity { get; set; }

        [StringLength(50)]
        public string CommissionerMobile { get; set; }

        [StringLength(255)]
        public string CommissionerAddress { get; set; }

        [StringLength(255)]
        public string CommissionerLocationLink { get; set; }

        [StringLength(255)]
        public string CourtAuthorizationPath { get; set; }

        [StringLength(255)]
        public string PrintedAuthorizationPath { get; set; }
        // =============================================================================

        public bool HasCourtPOA { get; set; }
        public bool HasOfficePOA { get; set; }

        /// <summary>
        /// Defaults to a fixed Arabic label, and any status text stored here is limited to 20
        /// characters.
        /// </summary>
        [StringLength(20)]
        public string FurnishingStatus { get; set; } = "غير مفروش";

        [StringLength(1000)]
        public string FurnishingsDescription { get; set; } = "";

        /// <summary>
        /// New records start with zero rooms and one street.
        /// </summary>
        public int RoomsCount { get; set; } = 0;
        public int NumberOfStreets { get; set; } = 1;
        /// <summary>
        /// No StringLength attribute, so annotations put no length limit on this text.
        /// </summary>
        public string NearbyLandmarks { get; set; } = "";

        // ─── نظام التسعير المرن ───
        [StringLength(50)]
        public string AreaUnit { get; set; } = "م2";

        [StringLength(20)]
        public string SaleStatus { get; set; } = "متاح";

        // ─── نسبة عمولة المكتب على الصفقة (تستخدم في حساب صافي العمولة) ───
        public decimal CommissionRate { get; set; } = 2.5m;

        /// <summary>
        /// The three payment flags are independent booleans, so one listing can offer several
        /// payment modes at once; InstallmentPrice is a separate figure from Price.
        /// </summary>
        public bool IsCashPayment { get; set; }
        public bool IsDeferredPayment { get; set; }
        public bool IsInstallmentPayment { get; set; }
        public decimal InstallmentPrice { get; set; }

        /// <summary>
        /// Nullable so a property can exist without a linked owner Client; OwnerName above holds a
        /// free-text owner independently of this link.
        /// </summary>
        public int? OwnerClientId { get; set; }

        [ForeignKey("OwnerClientId")]
        public virtual Client OwnerClient { get; set; }

        // ─── تتبع البيع الدقيق ───
        public DateTime? SoldDate { get; set; }        // تاريخ إتمام البيع
        public decimal SoldPrice { get; set; }          // السعر الفعلي الذي تم به البيع

        /// <summary>
        /// Nullable buyer link; the BuyerName, BuyerIdentity, BuyerMobile and BuyerAddress strings
        /// below are stored alongside it and are not filled from BuyerClient by this class.
        /// </summary>
        public int? BuyerClientId { get; set; }

        [ForeignKey("BuyerClientId")]
        public virtual Client BuyerClient { get; set; }

        [StringLength(150)]
        public string BuyerName { get; set; }

        [StringLength(50)]
        public string BuyerIdentity { get; set; }

        [StringLength(20)]
        public string BuyerMobile { get; set; }

        [StringLength(255)]
        public string BuyerAddress { get; set; }

        /// <summary>
        /// Virtual, uninitialized navigation collections; by Entity Framework convention each child
        /// is matched to its property through its PropertyId column.
        /// </summary>
        public virtual ICollection<Ownership> Ownerships { get; set; }
        public virtual ICollection<Coordinate> Coordinates { get; set; }
        public virtual ICollection<Unit> Units { get; set; }
        public virtual ICollection<Contract> Contracts { get; set; }
        public virtual ICollection<PropertyBound> Bounds { get; set; }
        public virtual ICollection<PropertyAttachment> Attachments { get; set; }
        public virtual ICollection<PropertyInstallment> PropertyInstallments { get; set; }
    }

    /// <summary>
    /// One named installment amount for a property; Amount uses a backing field so edits in a bound
    /// grid raise PropertyChanged, while Name and Notes change silently.
    /// </summary>
    [Table("PropertyInstallments")]
    public class PropertyInstallment : INotifyPropertyChanged
    {
        [Key]
        public int Id { get; set; }
        public int PropertyId { get; set; }

        [StringLength(100)]
        public string Name { get; set; }

        private decimal _amount;
        public decimal Amount
        {
            get => _amount;
            set
            {
                // Compares before assigning, so setting the same amount again raises no event.
                if (_amount != value)
                {
                    _amount = value;
                    OnPropertyChanged(nameof(Amount));
                }
            }
        }

        public string Notes { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One side of a property's boundary: its direction, a numeric Length beside a free-text
    /// LengthText, the neighbouring border name, and any adjoining street with its width.
    /// </summary>
    [Table("PropertyBounds")]
    public class PropertyBound
    {
        [Key]
        public int Id { get; set; }
        public int PropertyId { get; set; }

        [StringLength(50)]
        public string Direction { get; set; }

        public double Length { get; set; }

        [StringLength(200)]
        public string LengthText { get; set; } = "";

        public double Area { get; set; }

        [StringLength(100)]
        public string BorderName { get; set; }

        [StringLength(100)]
        public string StreetName { get; set; }

        public double StreetWidth { get; set; }
    }
    /// <summary>
    /// Metadata for a file attached to a property; FileName and FilePath are Required, and
    /// UploadDate is non-nullable, so it holds DateTime.MinValue unless it is set.
    /// </summary>
    [Table("PropertyAttachments")]
    public class PropertyAttachment
    {
        [Key]
        public int Id { get; set; }
        public int PropertyId { get; set; }

        [Required]
        [StringLength(150)]
        public string FileName { get; set; }

        [Required]
        [StringLength(500)]
        public string FilePath { get; set; }

        public DateTime UploadDate { get; set; }

        [StringLength(50)]
        public string Description { get; set; }
    }
}
