/*
 * An entity mapped to the ESignatures table that records one signing event: the signer, their
 * role, IP address, location, signing time, signature image path, document hash and a verification
 * flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GaldaTia.Models
{
    [Table("ESignatures")]
    public class ESignature
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Both contract links are nullable integers with no ForeignKey attribute, so neither has a
        /// navigation property here.
        /// </summary>
        public int? ContractId { get; set; }
        public int? SaleContractId { get; set; }

        public int? SignerClientId { get; set; }
        [ForeignKey("SignerClientId")]
        public virtual Client SignerClient { get; set; }

        [StringLength(50)]
        public string SignerRole { get; set; } = "";

        [StringLength(50)]
        public string IPAddress { get; set; } = "";

        /// <summary>
        /// Coordinates default to 0.0, not null, so an unset location reads as 0,0.
        /// </summary>
        public double GeoLatitude { get; set; } = 0.0;
        public double GeoLongitude { get; set; } = 0.0;

        /// <summary>
        /// Set from local machine time when the object is constructed.
        /// </summary>
        public System.DateTime SignedAt { get; set; } = System.DateTime.Now;
        
        [StringLength(500)]
        public string SignatureImagePath { get; set; } = "";

        [StringLength(100)]
        public string DocumentHash { get; set; } = "";
        /// <summary>
        /// Starts as true for every new instance unless a caller changes it.
        /// </summary>
        public bool IsVerified { get; set; } = true;
    }
}
