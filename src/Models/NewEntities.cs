using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;

namespace GaldaTia.Models
{
    /// <summary>
    /// The table name is fixed here, so renaming the class does not rename the table.
    /// </summary>
    [Table("ClientTimeline")]
    public class ClientTimelineEntry
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Non-nullable, so EF Core treats the Client relationship as required. By convention,
        /// deleting a client then cascades to these rows.
        /// </summary>
        public int ClientId { get; set; }
        /// <summary>
        /// The string names the property on this class, so renaming ClientId without changing it
        /// breaks the mapping. Navigations are virtual so lazy-loading proxies can override them if
        /// enabled.
        /// </summary>
        [ForeignKey("ClientId")]
        public virtual Client? Client { get; set; }

        // Staff link (nullable)
        public int? AgentId { get; set; }
        /// <summary>
        /// AgentId is nullable, so the Agent relationship is optional and entries can exist with no
        /// linked user.
        /// </summary>
        [ForeignKey("AgentId")]
        public virtual User? Agent { get; set; }

        /// <summary>
        /// DateTime.Now is local server time, not UTC. It is only a default for new objects, and EF
        /// Core overwrites it with the stored value when loading.
        /// </summary>
        public DateTime EventDate { get; set; } = DateTime.Now;

        /// <summary>
        /// Kept as its own text next to AgentId. This type does not fill or update it from Agent.
        /// </summary>
        [StringLength(150)]
        public string AgentName { get; set; } = "";

        // The note body
        public string NoteText { get; set; } = "";

        /// <summary>
        /// [Range] is checked only by DataAnnotations validation; EF Core does not enforce it when
        /// saving. The default 0 sits inside the range.
        /// </summary>
        [Range(0, 5)]
        public int Rating { get; set; } = 0;

        // JSON array, e.g. ["Follow-up","Inspection"]
        public string Tags { get; set; } = "[]";

        public bool IsEditable { get; set; } = false;
    }
}

namespace GaldaTia.Models
{
    [Table("PowersOfAttorney")]
    public class PowerOfAttorney
    {
        [Key]
        public int Id { get; set; }

        public int ClientId { get; set; }
        [ForeignKey("ClientId")]
        public virtual Client? Client { get; set; }

        // Who uploaded it (agent)
        public int? CreatedByUserId { get; set; }

        // General (وكالة عامة) or Special (وكالة خاصة)
        [StringLength(100)]
        public string PoAType { get; set; } = "";

        // Who issued this PoA (name of grantor)
        [StringLength(200)]
        public string IssuerName { get; set; } = "";

        // Government reference number printed on document
        [StringLength(100)]
        public string PoANumber { get; set; } = "";

        /// <summary>
        /// Dates are held as text, so sorting or comparing them as strings follows character order,
        /// not calendar order, unless every value uses one fixed format.
        /// </summary>
        [StringLength(30)]
        public string StartDate { get; set; } = "";

        [StringLength(30)]
        public string ExpiryDate { get; set; } = "";

        /// <summary>
        /// Stored flag, not computed from ExpiryDate; it changes only when something sets it.
        /// </summary>
        public bool IsExpired { get; set; } = false;

        // Scope of delegated power (trade name, specific authorizations)
        public string Summary { get; set; } = "";

        // Path to uploaded PDF/DOCX
        [StringLength(500)]
        public string PdfPath { get; set; } = "";

        // Details of the person who will sign the contract on their behalf:
        // their full name, national ID number, and mobile.
        [StringLength(150)]
        public string AuthorizedSignatoryName { get; set; } = "";

        /// <summary>
        /// Kept as a string so leading zeros and non-digit characters in the identifier survive.
        /// </summary>
        [StringLength(50)]
        public string AuthorizedSignatoryId { get; set; } = "";

        [StringLength(20)]
        public string AuthorizedSignatoryMobile { get; set; } = "";

        // Alert flag to prevent duplicate notifications
        public bool AlertSent15Days { get; set; } = false;

        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}

namespace GaldaTia.Models
{
    [Table("ClientRequests")]
    public class ClientRequest
    {
        // ─────────────────────────────────────────────────────────────────────
        // Smart Radar: criteria a client is looking for
        // (type, district, budget, rooms, area).
        // ─────────────────────────────────────────────────────────────────────
        [Key]
        public int Id { get; set; }

