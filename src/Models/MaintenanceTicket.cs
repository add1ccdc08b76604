/*
 * Entities for maintenance requests and the technicians assigned to them. Each ticket is mapped to
 * the MaintenanceTickets table and must reference a property. It may also link to a tenant client
 * and to a TechnicianDirectory row through nullable foreign keys. A ticket holds free-text status
 * and priority values, estimated and final costs in a currency string, and a flag for deducting
 * the cost from the owner ledger. It also stores an optional agency ledger entry id, timestamps
 * and the ids of the creating and assigning users.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GaldaTia.Models
{
    [Table("MaintenanceTickets")]
    public class MaintenanceTicket
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Non-nullable, so every ticket must point to a property.
        /// </summary>
        public int PropertyId { get; set; }
        [ForeignKey("PropertyId")]
        public virtual Property Property { get; set; }

        public int? TenantClientId { get; set; } // العميل المنبّه (المستأجر)
        [ForeignKey("TenantClientId")]
        public virtual Client TenantClient { get; set; }

        public int? TechnicianId { get; set; } // الفني المستدعى
        [ForeignKey("TechnicianId")]
        public virtual TechnicianDirectory Technician { get; set; }

        [Required, StringLength(200)]
        public string IssueTitle { get; set; } = "";
        public string IssueDescription { get; set; } = "";
        [StringLength(100)]
        public string Category { get; set; } = "";

        /// <summary>
        /// Priority and Status are unconstrained strings limited to 20 and 30 characters,
        /// defaulting to "normal" and "Open".
        /// </summary>
        [StringLength(20)]
        public string Priority { get; set; } = "normal";

        [StringLength(30)]
        public string Status { get; set; } = "Open";

        /// <summary>
        /// Both costs start at zero.
        /// </summary>
        public decimal EstimatedCost { get; set; } = 0m;
        public decimal FinalCost { get; set; } = 0m;

        [StringLength(20)]
        public string Currency { get; set; } = "ر.س";

        /// <summary>
        /// This flag and AgencyLedgerEntryId are separate fields, and nothing here keeps them
        /// consistent.
        /// </summary>
        public bool DeductFromOwnerLedger { get; set; } = false;
        public int? AgencyLedgerEntryId { get; set; } // إذا تم إنشاء قيد في دفتر الوكالة

        public string Notes { get; set; } = "";
        [StringLength(500)]
        public string AttachmentPath { get; set; } = "";

        public System.DateTime CreatedAt { get; set; } = System.DateTime.Now;
        /// <summary>
        /// Stays null until something sets it.
        /// </summary>
        public System.DateTime? ResolvedAt { get; set; }
        public int? CreatedByUserId { get; set; }
        public int? AssignedByUserId { get; set; }
        public string? BranchName { get; set; }
    }

    // دليل الفنيين: الفني المستدعى لتذاكر الصيانة
    [Table("TechnicianDirectory")]
    public class TechnicianDirectory
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// New technicians start active.
        /// </summary>
        public bool IsActive { get; set; } = true;
    }
}
