/*
 * Entity for the Settings table, holding office-wide configuration. It covers currency and
 * percentages, print layout, backup and storage folders, licensing fields, contact links, default
 * advert and contract texts, a password, and cloud-backup options. WebViewBridgeService reads the
 * first row of this table to pick its data folder from StoragePath1 and StoragePath2, and writes
 * StoragePath1 back when the folder is changed.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GaldaTia.Models
{
    [Table("Settings")]
    public class Setting
    {
        [Key]
        public int Id { get; set; }
 
        [StringLength(10)]
        public string Currency { get; set; }
 
        public decimal CommissionPercentage { get; set; }
        public decimal TaxPercentage { get; set; }
 
        [StringLength(255)]
        public string LogoPath { get; set; }
 
        [StringLength(150)]
        public string OfficeName { get; set; }
 
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }
        public bool IsEnglish { get; set; }

        // ─── إعدادات النسخ الاحتياطي والمسار الآمن ───
        [StringLength(500)]
        public string AutoBackupPath { get; set; }

        [StringLength(500)]
        public string DocumentsBasePath { get; set; }

        // ─── إعدادات الترخيص والحماية ───
        [StringLength(100)]
        public string LicenseKey { get; set; }

        /// <summary>
        /// SecurityManager.GenerateHWID produces either a 64-character uppercase hex string or a
        /// short fixed fallback, and both fit within this 100-character limit.
        /// </summary>
        [StringLength(100)]
        public string RegisteredHWID { get; set; }

        public bool IsActivated { get; set; }
 
        // ─── بيانات التواصل ───
        [StringLength(50)]
        public string WhatsAppNumber { get; set; }

        [StringLength(200)]
        public string FacebookUrl { get; set; }

        [StringLength(200)]
        public string InstagramUrl { get; set; }

        [StringLength(200)]
        public string TwitterUrl { get; set; }

        [StringLength(200)]
        public string WebsiteUrl { get; set; }
        // ─── نص القسم الثابت في الإعلان ───
        public string DefaultAdText { get; set; }

        // ─── كلمة المرور والرادار ───
        [StringLength(100)]
        public string UserPassword { get; set; } = "1234";

        /// <summary>
        /// New rows start with a tolerance of 20.0.
        /// </summary>
        public double RadarTolerancePct { get; set; } = 20.0;

        // ─── مسار الخلفية الخاصة بالطباعة ───
        [StringLength(500)]
        public string PrintBackgroundPath { get; set; }

        /// <summary>
        /// Neither path has a length limit. The bridge service tries StoragePath1 first and then
        /// StoragePath2, uses a path only when its drive root exists, and appends a SyrotroData
        /// subfolder to it.
        /// </summary>
        public string StoragePath1 { get; set; } = "";
        public string StoragePath2 { get; set; } = "";

        // ملاحظات افتراضية لعقد البيع (تظهر في صفحة العقد)
        public string SaleContractDefaultNotes { get; set; }

        // لغة واجهة الموقع
        [StringLength(10)]
        public string AppLanguage { get; set; } = "";

        // ─── النسخ الاحتياطي السحابي (Cloud Backup) ───
        [StringLength(500)]
        public string CloudBackupUploadUrl { get; set; } = "";

        /// <summary>
        /// Cloud backup is off by default, with the interval preset to 30 minutes.
        /// </summary>
        public bool EnableCloudBackup { get; set; } = false;

        public int CloudBackupIntervalMinutes { get; set; } = 30;

        // ─── التحقق من التكامل عند بدء التشغيل ───
        public bool EnableIntegrityChecks { get; set; } = true;
    }
}