        public int ClientId { get; set; }
        [ForeignKey("ClientId")]
        public virtual Client? Client { get; set; }

        // Request type: شراء / إيجار / تجاري / أرض
        [StringLength(50)]
        public string RequestType { get; set; } = "شراء";

        // Property type: Apartment / Villa / Land / Commercial
        [StringLength(100)]
        public string PropertyType { get; set; } = "";

        [StringLength(100)]
        public string City { get; set; } = "";

        // Preferred districts — JSON array of district names
        [StringLength(100)]
        public string District { get; set; } = "";
        /// <summary>
        /// District and DistrictsJson are both stored, but only DistrictsJson feeds Districts
        /// below.
        /// </summary>
        public string DistrictsJson { get; set; } = "[]";

        /// <summary>
        /// NotMapped keeps EF Core from trying to map the list. It has no setter, so write
        /// DistrictsJson instead.
        /// </summary>
        [NotMapped]
        public List<string> Districts
        {
            get
            {
                // Reparses DistrictsJson on every read and returns a new list, so adding to the
                // result never changes the stored JSON. A null column reads as "[]". A JSON null
                // gives an empty list through the ?? fallback, and malformed text is swallowed by
                // the catch and also gives an empty list.
                try { return JsonSerializer.Deserialize<List<string>>(DistrictsJson ?? "[]") ?? new(); }
                catch { return new(); }
            }
        }

        /// <summary>
        /// Because of that fallback, broken DistrictsJson and an empty array both report no
        /// district constraint. Each call parses the JSON again, and the single District string is
        /// not consulted here.
        /// </summary>
        [NotMapped]
        public bool HasDistrictConstraint => Districts.Count > 0;

        // Furnishing preference: مفروش / غير مفروش / كلاهما
        [StringLength(20)]
        public string FurnishingStatus { get; set; } = "غير مفروش";

        // Budget range
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _minBudget = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _maxBudget = 0;

        /// <summary>
        /// EF Core's naming convention picks _minBudget and _maxBudget as backing fields, so values
        /// read from the database go straight into the fields and logic added to these setters
        /// would not run on load. DebuggerBrowsable on the fields only hides the duplicates from
        /// debugger windows.
        /// </summary>
        public decimal MinBudget { get => _minBudget; set => _minBudget = value; }
        public decimal MaxBudget { get => _maxBudget; set => _maxBudget = value; }


        /// <summary>
        /// All bounds default to 0, and nothing in this type keeps a minimum at or below its
        /// maximum.
        /// </summary>
        public int MinRooms { get; set; } = 0;
        public int MaxRooms { get; set; } = 0;
        public double MinArea { get; set; } = 0;
        public double MaxArea { get; set; } = 0;

        // JSON array of feature names the client wants
        public string PreferredFeatures { get; set; } = "[]";

        public string Notes { get; set; } = "";

        public bool IsActive { get; set; } = true;

        public bool IsMatched { get; set; } = false;
        public int? AssignedAgentId { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}

namespace GaldaTia.Models
{
    [Table("PropertyAmenities")]
    public class PropertyAmenity
    {
        // ─────────────────────────────────────────────────────────────────────
        // Per-property amenity entries. Enables smart matching/search.
        // ─────────────────────────────────────────────────────────────────────
        [Key]
        public int Id { get; set; }

        public int PropertyId { get; set; }
        [ForeignKey("PropertyId")]
        public virtual Property? Property { get; set; }

        // Which amenity (from AmenityLookup)
        public int AmenityLookupId { get; set; }

        [StringLength(300)]
        public string Notes { get; set; } = "";
    }
}

namespace GaldaTia.Models
{
    [Table("ClientLedger")]
    public class ClientLedgerEntry
    {
        // ─────────────────────────────────────────────────────────────────────
        // Client financial ledger.
        // Credit: client deposits, commission credits, contract fee credits.
        // Debit: withdrawals, manual adjustments, internal transfers.
        // ─────────────────────────────────────────────────────────────────────
        [Key]
        public int Id { get; set; }

        public int ClientId { get; set; }
        [ForeignKey("ClientId")]
        public virtual Client? Client { get; set; }

