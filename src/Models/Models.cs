/*
 * Entity classes mapped to database tables through Table attributes. They describe client
 * ownership shares, survey points, units, treasury entries, rental and sale contracts with their
 * installments and handover schedules, brokers, templates, lookup lists, branches and client
 * contact details. The classes hold data only: length, range and required rules are declared as
 * DataAnnotations attributes and apply when a validator or the ORM reads them, not in the setters.
 * Related rows are joined by integer or string keys, some paired with virtual navigation
 * properties and some left as bare ids such as PropertyId. Only Ownership and LookupItem raise
 * change notifications, so bound views can refresh when they are edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;

namespace GaldaTia.Models
{
    /// <summary>
    /// A client's share in a property, with the Client navigation resolved through ClientId.
    /// </summary>
    [Table("Ownerships")]
    public class Ownership : INotifyPropertyChanged
    {
        /// <summary>
        /// The backing field lets the setter compare the old and new values before raising
        /// PropertyChanged.
        /// </summary>
        private decimal _percentage;

        [Key]
        public int Id { get; set; }

        /// <summary>
        /// ForeignKey("Client") on the scalar names the navigation below, which pairs the two so
        /// the ORM uses ClientId as the join column.
        /// </summary>
        [ForeignKey("Client")]
        public int ClientId { get; set; }
        public virtual Client Client { get; set; }

        /// <summary>
        /// PropertyId has no navigation or ForeignKey here, so it is a bare integer that this class
        /// never checks against an existing property row.
        /// </summary>
        public int PropertyId { get; set; }

        /// <summary>
        /// Range(0, 100) is metadata only. The setter stores any decimal, so a value such as 120 is
        /// rejected only when validation runs over the object.
        /// </summary>
        [Range(0, 100)]
        public decimal Percentage
        {
            get => _percentage;
            set
            {
                // Because of this guard, assigning the value it already holds raises no event.
                // Setting 25 when the share is already 25 is silent, so bound views refresh only
                // on a real change.
                if (_percentage != value)
                {
                    _percentage = value;
                    OnPropertyChanged(nameof(Percentage));
                }
            }
        }

        /// <summary>
        /// The event is nullable and stays null until a subscriber attaches, which is why the raise
        /// uses the null-conditional call.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the property name when this is called without an argument.
        /// Percentage passes nameof explicitly, which gives the same string.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    [Table("Coordinates")]
    public class Coordinate
    {
        [Key]
        public int Id { get; set; }
        public int PropertyId { get; set; }
        /// <summary>
        /// PointNumber is stored as given. Nothing here keeps the numbers unique or consecutive per
        /// property, so the reading code decides the order of the points.
        /// </summary>
        public int PointNumber { get; set; }
        /// <summary>
        /// N and E are plain doubles with no range or unit attribute.
        /// </summary>
        public double N { get; set; }
        public double E { get; set; }
    }

    [Table("Units")]
    public class Unit
    {
        [Key]
        public int Id { get; set; }
        public int PropertyId { get; set; }
        [StringLength(50)]
        public string? UnitNumber { get; set; }
        [StringLength(150)]
        public string? Name { get; set; }
        /// <summary>
        /// Length, Width and Area are stored independently. Nothing in this class computes Area
        /// from the other two, so they can disagree if one is edited alone.
        /// </summary>
        public double Length { get; set; }
        public double Width { get; set; }
        public double Area { get; set; }
        public string? Notes { get; set; }
    }

    /// <summary>
    /// A treasury ledger row; it maps to the table named Treasury even though the class is named
    /// TreasuryTransaction.
    /// </summary>
    [Table("Treasury")]
    public class TreasuryTransaction
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The type is a nullable string, but Required makes validation reject null, empty or
        /// whitespace-only values before saving.
        /// </summary>
        [Required, StringLength(50)]
        public string? Type { get; set; }

        /// <summary>
        /// Amount carries no sign or range attribute.
        /// </summary>
        public decimal Amount { get; set; }

        public DateTime TransactionDate { get; set; }

        public string? Description { get; set; }

        public int? BranchId { get; set; }                   // الفرع المصدر
        /// <summary>
        /// BranchName is plain text kept beside BranchId, not a navigation, so it keeps whatever
        /// was written even if the branch record changes later.
        /// </summary>
        public string? BranchName { get; set; }
    }

    [Table("Contracts")]
    public class Contract
    {
        [Key]
        public int Id { get; set; }
        public int PropertyId { get; set; }

        [ForeignKey("Client")]
        public int ClientId { get; set; }
        public virtual Client Client { get; set; }

        [StringLength(50)]
        public string? ContractType { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal TotalAmount { get; set; }
        public string? Notes { get; set; }

        // ── العقود المتفرعة والإلغاء ──
        [StringLength(30)]
        public string ContractStatus { get; set; } = "ساري";
        /// <summary>
        /// A self-reference held as a plain nullable int with no navigation. It is null for an
        /// original contract and otherwise holds the id of the contract being renewed.
        /// </summary>
        public int? RenewalOfContractId { get; set; }        // العقد الأصلي إن كان هذا تجديداً
        public string? CancellationReason { get; set; }      // سبب الإلغاء

        // ── الوسيط / المكتب العقاري المنفذ للصفقة ──
        public int? ListingAgentId { get; set; }
        public int? BranchId { get; set; }                   // الفرع المصدر
        /// <summary>
        /// The initializer runs at construction. When the ORM loads a row, the stored value
        /// replaces it, so only new objects receive the current local time.
        /// </summary>
        public DateTime? CreatedAt { get; set; } = DateTime.Now;

        // ── تفاصيل الإيجار المرجعي ──
        [StringLength(30)]
        public string RentPeriod { get; set; }
        public decimal PeriodicRentAmount { get; set; }       // الإيجار بسعر الفترة الأصلي
        [StringLength(20)]
        public string RentAmountUnit { get; set; } = "شهر";
        [StringLength(20)]
        public string RentCurrency { get; set; } = "ر.س";    // عملة الإيجار
        /// <summary>
        /// The duration is kept as text plus a unit string rather than as a number, so code that
        /// needs a count must parse it. The empty default means no duration has been entered.
        /// </summary>
        [StringLength(20)]
        public string ContractDurationValue { get; set; } = "";
        [StringLength(20)]
        public string ContractDurationUnit { get; set; } = "شهر";

        // ── الضمان ──
        private decimal _depositAmount;
        /// <summary>
        /// The backing field adds no logic; the property behaves like an auto-property.
        /// </summary>
        public decimal DepositAmount { get => _depositAmount; set => _depositAmount = value; }
        public DateTime? DepositReturnDate { get; set; }     // تاريخ إرجاع الضمان
        [StringLength(30)]
        public string DepositStatus { get; set; } = "محتجز";
        public string? DepositNotes { get; set; }
        [StringLength(20)]
        public string DepositCurrency { get; set; } = "ر.س"; // عملة الضمان

        // ── خدمات المكتب ──
        public bool CollectionByOffice { get; set; } = false; // تحصيل عبر المكتب
        /// <summary>
        /// Rates are percent points. A value of 5 means 5 percent, so a rent of 2,000 corresponds
        /// to a collection commission of 100.
        /// </summary>
        public decimal CollectionCommRate { get; set; } = 5;  // % عمولة التحصيل من سعر الإيجار
        public decimal CommissionRate { get; set; } = 2.5m;    // % العمولة
        /// <summary>
        /// CommissionAmount is stored on its own and is not recomputed here when CommissionRate or
        /// any amount changes.
        /// </summary>
        public decimal CommissionAmount { get; set; }          // مبلغ العمولة
        /// <summary>
        /// Defaults to false for new contracts and is only a stored flag; this class never sets it.
        /// </summary>
        public bool CommissionPaidToTreasury { get; set; } = false; // تم إضافة العمولة للخزينة

        // ── بيانات المؤجر (للعقود الإيجارية) ──
        public int? LandlordClientId { get; set; }
        [StringLength(150)]
        public string? LandlordName { get; set; }           // اسم المؤجر
        [StringLength(50)]
        public string? LandlordIdentity { get; set; }       // هوية المؤجر
        [StringLength(20)]
        public string? LandlordMobile { get; set; }         // جوال المؤجر

        // ── بيانات البائع (للعقود البيعية) ──
        [StringLength(150)]
        public string? SellerName { get; set; }             // البائع
        [StringLength(50)]
        public string? SellerIdentity { get; set; }         // هوية البائع

        // ── بيانات المشتري (للعقود البيعية) ──
        [StringLength(150)]
        public string? ContractBuyerName { get; set; }      // المشتري
        [StringLength(50)]
        public string? ContractBuyerIdentity { get; set; }  // هوية المشتري
        [StringLength(20)]
        public string? ContractBuyerMobile { get; set; }    // جوال المشتري

        // ── العربون ──
        private decimal _earnestAmount;
        public decimal EarnestAmount { get => _earnestAmount; set => _earnestAmount = value; }  // مبلغ العربون
        public DateTime? EarnestPaidDate { get; set; }       // تاريخ دفع العربون
        [StringLength(30)]
        public string EarnestStatus { get; set; } = "محجوز";
        [StringLength(20)]
        public string EarnestCurrencyField { get; set; } = "ر.س"; // عملة العربون
        public string? EarnestNotes { get; set; }

        // ── الشهود ──
        [StringLength(150)]
        public string Witness1Name { get; set; } = "";
        [StringLength(50)]
        public string Witness1Identity { get; set; } = "";
        [StringLength(150)]
        public string Witness2Name { get; set; } = "";
        [StringLength(50)]
        public string Witness2Identity { get; set; } = "";
        [StringLength(500)]
        public string Witness1ImagePath { get; set; } = "";
        [StringLength(500)]
        public string Witness2ImagePath { get; set; } = "";

        // ── العقد الموقع ضوئياً ──
        [StringLength(500)]
        public string ContractImagePath { get; set; } = "";

        // ── جدولة الإيجار ──
        public virtual ICollection<RentInstallment> RentInstallments { get; set; }

        // ── جدول الإفراغ / تسليم المفتاح ──
        public virtual ICollection<HandoverSchedule> HandoverSchedules { get; set; }

        // ── الأثر المحاسبي ──
        public int LedgerProcessed { get; set; } = 0;

        // ── خاص بعقود الإيجار الموسمي ──
        public int SeasonDays { get; set; } = 0;          // عدد أيام الموسم
    }

    // ══════════════════════════════════════════════════════════════
    // جدولة تحصيل الإيجار
    // ══════════════════════════════════════════════════════════════
    [Table("RentInstallments")]
    public class RentInstallment
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Each installment belongs to one Contract through ContractId. The attribute names the
        /// Contract navigation below.
        /// </summary>
        [ForeignKey("Contract")]
        public int ContractId { get; set; }
        public virtual Contract Contract { get; set; }

        /// <summary>
        /// The sequence number defaults to 0, and nothing here keeps the numbers unique within a
        /// contract.
        /// </summary>
        public int InstallmentNumber { get; set; } = 0;  // رقم القسط التسلسلي

        // ── الاستحقاق ──
        public DateTime DueDate { get; set; }          // تاريخ الاستحقاق
        /// <summary>
        /// Amount is what is due, while PaidAmount records what was actually collected. A partial
        /// payment therefore shows as a PaidAmount lower than Amount.
        /// </summary>
        public decimal Amount { get; set; }            // مبلغ القسط المستحق

        // ── السداد ──
        public DateTime? PaidDate { get; set; }        // تاريخ التحصيل الفعلي
        private decimal _paidAmount;
        public decimal PaidAmount { get => _paidAmount; set => _paidAmount = value; }       // المبلغ المحصل فعلياً
        [StringLength(30)]
        public string PaymentMethod { get; set; }        // طريقة الدفع
        private decimal _collectionCommission;
        /// <summary>
        /// The commission is stored as assigned. It is not derived here from the contract's
        /// CollectionCommRate or from PaidAmount.
        /// </summary>
        public decimal CollectionCommission { get => _collectionCommission; set => _collectionCommission = value; }   // عمولة التحصيل المحسوبة
        [StringLength(50)]
        public string ReceiptNumber { get; set; }        // رقم الإيصال
        [StringLength(50)]
        public string PaymentStatus { get; set; } = "غير مسدد";
        /// <summary>
        /// The per-installment counterpart of the contract's flag, so commission posting can be
        /// tracked payment by payment.
        /// </summary>
        public bool CommissionPaidToTreasury { get; set; } = false;
    }

    // ══════════════════════════════════════════════════════════════
    // جدولة الإفراغ / تسليم المفتاح
    // ══════════════════════════════════════════════════════════════
    [Table("HandoverSchedules")]
    public class HandoverSchedule
    {
        [Key]
        public int Id { get; set; }

        public int ContractId { get; set; }
        /// <summary>
        /// Here the ForeignKey attribute sits on the navigation and names ContractId, which gives
        /// the same pairing as putting it on the scalar.
        /// </summary>
        [ForeignKey("ContractId")]
        public virtual Contract Contract { get; set; }

        [StringLength(300)]
        public string Description { get; set; } = "";
        /// <summary>
        /// Defaults to one month after the object is created. AddMonths falls back to the last day
        /// of the target month when that month has fewer days.
        /// </summary>
        public DateTime HandoverDate { get; set; } = DateTime.Now.AddMonths(1);
        public bool IsCompleted { get; set; } = false;
        /// <summary>
        /// Unlike Description, Notes has no initializer, so it is null on a new instance.
        /// </summary>
        public string Notes { get; set; }
    }

    // ══════════════════════════════════════════════════════════════
    // سماسرة العقار (الوسطاء الخارجيون)
    // ══════════════════════════════════════════════════════════════
    [Table("PropertyBrokers")]
    public class PropertyBroker
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// Brokers attach to a property only by PropertyId, and nothing here limits how many
        /// brokers one property may have.
        /// </summary>
        public int PropertyId { get; set; }
        [Required, StringLength(150)]
        public string BrokerName { get; set; } = "";
        [StringLength(50)]
        public string BrokerIdentity { get; set; } = "";
        [StringLength(20)]
        public string BrokerMobile { get; set; } = "";
        [StringLength(255)]
        public string BrokerAddress { get; set; } = "";
        private decimal _commissionShare;
        /// <summary>
        /// CommissionShare has no unit or range attribute; the backing field adds no logic.
        /// </summary>
        public decimal CommissionShare { get => _commissionShare; set => _commissionShare = value; } // حصة من العمولة
        /// <summary>
        /// Stamped at construction and replaced by the stored value when a row is loaded.
        /// </summary>
        public DateTime AddedDate { get; set; } = DateTime.Now;
    }

    // ══════════════════════════════════════════════════════════════
    // نماذج العقود القابلة للتعديل
    // ══════════════════════════════════════════════════════════════
    [Table("ContractTemplates")]
    public class ContractTemplate
    {
        [Key]
        public int Id { get; set; }
        [Required, StringLength(150)]
        public string Name { get; set; } = "";          // اسم النموذج
        [StringLength(50)]
        public string ContractType { get; set; } = "";  // نوع العقد ذو الصلة
        /// <summary>
        /// TemplateBody has no length limit, unlike the other string fields of this class.
        /// </summary>
        public string TemplateBody { get; set; } = "";  // النص القابل للتعديل
        /// <summary>
        /// A plain flag; nothing in this class keeps a single default per ContractType.
        /// </summary>
        public bool IsDefault { get; set; } = false;     // هل هو النموذج الافتراضي
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
    // ── دفتر بيانات مرن (إدارة القوائم المنسدلة المخصصة) ──
    [Table("LookupCategories")]
    public class LookupCategory
    {
        /// <summary>
        /// A text key limited to 50 characters. LookupItem.CategoryId references it, so both must
        /// use the same spelling and length.
        /// </summary>
        [Key]
        [StringLength(50)]
        public string Id { get; set; }   // مفتاح الفئة النصي
        [Required, StringLength(100)]
        public string Name { get; set; } // العنوان المعروض في الواجهة
    }

    [Table("LookupItems")]
    public class LookupItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the notifying properties. _isActive starts true through its
        /// initializer, so new items are active without any event being raised.
        /// </summary>
        private string? _name;
        private int? _parentId;
        private bool _isActive = true;
        private int _sortOrder = 0;

        [Key]
        public int Id { get; set; }
        /// <summary>
        /// CategoryId is required and points to LookupCategory.Id through the Category navigation,
        /// matching its string type and 50-character limit.
        /// </summary>
        [Required, StringLength(50), ForeignKey("Category")]
        public string CategoryId { get; set; }
        public virtual LookupCategory Category { get; set; }
        /// <summary>
        /// The type is nullable, but Required makes validation reject null or blank names.
        /// </summary>
        [Required, StringLength(150)]
        public string? Name
        {
            get => _name;
            set { if (_name != value) { _name = value; OnPropertyChanged(nameof(Name)); } }
        }
        /// <summary>
        /// ParentId has no ForeignKey or navigation, so any nesting of items is kept only by the
        /// integer value; null means the item has no parent.
        /// </summary>
        public int? ParentId
        {
            get => _parentId;
            set { if (_parentId != value) { _parentId = value; OnPropertyChanged(nameof(ParentId)); } }
        }
        public bool IsActive
        {
            get => _isActive;
            set { if (_isActive != value) { _isActive = value; OnPropertyChanged(nameof(IsActive)); } }
        }
        /// <summary>
        /// SortOrder defaults to 0, so new items all share the same position until it is set.
        /// </summary>
        public int SortOrder
        {
            get => _sortOrder;
            set { if (_sortOrder != value) { _sortOrder = value; OnPropertyChanged(nameof(SortOrder)); } }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Every setter in this class passes nameof explicitly, so the CallerMemberName default is
        /// never relied on here.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    // ── الأطراف المشاركة في العقد ──
    // السجل الخاص بكل عضو ضمن مشاركة العقد
    [Table("ContractMembers")]
    public class ContractMember
    {
        [Key]
        public int Id { get; set; }
        [ForeignKey("Contract")]
        public int ContractId { get; set; }
        public virtual Contract Contract { get; set; }
        /// <summary>
        /// MemberId links to ClientGroupMember through the GroupMember navigation. Together with
        /// ContractId, each row joins one group member to one contract, and nothing here prevents
        /// the same pair from appearing twice.
        /// </summary>
        [ForeignKey("GroupMember")]
        public int MemberId { get; set; }
        public virtual ClientGroupMember GroupMember { get; set; }
    }

    // ── عقود التفويض (للمكتب العقاري) ──
    [Table("OfficeAuthContracts")]
    public class OfficeAuthContract
    {
        [Key]
        public int Id { get; set; }
        public int ClientId { get; set; } // صاحب العقار
        [ForeignKey("ClientId")]
        public virtual Client Client { get; set; }
        /// <summary>
        /// PropertyId is optional, so an authorization row can exist with no property linked.
        /// </summary>
        public int? PropertyId { get; set; } // العقار المستهدف
        [StringLength(50)]
        public string InternalNumber { get; set; } = ""; // الرقم الداخلي
        [StringLength(100)]
        public string AuthType { get; set; } = ""; // نوع التفويض
        [StringLength(500)]
        public string AuthScope { get; set; } = "كامل العقار"; // نطاق التفويض
        private decimal _requiredAmount;
        public decimal RequiredAmount { get => _requiredAmount; set => _requiredAmount = value; } // المبلغ
        [StringLength(20)]
        public string RequiredCurrency { get; set; } = "ر.س"; // عملة المبلغ
        /// <summary>
        /// Both CommissionRate and CommissionFixedAmount are stored whatever the type says. This
        /// class neither selects between them nor clears the unused one.
        /// </summary>
        [StringLength(30)]
        public string CommissionType { get; set; } = "نسبة مئوية"; // نسبة مئوية — مبلغ ثابت
        private decimal _commissionRate;
        public decimal CommissionRate { get => _commissionRate; set => _commissionRate = value; } // % العمولة
        private decimal _commissionFixedAmount;
        public decimal CommissionFixedAmount { get => _commissionFixedAmount; set => _commissionFixedAmount = value; } // قيمة الثابت
        [StringLength(20)]
        public string CommissionFixedCurrency { get; set; } = "ر.س"; // عملة الثابت
        /// <summary>
        /// AgreementContent has no length limit.
        /// </summary>
        public string AgreementContent { get; set; } = ""; // نص التفويض
        [StringLength(150)]
        public string Witness1Name { get; set; } = ""; // الشاهد الأول — الاسم
        [StringLength(50)]
        public string Witness1Identity { get; set; } = ""; // الشاهد الأول — الهوية
        [StringLength(20)]
        public string Witness1Mobile { get; set; } = ""; // الشاهد الأول — الجوال
        [StringLength(500)]
        public string Witness1IdImagePath { get; set; } = ""; // الشاهد الأول — مسار الهوية
        [StringLength(150)]
        public string Witness2Name { get; set; } = ""; // الشاهد الثاني — الاسم
        [StringLength(50)]
        public string Witness2Identity { get; set; } = ""; // الشاهد الثاني — الهوية
        [StringLength(20)]
        public string Witness2Mobile { get; set; } = ""; // الشاهد الثاني — الجوال
        [StringLength(500)]
        public string Witness2IdImagePath { get; set; } = ""; // الشاهد الثاني — مسار الهوية
        [StringLength(500)]
        public string SignedContractImagePath { get; set; } = "";
        public DateTime CreatedDate { get; set; } = DateTime.Now;
    }

    // ══════════════════════════════════════════════════════════════
    // عقود البيع وعقود الوساطة والتسويق العقاري (SaleContract)
    // ══════════════════════════════════════════════════════════════
    [Table("SaleContracts")]
    public class SaleContract
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// Seller, buyer and property are bare integer ids with no navigations, so their records
        /// are not loaded with the contract through this class.
        /// </summary>
        public int SellerClientId { get; set; }          // البائع
        public int BuyerClientId { get; set; }           // المشتري
        public int PropertyId { get; set; }              // العقار

        // ── ① نوع العقد ──
        [StringLength(30)]
        public string ContractType { get; set; } = "بيع عقار";
        public DateTime ContractDate { get; set; } = DateTime.Now; // تاريخ العقد

        // ── ③ إجمالي ثمن البيع ──
        private decimal _totalPrice;
        public decimal TotalPrice { get => _totalPrice; set => _totalPrice = value; }
        /// <summary>
        /// Currency fields in this class allow 10 characters, fewer than the 20 allowed in
        /// Contract.
        /// </summary>
        [StringLength(10)]
        public string PriceCurrency { get; set; } = "ر.س"; // عملة السعر
        /// <summary>
        /// VacancyDate and HandoverDate are free text up to 200 characters with readable defaults,
        /// not DateTime. They can hold phrases as well as dates but cannot be compared or sorted as
        /// dates.
        /// </summary>
        [StringLength(200)]
        public string VacancyDate { get; set; } = "جاهز للافراغ"; // موعد الافراغ
        [StringLength(200)]
        public string HandoverDate { get; set; } = "جاهز للتسليم"; // موعد التسليم

        // ── ④ تفاصيل الدفع ──
        [StringLength(30)]
        public string PaymentMethod { get; set; } = "كامل القيمة";

        // ── ⑤ أقساط البيع ──
        public virtual System.Collections.Generic.ICollection<SaleInstallment> Installments { get; set; }

        // ── ⑥ العمولة ──
        [StringLength(30)]
        public string CommissionType { get; set; } = "نسبة مئوية"; // نسبة مئوية | مبلغ ثابت
        /// <summary>
        /// CommissionRate is in percent points, so 2.5 on a price of 400,000 corresponds to 10,000.
        /// CommissionAmount is stored separately and not recomputed here.
        /// </summary>
        public decimal CommissionRate { get; set; } = 2.5m; // % العمولة
        private decimal _commissionAmount;
        public decimal CommissionAmount { get => _commissionAmount; set => _commissionAmount = value; } // قيمة العمولة
        [StringLength(10)]
        public string CommissionCurrency { get; set; } = "ر.س"; // عملة العمولة
        [StringLength(60)]
        public string CommissionCollection { get; set; } = "يتم دفعها كاملة للمكتب"; // طريقة التحصيل

        // ── ⑦ العربون ──
        private decimal _earnestAmount;
        public decimal EarnestAmount { get => _earnestAmount; set => _earnestAmount = value; } // مبلغ العربون
        [StringLength(10)]
        public string EarnestCurrency { get; set; } = "ر.س"; // عملة العربون
        [StringLength(40)]
        public string EarnestStatus { get; set; } = "محتجز";
        public string Notes { get; set; } = ""; // ملاحظات العقد

        // ── ⑧ الشهود ──
        [StringLength(150)]
        public string Witness1Name { get; set; } = "";   // الشاهد الأول
        [StringLength(50)]
        public string Witness1Identity { get; set; } = "";
        [StringLength(20)]
        public string Witness1Mobile { get; set; } = "";
        [StringLength(200)]
        public string Witness1Address { get; set; } = "";
        [StringLength(150)]
        public string Witness2Name { get; set; } = "";   // الشاهد الثاني
        [StringLength(50)]
        public string Witness2Identity { get; set; } = "";
        [StringLength(20)]
        public string Witness2Mobile { get; set; } = "";
        [StringLength(200)]
        public string Witness2Address { get; set; } = "";

        // ── ⑩ مسؤول الموقع ──
        [StringLength(150)]
        public string OfficeSignatoryName { get; set; } = "";
        [StringLength(50)]
        public string OfficeSignatoryIdentity { get; set; } = "";

        // ── ⑪ التوقيعات ──
        [StringLength(500)]
        public string ContractImagePath { get; set; } = "";

        // ── صور الشهود ──
        [StringLength(500)]
        public string Witness1ImagePath { get; set; } = "";
        [StringLength(500)]
        public string Witness2ImagePath { get; set; } = "";

        // ── الأثر المحاسبي ──
        public int? BranchId { get; set; }                   // الفرع المصدر
        /// <summary>
        /// An int defaulting to 0, as on Contract.
        /// </summary>
        public int LedgerProcessed { get; set; } = 0;

        // ── التعاون الوساطة ──
        public string CoBrokingPartnerId { get; set; } = "";
        /// <summary>
        /// The default of 50 comes from the field initializer, because the property has no
        /// initializer of its own.
        /// </summary>
        private decimal _coBrokingCommissionSplit = 50;
        public decimal CoBrokingCommissionSplit { get => _coBrokingCommissionSplit; set => _coBrokingCommissionSplit = value; }
    }

    [Table("SaleInstallments")]
    public class SaleInstallment
    {
        [Key]
        public int Id { get; set; }
        public int SaleContractId { get; set; }
        /// <summary>
        /// The ForeignKey sits on the navigation and names SaleContractId, tying each installment
        /// to one sale contract.
        /// </summary>
        [ForeignKey("SaleContractId")]
        public virtual SaleContract SaleContract { get; set; }

        private decimal _amount;
        public decimal Amount { get => _amount; set => _amount = value; }
        [StringLength(10)]
        public string Currency { get; set; } = "ر.س";     // عملة القسط
        /// <summary>
        /// Defaults to one month after construction, with the same AddMonths month-end fallback as
        /// HandoverSchedule.
        /// </summary>
        public DateTime DueDate { get; set; } = DateTime.Now.AddMonths(1);
        [StringLength(300)]
        public string Notes { get; set; } = "";
    }

    // ══════════════════════════════════════════════════════════════
    // الفروع
    // ══════════════════════════════════════════════════════════════
    [Table("Branches")]
    public class Branch
    {
        [Key]
        public int Id { get; set; }

        [Required, StringLength(150)]
        public string Name { get; set; } = "";

        [StringLength(200)]
        public string Address { get; set; } = "";

        [StringLength(20)]
        public string Phone { get; set; } = "";

        [StringLength(100)]
        public string ManagerName { get; set; } = "";

        /// <summary>
        /// Branches start active; IsActive is a plain flag with no other effect in this class.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public DateTime CreatedAt { get; set; } = DateTime.Now;

        /// <summary>
        /// Null on a new instance until it is assigned or loaded.
        /// </summary>
        public virtual ICollection<User> Users { get; set; }
    }

    // ══════════════════════════════════════════════════════════════
    // أرقام وعناوين إضافية للعملاء
    // ══════════════════════════════════════════════════════════════
    [Table("ClientPhones")]
    public class ClientPhone
    {
        [Key]
        public int Id { get; set; }
        public int ClientId { get; set; }

        [Required, StringLength(30)]
        public string PhoneNumber { get; set; } = "";

        [StringLength(50)]
        public string Label { get; set; } = "";

        public bool IsWhatsApp { get; set; } = false;
        /// <summary>
        /// IsWhatsApp and IsPrimary are independent flags, and nothing here limits a client to one
        /// primary number.
        /// </summary>
        public bool IsPrimary { get; set; } = false;
        public int SortOrder { get; set; } = 0;

        [ForeignKey("ClientId")]
        public virtual Client Client { get; set; }
    }

    [Table("ClientAddresses")]
    public class ClientAddress
    {
        [Key]
        public int Id { get; set; }
        public int ClientId { get; set; }

        [StringLength(100)]
        public string Label { get; set; } = "";

        /// <summary>
        /// AddressText has no length limit, while MapLink is capped at 500 characters.
        /// </summary>
        public string AddressText { get; set; } = "";

        [StringLength(500)]
        public string MapLink { get; set; } = "";

        public int SortOrder { get; set; } = 0;

        [ForeignKey("ClientId")]
        public virtual Client Client { get; set; }

        /// <summary>
        /// Null on a new instance until it is assigned or loaded.
        /// </summary>
        public virtual ICollection<ClientAddressPhoto> Photos { get; set; }
    }

    [Table("ClientAddressPhotos")]
    public class ClientAddressPhoto
    {
        [Key]
        public int Id { get; set; }
        public int ClientAddressId { get; set; }

        /// <summary>
        /// Required with a 500-character limit, so a photo row cannot be validated without a path.
        /// </summary>
        [Required, StringLength(500)]
        public string PhotoPath { get; set; } = "";

        [StringLength(200)]
        public string Caption { get; set; } = "";

        public int SortOrder { get; set; } = 0;

        [ForeignKey("ClientAddressId")]
        public virtual ClientAddress ClientAddress { get; set; }
    }
}
