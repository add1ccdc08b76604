/*
 * Defines the Clients table entity for Entity Framework: a person's identity fields, an optional
 * agent with power-of-attorney details, company and group fields, and navigation collections to
 * ownerships, contracts and group members. Two NotMapped properties are computed on each read and
 * never stored. One turns the free-text capacity string into a number, and the other builds a
 * label from the category and group flags. Many string fields default to empty, while
 * IdentityNumber, Mobile, Address, Role and the path fields without initializers start as null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;

namespace GaldaTia.Models
{
    [Table("Clients")]
    public class Client
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [StringLength(150)]
        public string Name { get; set; }

        [StringLength(50)]
        public string IdentityNumber { get; set; }

        [StringLength(20)]
        public string Mobile { get; set; }

        [StringLength(255)]
        public string Address { get; set; }

        /// <summary>
        /// Derived from MaxFinancialCapacity on every read; blank, null or unparseable text yields
        /// 0 instead of throwing.
        /// </summary>
        [NotMapped]
        public decimal MaxFinancialCapacityAmount
        {
            get
            {
                if (string.IsNullOrWhiteSpace(MaxFinancialCapacity)) return 0;
                
                // Thousands separators, ordinary spaces and non-breaking spaces are stripped
                // first, so "1,250 000" becomes "1250000" and parses to 1250000.
                string cleaned = MaxFinancialCapacity.Replace(",", "").Replace(" ", "").Replace("\u00A0", "");
                // The invariant culture makes the dot the decimal separator, so "12.5" parses as
                // 12.5, while text containing words, such as "5 million" (stripped to "5million"),
                // fails and falls through to 0.
                if (decimal.TryParse(cleaned, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal val))
                {
                    return val;
                }
                return 0;
            }
        }

        /// <summary>
        /// Free text up to 200 characters; read it as a number through MaxFinancialCapacityAmount.
        /// </summary>
        [StringLength(200)]
        public string MaxFinancialCapacity { get; set; } = "";

        [StringLength(255)]
        public string IdentityDocumentPath { get; set; }

        [StringLength(100)]
        public string FamilyName { get; set; } = "";

        [StringLength(100)]
        public string FatherName { get; set; } = "";

        [StringLength(100)]
        public string MotherName { get; set; } = "";

        /// <summary>
        /// Kept as a string, not a DateTime, so whatever format is entered is stored unchanged.
        /// </summary>
        [StringLength(30)]
        public string BirthDate { get; set; } = "";

        [StringLength(100)]
        public string Role { get; set; }

        // ─── رابط الموقع الجغرافي ───
        [StringLength(500)]
        public string LocationLink { get; set; }

        /// <summary>
        /// New instances start with a share of 100, while AgentSharePercentage below starts at 0.
        /// </summary>
        public decimal SharePercentage { get; set; } = 100m;

        /// <summary>
        /// DisplayName reads this flag, not ClientCategory, so a client whose category is "group"
        /// but whose IsGroup is false shows its plain Name.
        /// </summary>
        public bool IsGroup { get; set; } = false;

        [StringLength(150)]
        public string GroupName { get; set; } = "";

        [StringLength(100)]
        public string GroupRole { get; set; } = "";

        [StringLength(150)]
        public string AgentName { get; set; } = "";

        [StringLength(100)]
        public string AgentFamilyName { get; set; } = "";

        [StringLength(50)]
        public string AgentIdentity { get; set; } = "";

        [StringLength(20)]
        public string AgentMobile { get; set; } = "";

        [StringLength(30)]
        public string AgentBirthDate { get; set; } = "";

        // نسبة الوكالة
        public decimal AgentSharePercentage { get; set; } = 0m;

        [StringLength(100)]
        public string AgentRole { get; set; } = "";

        [StringLength(50)]
        public string AgentPOAType { get; set; } = "";

        [StringLength(200)]
        public string AgentPOAIssuer { get; set; } = "";

        [StringLength(100)]
        public string AgentPOANumber { get; set; } = "";

        [StringLength(30)]
        public string AgentPOADate { get; set; } = "";

        [StringLength(30)]
        public string AgentPOAExpiry { get; set; } = "";

        [StringLength(500)]
        public string AgentPOAImagePath { get; set; } = "";

        [StringLength(500)]
        public string AgentIdentityImagePath { get; set; } = "";

        public bool IsCompleted { get; set; } = false;

        // ─── بيانات إضافية ───
        [StringLength(100)]
        public string Profession { get; set; } = "";

        [StringLength(100)]
        public string Nickname { get; set; } = "";

        [StringLength(500)]
        public string PhotoPath { get; set; } = "";

        // ─── نوع العميل: individual=فرد، company=شركة، group=مجموعة ───
        [StringLength(20)]
        public string ClientCategory { get; set; } = "individual";

        // ─── خاصة بالشركة ───
        [StringLength(50)]
        public string CompanyRegNumber { get; set; } = "";

        [StringLength(50)]
        public string TaxNumber { get; set; } = "";

        // ─── خاصة بالمجموعة ───
        [StringLength(500)]
        public string GroupDescription { get; set; } = "";

        /// <summary>
        /// Virtual so Entity Framework can lazy-load them when proxies are enabled; they are not
        /// initialized here and are null on a freshly constructed instance.
        /// </summary>
        public virtual ICollection<Ownership> Ownerships { get; set; }
        public virtual ICollection<Contract> Contracts { get; set; }
        public virtual ICollection<ClientGroupMember> GroupMembers { get; set; }

        /// <summary>
        /// Company takes precedence over group: a client with category "company" and IsGroup true
        /// gets the building prefix and Name, never GroupName.
        /// </summary>
        [NotMapped]
        public string DisplayName
        {
            get
            {
                if (ClientCategory == "company") return "🏢 " + Name;
                // For a group, GroupName is used when it is not blank, otherwise Name; e.g.
                // GroupName "" and Name "Heirs" gives the group prefix followed by "Heirs".
                if (IsGroup) return "👥 " + (string.IsNullOrWhiteSpace(GroupName) ? Name : GroupName);
                // Only this branch maps a null Name to an empty string; in the two branches above,
                // concatenating a null Name yields just the prefix.
                return Name ?? "";
            }
        }
    }
}