        // Optional: which property/contract this entry is attached to
        public int? PropertyId { get; set; }
        /// <summary>
        /// Plain ids without navigation properties or ForeignKey attributes.
        /// </summary>
        public int? ContractId { get; set; }

        // credit = money flowing TO client
        // debit  = money flowing AWAY from client (e.g. withdrawal)
        [Required]
        [StringLength(10)]
        public string EntryType { get; set; } = "credit";

        // Net amount
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _amount = 0;

        /// <summary>
        /// BalanceAfter is stored per row, not summed on read. Inserting, deleting or editing an
        /// earlier entry therefore leaves later rows holding stale balances until they are
        /// rewritten in date order. For example, if credits add and debits subtract, a 1,000 credit
        /// followed by a 300 debit leaves rows holding 1,000 and 700.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _balanceAfter = 0;

        public decimal Amount { get => _amount; set => _amount = value; }
        [StringLength(20)]
        public string Currency { get; set; } = "ر.س";

        // Descriptive reason text (مثال: عمولة مبيع، سحب رصيد، تسوية يدوية)
        public string Description { get; set; } = "";

        // تصنيف يربط السجل بحالة معينة في النظام (مثال: Commission, Withdrawal, Manual, ContractFee)
        [StringLength(50)]
        public string ReferenceType { get; set; } = "";
        /// <summary>
        /// Not nullable, so an entry without a reference keeps 0.
        /// </summary>
        public int ReferenceId { get; set; } = 0;

        // Running balance after this entry
        public decimal BalanceAfter { get => _balanceAfter; set => _balanceAfter = value; }

        public int? CreatedByUserId { get; set; }
        public DateTime TransactionDate { get; set; } = DateTime.Now;
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _baseAmount = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _taxAmount = 0;

        /// <summary>
        /// The base and tax split is stored beside Amount, and nothing in this type derives one
        /// from the other. Code that changes one must set the others too.
        /// </summary>
        public decimal BaseAmount { get => _baseAmount; set => _baseAmount = value; }
        public decimal TaxAmount { get => _taxAmount; set => _taxAmount = value; }
        public int? TaxFeeTypeId { get; set; }
        [ForeignKey("TaxFeeTypeId")]
        public virtual TaxFeeType? TaxFeeType { get; set; }
    }
}

namespace GaldaTia.Models
{
    [Table("AgencyLedger")]
    public class AgencyLedgerEntry
    {
        // ─────────────────────────────────────────────────────────────────────
        // Agency operational ledger: real-estate commissions, expenses, salaries.
        // Supports multi-branch and category tracking.
        // ─────────────────────────────────────────────────────────────────────
        [Key]
        public int Id { get; set; }

        // Nullable for hub-level entries
        public int? BranchId { get; set; }
        /// <summary>
        /// A null BranchId marks a hub-level entry with no branch.
        /// </summary>
        [ForeignKey("BranchId")]
        public virtual Branch? Branch { get; set; }

        // credit = agency receives money (commission received, fee received)
        // debit  = agency pays money (expense, salary, bonus)
        [Required]
        [StringLength(10)]
        public string EntryType { get; set; } = "credit";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _amount = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _baseAmount = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _taxAmount = 0;

        /// <summary>
        /// Amount and the BaseAmount/TaxAmount split are separate stored values, and this type does
        /// not keep them consistent.
        /// </summary>
        public decimal Amount { get => _amount; set => _amount = value; }

        // Tax / charge split
        public decimal BaseAmount { get => _baseAmount; set => _baseAmount = value; }
        public decimal TaxAmount { get => _taxAmount; set => _taxAmount = value; }
        public int? TaxFeeTypeId { get; set; }
        [ForeignKey("TaxFeeTypeId")]
        public virtual TaxFeeType? TaxFeeType { get; set; }
        [StringLength(20)]
        public string Currency { get; set; } = "ر.س";

        // Category: رواتب, سوشيال ميديا, صيانة, إيجار مكاتب, عمولات, Commission, SaleFee,
        //           ContractFee, Manual, Expense, Salary, Bonus
        [StringLength(50)]
        public string Category { get; set; } = "";

        // Free-text note: e.g. contract number, invoice reference
        public string Description { get; set; } = "";

        // Optional link back to contract that generated this entry
        public int? RelatedClientId { get; set; }
        public int? RelatedPropertyId { get; set; }
        public int? RelatedContractId { get; set; }

        // Optional receipt/voucher number from paper records
        [StringLength(100)]
        public string ReceiptNumber { get; set; } = "";

        public int? CreatedByUserId { get; set; }
        public DateTime TransactionDate { get; set; } = DateTime.Now;
        /// <summary>
        /// TransactionDate and CreatedAt each read the clock separately, so on a new object they
        /// can differ by a few ticks. TransactionDate may later be set to another day while
        /// CreatedAt keeps the insert time.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}

namespace GaldaTia.Models
{
    [Table("StaffCommissions")]
    public class StaffCommission
    {
        // ─────────────────────────────────────────────────────────────────────
        // Records commission breakdown per contract between two agents.
        // Rule defined per deal (not a fixed system policy).
        // Tracks what each staff member earned and whether it was paid.
        // ─────────────────────────────────────────────────────────────────────
        [Key]
        public int Id { get; set; }

        // Either Contract (rental) or SaleContract (sale) — one of them will be set
        public int? ContractId { get; set; }
        /// <summary>
        /// Both ids are nullable, and this type does not check that exactly one is set.
        /// </summary>
        public int? SaleContractId { get; set; }

        // Listing agent (owner side) and Buyer/Tenant agent (client side)
        public int? ListingAgentId { get; set; }
        public int? BuyerAgentId { get; set; }

        // Split percentage: e.g. 50/50 or custom rule
        public double SplitRulePct { get; set; } = 50;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _totalCommission = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _listingAgentShare = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _buyerAgentShare = 0;

        // Total commission for this deal and each agent's share
        public decimal TotalCommission { get => _totalCommission; set => _totalCommission = value; }
        /// <summary>
        /// Shares are stored, not computed from SplitRulePct. SplitRulePct is a double in
        /// percentage points, so it must be converted before multiplying decimals: a 10,000 total
        /// at 60 gives 6,000 and 4,000. Which agent takes the 60 side is not fixed here.
        /// </summary>
        public decimal ListingAgentShare { get => _listingAgentShare; set => _listingAgentShare = value; }
        public decimal BuyerAgentShare { get => _buyerAgentShare; set => _buyerAgentShare = value; }

        // Convenience flags to prevent double-payment
        public bool IsPaid { get; set; } = false;
        /// <summary>
        /// IsPaid and PaidDate are set independently; nothing here ties one to the other.
        /// </summary>
        public DateTime? PaidDate { get; set; }

        public string Notes { get; set; } = "";
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}

namespace GaldaTia.Models
{
    [Table("TaxFeeTypes")]
    public class TaxFeeType
    {
        // ─── DATABASE-DRIVEN TAX/FEE CONFIGURATION ───────────────────────────
        // Tax and Fee types are stored in this table instead of being hardcoded.
        // This allows admin to add new types or change rates without recompiling.

        [Key]
        public int Id { get; set; }

        // Display name (e.g. "ضريبة القيمة المضافة (15%)", "عمولة سمسارة 2.5%", "رسم وسيط بسعر ثابت")
        [Required]
        [StringLength(150)]
        public string Name { get; set; } = "";

        // Machine code (e.g. VAT_15, Commission_2_5, Broker_Fee_Flat)
        [StringLength(20)]
        public string Code { get; set; } = "";

        // Calculation method: "pct" (percentage of base amount) or "flat" (fixed flat rate/fee)
        [StringLength(10)]
        public string ApplyMethod { get; set; } = "pct";

        // Rate value: if ApplyMethod == "pct", value represents percentage points (15 = 15%).
        // If ApplyMethod == "flat", value represents the flat rate/fee in the given currency.
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _rate = 0;
        /// <summary>
        /// Read Rate according to ApplyMethod. With "pct", a base of 2,000 at Rate 15 gives 2,000 ×
        /// 15 / 100 = 300. With "flat", Rate 15 means 15 in Currency whatever the base. ApplyMethod
        /// values other than these two are not handled in this type.
        /// </summary>
        public decimal Rate { get => _rate; set => _rate = value; }

        [StringLength(20)]
        public string Currency { get; set; } = "ر.س";

        public bool IsActive { get; set; } = true;
        [StringLength(30)]
        public string AppliesTo { get; set; } = "both";
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}

namespace GaldaTia.Models
{
    [Table("LegalClauses")]
    public class LegalClause
    {
        // Master template terms that staff can select for a contract.

        [Key]
        public int Id { get; set; }

        // Title of clause (example: "بند الانسحاب المفاجئ", "شرط فض النزاع، حكم المحكمة")
        [Required]
        [StringLength(200)]
        public string Title { get; set; } = "";

        // Exact text body printed in contract when selected
        public string ClauseBody { get; set; } = "";

        // Specific types this clause applies to: "Rental", "Sale", or empty if agency-wide
        [StringLength(50)]
        public string ContractType { get; set; } = "";

        public bool IsActive { get; set; } = true;
        public int SortOrder { get; set; } = 0;
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}

namespace GaldaTia.Models
{
    [Table("ContractClauses")]
    public class ContractClause
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Both nullable and without ForeignKey attributes; nothing here requires either one to be
        /// set.
        /// </summary>
        public int? ContractId { get; set; }
        public int? SaleContractId { get; set; }

        public int ClauseId { get; set; }
        [ForeignKey("ClauseId")]
        public virtual LegalClause? Clause { get; set; }

        /// <summary>
        /// Per-contract order, separate from LegalClause.SortOrder.
        /// </summary>
        public int SortOrder { get; set; } = 0;
        public string CustomText { get; set; } = "";
    }
}

namespace GaldaTia.Models
{
    [Table("RadarMatches")]
    public class RadarMatch
    {
        // ─────────────────────────────────────────────────────────────────────
        // SmartRadar records every instance where a Property matches
        // the criteria set in a ClientRequest.
        // This logs alerts for staff.
        // ─────────────────────────────────────────────────────────────────────
        [Key]
        public int Id { get; set; }

        public int ClientRequestId { get; set; }
        [ForeignKey("ClientRequestId")]
        public virtual ClientRequest? ClientRequest { get; set; }

        public int PropertyId { get; set; }
        [ForeignKey("PropertyId")]
        public virtual Property? Property { get; set; }

        public double MatchScore { get; set; } = 0; // Percentage score (0.0 - 100.0)

        /// <summary>
        /// NotifiedAt and IsNotified are stored separately, and this type does not keep them in
        /// step.
        /// </summary>
        public DateTime? NotifiedAt { get; set; }
        public bool IsNotified { get; set; } = false;
        public bool IsActedOn { get; set; } = false; // Agent has seen / called the client

        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}

namespace GaldaTia.Models
{
    [Table("PublicLeads")]
    public class PublicLead
    {
        [Key]
        public int Id { get; set; }

        // Origin of the lead, e.g. "public_portal" (بوابة العملاء الخارجية)
        [StringLength(30)]
        public string SourceType { get; set; } = "public_portal";

        // --- Who submitted it ---
        [StringLength(150)]
        public string PostedByName { get; set; } = "";

        [StringLength(20)]
        public string PostedByMobile { get; set; } = "";

        // --- Request fields (budget, type, location) ---
        [StringLength(100)]
        public string PropertyType { get; set; } = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _budgetMin = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _budgetMax = 0;

        public decimal BudgetMin { get => _budgetMin; set => _budgetMin = value; }
        public decimal BudgetMax { get => _budgetMax; set => _budgetMax = value; }

        [StringLength(100)]
        public string City { get; set; } = "";

        [StringLength(100)]
        public string District { get; set; } = "";

        public string Description { get; set; } = "";

        public string PublicDisclosures { get; set; } = "";   // JSON array of public field keys, e.g. ["Location","PropertyType"]

        // --- Status tracks the lead's lifecycle in the public pool ---
        // open       = just posted, waiting for agencies to see/claim it
        // claimed    = fully claimed by one agency
        // contracted = that agency closed a contract with this lead's buyer
        [StringLength(20)]
        public string Status { get; set; } = "open";

        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public DateTime? ExpiresAt { get; set; }

        // Claim records made by agencies on this lead.
        public virtual ICollection<LeadClaim>? Claims { get; set; }
    }
}

namespace GaldaTia.Models
{
    [Table("LeadClaims")]
    public class LeadClaim
    {
        /// <summary>
        /// Per-agency claim record: one row per agency+lead pair.
        /// </summary>
        [Key]
        public int Id { get; set; }

        public int LeadId { get; set; }
        [ForeignKey("LeadId")]
        public virtual PublicLead? Lead { get; set; }

        public int? AgentUserId { get; set; }   // who on that agency claimed it

        /// <summary>
        /// [Required] rejects empty strings by default, so this "" default fails DataAnnotations
        /// validation until an agency id is set. EF Core also maps it as a non-nullable column.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string AgencyId { get; set; } = "";

        /// <summary>
        /// When this claim was made.
        /// </summary>
        public DateTime ClaimedAt { get; set; } = DateTime.Now;

        /// <summary>
        /// When this claim expires.
        /// </summary>
        public DateTime ExpiresAt { get; set; }

        [StringLength(20)]
        public string Status { get; set; } = "active";

        public DateTime? WithdrawnAt { get; set; }   // when the agent explicitly passed the lead
        public DateTime? RejectedAt { get; set; }    // when they rejected it

        public int? ContractId { get; set; }     // set if this claim led to a contract
    }
}

namespace GaldaTia.Models
{
    [Table("CoBrokingRequests")]
    public class CoBrokingRequest
    {
        // ─────────────────────────────────────────────────────────────────────
        // Co-broking sharing between agencies.
        // ─────────────────────────────────────────────────────────────────────
        [Key]
        public int Id { get; set; }

        public int PropertyId { get; set; }
        [ForeignKey("PropertyId")]
        public virtual Property? Property { get; set; }

        /// <summary>
        /// Both agency ids start as "" and fail [Required] validation until set, because empty
        /// strings count as missing.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string RequestingAgencyId { get; set; } = ""; // The agency who requested to share

        [Required]
        [StringLength(100)]
        public string OwningAgencyId { get; set; } = "";     // The agency who owns the property

        public int? RequestingAgentId { get; set; } // Agent on requesting agency

        // Split percentage for commission (e.g., 50% shared between both agencies)
        public double CommissionSplitPct { get; set; } = 50;

        // Pending / Accepted / Declined
        [StringLength(20)]
        public string Status { get; set; } = "pending";

        public DateTime RequestedAt { get; set; } = DateTime.Now;
        public DateTime? RespondedAt { get; set; }

        // If the property was sold/rented through this co-broking split,
        // link back to the closed contract
        public int? ClosedContractId { get; set; }

        public string Notes { get; set; } = "";
    }
}

namespace GaldaTia.Models
{
    [Table("DashboardAlerts")]
    public class DashboardAlert
    {
        // ─────────────────────────────────────────────────────────────────────
        // Persistent alert store. Cross-agent rule-based alerts:
        //   • تأخر مدفوعات (Late/Overdue payments)
        //   • إيجارات منتهية قريباً (Expiring contracts)
        //   • عقود مكتملة بانتظار التدقيق (Audit-ready closed contracts)
        // ─────────────────────────────────────────────────────────────────────
        [Key]
        public int Id { get; set; }

        // Scope: null = global, else scoped per agent
        public int? UserId { get; set; }

        /// <summary>
        /// AlertType starts empty and so fails [Required] validation until a type is assigned.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string AlertType { get; set; } = "";

        [StringLength(20)]
        public string Severity { get; set; } = "warning";

        /// <summary>
        /// Short title shown as toast header or card title.
        /// </summary>
        [Required]
        [StringLength(200)]
        public string Title { get; set; } = "";

        /// <summary>Full message body shown in toast and dashboard card.</summary>
        public string Body { get; set; } = "";

        /// <summary>Which entity this alert refers to (Contract, Client, PaymentInstallment…)</summary>
        [StringLength(50)]
        public string RelatedEntityType { get; set; } = "";

        /// <summary>The entity's DB Id.</summary>
        public int RelatedEntityId { get; set; } = 0;

        /// <summary>
        /// IsRead and IsDismissed are independent flags.
        /// </summary>
        public bool IsRead { get; set; } = false;
        public bool IsDismissed { get; set; } = false;

        /// <summary>The date the alert condition is triggered (e.g. due date for a late payment).</summary>
        public DateTime TriggerDate { get; set; } = DateTime.Now;

        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}

namespace GaldaTia.Models
{
    [Table("AdCampaigns")]
    public class AdCampaign
    {
        // ─────────────────────────────────────────────────────────────────────
        // Simple banner ad campaign stored locally.
        // ─────────────────────────────────────────────────────────────────────
        [Key]
        public int Id { get; set; }

        /// <summary>Campaign title shown in admin UI — not in ads themselves.</summary>
        [Required]
        [StringLength(200)]
        public string Title { get; set; } = "";

        /// <summary>
        /// top    = hero banner
        /// bottom = footer strip
        /// sidebar = side panel
        /// </summary>
        [StringLength(10)]
        public string Zone { get; set; } = "top";

        /// <summary>Local path to the uploaded banner image.</summary>
        [StringLength(500)]
        public string ImagePath { get; set; } = "";

        /// <summary>URL of the banner image.</summary>
        [StringLength(500)]
        public string ImageUrl { get; set; } = "";

        /// <summary>Destination the banner links to when clicked (e.g. property details page).</summary>
        [StringLength(500)]
        public string TargetUrl { get; set; } = "";

        /// <summary>Start date, stored as a string.</summary>
        [StringLength(30)]
        public string StartDate { get; set; } = "";

        /// <summary>End date — empty means no expiry.</summary>
        [StringLength(30)]
        public string EndDate { get; set; } = "";

        /// <summary>Disable to hide without deleting.</summary>
        public bool IsActive { get; set; } = true;

        /// <summary>Campaign priority within a zone.</summary>
        public int Priority { get; set; } = 0;

        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}

namespace GaldaTia.Models
{
    [Table("PostDatedChecks")]
    public class PostDatedCheck
    {
        // ─────────────────────────────────────────────────────────────────────
        // Real Estate: Tenants/Buyers give post-dated checks covering months
        // of rent or sale installments. This table tracks every check from
        // receipt through clearing/bouncing, ties it to the contract/sale,
        // and records exact amounts.
        // ─────────────────────────────────────────────────────────────────────
        [Key]
        public int Id { get; set; }

        // Which contract/sale does this check belong to
        public int? ContractId { get; set; }
        [ForeignKey("ContractId")]
        public virtual Contract? Contract { get; set; }

        public int? SaleContractId { get; set; }
        [ForeignKey("SaleContractId")]
        public virtual SaleContract? SaleContract { get; set; }

        // Who gave this check
        public int? ClientId { get; set; }
        [ForeignKey("ClientId")]
        public virtual Client? Client { get; set; }

        // Bank/cheque details
        [Required]
        [StringLength(100)]
        public string CheckNumber { get; set; } = "";

        [StringLength(150)]
        public string BankName { get; set; } = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private decimal _amount = 0;
        public decimal Amount { get => _amount; set => _amount = value; }

        [StringLength(20)]
        public string Currency { get; set; } = "ر.س";

        // Due date — when the check is due for deposit/clearance
        [StringLength(30)]
        public string DueDate { get; set; } = "";

        // Status: Pending → Cleared | Bounced | Returned
        // Pending = waiting for due date; Cleared = funds confirmed; Bounced = no funds
        [StringLength(20)]
        public string Status { get; set; } = "Pending";

        // Clearance record (set when status becomes Cleared or Bounced)
        [StringLength(30)]
        public string ClearedDate { get; set; } = "";

        /// <summary>
        /// Clearance dates are text like DueDate, so compare them only after parsing.
        /// </summary>
        [StringLength(30)]
        public string BouncedDate { get; set; } = "";

        // Who created this record (agent who registered the check)
        public int? ReceivedByUserId { get; set; }

        public string Notes { get; set; } = "";
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        // Path to scanned image of the check.
        [StringLength(500)]
        public string CheckImagePath { get; set; } = "";

        // Arabic display label for UI (computed, not stored)
        [NotMapped]
        public string StatusDisplay => Status switch
        {
            "Pending" => "معلق",
            "Cleared" => "مُصرَّف",
            "Bounced" => "مرتجع (بدون رصيد)",
            "Returned" => "مُعاد للعميل",
            _ => Status
        };
    }
}
