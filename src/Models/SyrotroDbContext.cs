/*
 * Defines the Entity Framework Core context for a SQLite database file and the schema upkeep that
 * runs alongside it. The file location comes from ResolveDatabasePath. GetConnectionString wraps
 * that path, and OnConfiguring uses the result when the caller passed no provider.
 * ApplySafeAlterTables works on the context's connection with raw SQL. It adds missing columns
 * from a fixed list, rebuilds the Vouchers view over Treasury, creates tables that may be absent,
 * and seeds lookup rows and contract templates through SeedDefaultLookups and
 * SeedDefaultTemplates. Each schema step has its own try block, so a failing step is skipped and
 * later steps still run. Steps check for existing objects or tolerate them, so the method can run
 * again on a database that is already current.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;

namespace GaldaTia.Models
{
    /// <summary>
    /// Exposes one DbSet per entity type and adds static helpers that locate the database file.
    /// Schema creation and upgrades are done by ApplySafeAlterTables with hand-written SQL, not by
    /// anything in OnModelCreating, so a new column needs an entry there as well as on the entity.
    /// </summary>
    public class SyrotroDbContext : DbContext
    {
        /// <summary>
        /// EF Core assigns every DbSet property when the context is constructed. The null!
        /// initializer only satisfies the nullable checker; these properties are not null once the
        /// context exists.
        /// </summary>
        public DbSet<Setting> Settings { get; set; } = null!;
        public DbSet<User> Users { get; set; } = null!;
        public DbSet<Client> Clients { get; set; } = null!;
        public DbSet<Property> Properties { get; set; } = null!;
        public DbSet<Ownership> Ownerships { get; set; } = null!;
        public DbSet<Coordinate> Coordinates { get; set; } = null!;
        public DbSet<Unit> Units { get; set; } = null!;
        public DbSet<TreasuryTransaction> TreasuryTransactions { get; set; } = null!;
        public DbSet<Contract> Contracts { get; set; } = null!;
        public DbSet<RentInstallment> RentInstallments { get; set; } = null!;
        public DbSet<PropertyBound> PropertyBounds { get; set; } = null!;
        public DbSet<PropertyAttachment> PropertyAttachments { get; set; } = null!;
        public DbSet<PropertyInstallment> PropertyInstallments { get; set; } = null!;
        public DbSet<LookupCategory> LookupCategories { get; set; } = null!;
        public DbSet<LookupItem> LookupItems { get; set; } = null!;
        public DbSet<ContractTemplate> ContractTemplates { get; set; } = null!;
        public DbSet<PropertyBroker> PropertyBrokers { get; set; } = null!;
        public DbSet<HandoverSchedule> HandoverSchedules { get; set; } = null!;
        public DbSet<ClientGroupMember> ClientGroupMembers { get; set; } = null!;
        public DbSet<ContractMember> ContractMembers { get; set; } = null!;
        public DbSet<OfficeAuthContract> OfficeAuthContracts { get; set; } = null!;
        public DbSet<SaleContract> SaleContracts { get; set; } = null!;
        public DbSet<SaleInstallment> SaleInstallments { get; set; } = null!;
        public DbSet<Branch> Branches { get; set; } = null!;
        public DbSet<ClientPhone> ClientPhones { get; set; } = null!;
        public DbSet<ClientAddress> ClientAddresses { get; set; } = null!;
        public DbSet<ClientAddressPhoto> ClientAddressPhotos { get; set; } = null!;
        /// <summary>
        /// By EF Core convention the table name follows the DbSet property name, not the entity
        /// type name. This set therefore maps to ClientTimeline rather than ClientTimelineEntries
        /// unless the entity type configures otherwise. The same applies to ClientLedger,
        /// AgencyLedger, PowersOfAttorney and TechnicianDirectory.
        /// </summary>
        public DbSet<ClientTimelineEntry> ClientTimeline { get; set; } = null!;
        public DbSet<PowerOfAttorney> PowersOfAttorney { get; set; } = null!;
        public DbSet<ClientRequest> ClientRequests { get; set; } = null!;
        public DbSet<PropertyAmenity> PropertyAmenities { get; set; } = null!;
        public DbSet<ClientLedgerEntry> ClientLedger { get; set; } = null!;
        public DbSet<AgencyLedgerEntry> AgencyLedger { get; set; } = null!;
        public DbSet<StaffCommission> StaffCommissions { get; set; } = null!;
        public DbSet<TaxFeeType> TaxFeeTypes { get; set; } = null!;
        public DbSet<LegalClause> LegalClauses { get; set; } = null!;
        public DbSet<ContractClause> ContractClauses { get; set; } = null!;
        public DbSet<RadarMatch> RadarMatches { get; set; } = null!;
        public DbSet<PublicLead> PublicLeads { get; set; } = null!;
        public DbSet<LeadClaim> LeadClaims { get; set; } = null!;
        public DbSet<CoBrokingRequest> CoBrokingRequests { get; set; } = null!;
        public DbSet<DashboardAlert> DashboardAlerts { get; set; } = null!;
        public DbSet<AdCampaign> AdCampaigns { get; set; } = null!;
        public DbSet<PostDatedCheck> PostDatedChecks { get; set; } = null!;
        public DbSet<MaintenanceTicket> MaintenanceTickets { get; set; } = null!;
        public DbSet<TechnicianDirectory> TechnicianDirectory { get; set; } = null!;
        public DbSet<ESignature> ESignatures { get; set; } = null!;

        /// <summary>
        /// With this constructor no options are supplied, so OnConfiguring finds the builder
        /// unconfigured and points it at the SQLite file from ResolveDatabasePath.
        /// </summary>
        public SyrotroDbContext() { }

        /// <summary>
        /// Options passed here, for example from dependency injection, take precedence. If they
        /// already name a provider, OnConfiguring leaves them untouched and the config.json lookup
        /// is not used.
        /// </summary>
        public SyrotroDbContext(DbContextOptions<SyrotroDbContext> options) : base(options) { }

        /// <summary>
        /// Returns the SQLite file path. The default is SyrotroDB.sqlite in the application base
        /// directory, and a DatabasePath string in config.json can override it. The method never
        /// throws: a missing file, unreadable file or malformed JSON all leave the default in
        /// place.
        /// </summary>
        public static string ResolveDatabasePath()
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory;
            string dbPath = Path.Combine(appDir, "SyrotroDB.sqlite");

            try
            {
                string configPath = Path.Combine(appDir, "config.json");
                // This second candidate is only a fallback. The config.json beside the application
                // wins whenever both files exist.
                string localConfig = Path.Combine(Environment.CurrentDirectory, "config.json");

                // The candidates are picked in order: application folder, then working directory,
                // then null when neither file exists. With null, the default path set above is
                // returned unchanged.
                string? activeConfig = File.Exists(configPath) ? configPath : (File.Exists(localConfig) ? localConfig : null);

                if (!string.IsNullOrWhiteSpace(activeConfig) && File.Exists(activeConfig))
                {
                    string json = File.ReadAllText(activeConfig);
                    // بقية القيم قد لا تكون نصوصاً: يُقرأ DatabasePath وحده
                    using var doc = System.Text.Json.JsonDocument.Parse(json);
                    // The override is accepted only when DatabasePath is a JSON string with
                    // visible characters. A number, null, empty string or whitespace-only string
                    // keeps the default. The value is not checked for existence or made absolute
                    // here.
                    if (doc.RootElement.TryGetProperty("DatabasePath", out var path) && path.ValueKind == System.Text.Json.JsonValueKind.String && !string.IsNullOrWhiteSpace(path.GetString()))
                    {
                        // The configured text is used verbatim. A relative value such as
                        // data/app.sqlite is passed on as written and is not combined with appDir.
                        dbPath = path.GetString();
                    }
                }
            }
            catch { }
            // Example: with no config.json anywhere, the result is appDir joined with
            // SyrotroDB.sqlite. With {"DatabasePath": "D:/data/x.sqlite"} beside the executable,
            // the result is D:/data/x.sqlite.
            return dbPath;
        }

        /// <summary>
        /// Builds the minimal SQLite connection string from the resolved path. The config file is
        /// read again on every call, so a changed config.json takes effect for the next context
        /// created.
        /// </summary>
        public static string GetConnectionString()
        {
            // Example: a resolved path of D:/data/x.sqlite gives "Data Source=D:/data/x.sqlite".
            // No other connection keywords are set.
            return $"Data Source={ResolveDatabasePath()}";
        }

        /// <summary>
        /// Runs on every context instance before first use. It only supplies a provider when none
        /// was configured by the constructor's options.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // IsConfigured is true when the options constructor already selected a provider.
            // Skipping here keeps those options, rather than overriding them with the file from
            // config.json.
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseSqlite(GetConnectionString());
            }
        }

        /// <summary>
        /// No fluent mapping is added. The model comes from EF Core conventions applied to the
        /// DbSet entity types, plus whatever those types declare themselves.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Brings an existing database up to the schema this code expects. It adds listed columns
        /// that are absent, recreates the Vouchers view, creates missing tables and seeds default
        /// data. Errors are handled per step, so one bad step does not stop the others. The step
        /// order matters: Treasury gets its branch columns before the view selects them, and the
        /// lookup and template tables exist before their seed methods run.
        /// </summary>
        public void ApplySafeAlterTables()
        {
            // Uses the connection that belongs to this context, so the commands below run against
            // the same database file that EF Core queries use.
            using var conn = Database.GetDbConnection();
            // The raw ADO.NET commands below need an open connection. Each command is created from
            // this one connection.
            conn.Open();

            // Each tuple holds a table, a column and the SQL type clause appended after ADD
            // COLUMN. Every NOT NULL entry carries a DEFAULT, because SQLite refuses to add a NOT
            // NULL column without a non-null default to existing rows. Text defaults in Arabic are
            // stored as literal values in those rows. Order within the list does not matter, since
            // each entry is checked on its own.
            var alterStatements = new[]
            {
                ("Properties", "TotalArea", "REAL    NOT NULL DEFAULT 0"),
                ("Properties", "SubType", "TEXT"),
                ("Properties", "OwnershipDocument", "TEXT"),
                ("Properties", "NumberOfStreets", "INTEGER NOT NULL DEFAULT 1"),
                ("Properties", "NearbyLandmarks", "TEXT"),
                ("Properties", "HasNorthFacade", "INTEGER NOT NULL DEFAULT 0"),
                ("Properties", "HasSouthFacade", "INTEGER NOT NULL DEFAULT 0"),
                ("Properties", "HasEastFacade", "INTEGER NOT NULL DEFAULT 0"),
                ("Properties", "HasWestFacade", "INTEGER NOT NULL DEFAULT 0"),
                ("PropertyBounds", "Area", "REAL    NOT NULL DEFAULT 0"),
                ("PropertyBounds", "LengthText", "TEXT    NOT NULL DEFAULT ''"),
                ("Units", "Length", "REAL    NOT NULL DEFAULT 0"),
                ("Units", "Width", "REAL    NOT NULL DEFAULT 0"),
                ("Clients", "IdentityDocumentPath", "TEXT"),
                ("Clients", "Role", "TEXT"),
                ("Clients", "LocationLink", "TEXT"),
                ("Clients", "AgentPOAIssuer", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentPOANumber", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentPOADate", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentPOAExpiry", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "IsCompleted", "INTEGER NOT NULL DEFAULT 0"),
                ("Properties", "OwnerStatus", "TEXT"),
                ("Properties", "OwnerName", "TEXT"),
                ("Properties", "CommissionerName", "TEXT"),
                ("Properties", "CommissionerIdentity", "TEXT"),
                ("Properties", "CommissionerMobile", "TEXT"),
                ("Properties", "CommissionerAddress", "TEXT"),
                ("Properties", "CommissionerLocationLink", "TEXT"),
                ("Properties", "CourtAuthorizationPath", "TEXT"),
                ("Properties", "PrintedAuthorizationPath", "TEXT"),
                ("Properties", "HasCourtPOA", "INTEGER NOT NULL DEFAULT 0"),
                ("Properties", "HasOfficePOA", "INTEGER NOT NULL DEFAULT 0"),
                ("Contracts", "CommissionRate", "REAL NOT NULL DEFAULT 2.5"),
                ("Contracts", "CommissionAmount", "REAL NOT NULL DEFAULT 0"),
                ("Contracts", "SellerName", "TEXT"),
                ("Contracts", "SellerIdentity", "TEXT"),
                ("Contracts", "ContractBuyerName", "TEXT"),
                ("Contracts", "ContractBuyerIdentity", "TEXT"),
                ("Contracts", "ContractBuyerMobile", "TEXT"),
                ("Properties", "CommissionRate", "REAL NOT NULL DEFAULT 2.5"),
                ("Properties", "SoldDate", "TEXT"),
                ("Properties", "SoldPrice", "REAL NOT NULL DEFAULT 0"),
                ("Properties", "BuyerClientId", "INTEGER"),
                ("Properties", "BuyerName", "TEXT"),
                ("Properties", "BuyerIdentity", "TEXT"),
                ("Properties", "BuyerMobile", "TEXT"),
                ("Properties", "BuyerAddress", "TEXT"),
                ("Properties", "SaleStatus", "TEXT NOT NULL DEFAULT 'متاح'"),
                ("Properties", "IsCashPayment", "INTEGER NOT NULL DEFAULT 0"),
                ("Properties", "IsDeferredPayment", "INTEGER NOT NULL DEFAULT 0"),
                ("Properties", "IsInstallmentPayment", "INTEGER NOT NULL DEFAULT 0"),
                ("Properties", "InstallmentPrice", "REAL NOT NULL DEFAULT 0"),
                ("Properties", "City", "TEXT"),
                ("Properties", "District", "TEXT"),
                ("Properties", "ConstructionStatus", "TEXT"),
                ("Properties", "AreaUnit", "TEXT NOT NULL DEFAULT 'م2'"),
                ("Properties", "FurnishingStatus", "TEXT NOT NULL DEFAULT 'غير مفروش'"),
                ("Properties", "FurnishingsDescription", "TEXT NOT NULL DEFAULT ''"),
                ("Properties", "RoomsCount", "INTEGER NOT NULL DEFAULT 0"),
                ("ClientRequests", "DistrictsJson", "TEXT NOT NULL DEFAULT '[]'"),
                ("ClientRequests", "FurnishingStatus", "TEXT NOT NULL DEFAULT 'غير مفروش'"),
                ("ClientRequests", "MinRooms", "INTEGER NOT NULL DEFAULT 0"),
                ("ClientRequests", "MaxRooms", "INTEGER NOT NULL DEFAULT 0"),
                ("Contracts", "ContractStatus", "TEXT NOT NULL DEFAULT 'ساري'"),
                ("Contracts", "RenewalOfContractId", "INTEGER"),
                ("Contracts", "CancellationReason", "TEXT"),
                ("Contracts", "RentPeriod", "TEXT"),
                ("Contracts", "SeasonDays", "INTEGER NOT NULL DEFAULT 0"),
                ("Contracts", "PeriodicRentAmount", "REAL NOT NULL DEFAULT 0"),
                ("Contracts", "DepositAmount", "REAL NOT NULL DEFAULT 0"),
                ("Contracts", "DepositStatus", "TEXT NOT NULL DEFAULT 'محتجز'"),
                ("Contracts", "DepositReturnDate", "TEXT"),
                ("Contracts", "DepositNotes", "TEXT"),
                ("Contracts", "CollectionByOffice", "INTEGER NOT NULL DEFAULT 0"),
                ("Contracts", "CollectionCommRate", "REAL NOT NULL DEFAULT 5"),
                ("Contracts", "CommissionPaidToTreasury", "INTEGER NOT NULL DEFAULT 0"),
                ("Contracts", "LandlordClientId", "INTEGER"),
                ("Contracts", "LandlordName", "TEXT"),
                ("Contracts", "LandlordIdentity", "TEXT"),
                ("Contracts", "LandlordMobile", "TEXT"),
                ("RentInstallments", "PaidDate", "TEXT"),
                ("RentInstallments", "PaidAmount", "REAL NOT NULL DEFAULT 0"),
                ("RentInstallments", "PaymentMethod", "TEXT"),
                ("RentInstallments", "ReceiptNumber", "TEXT"),
                ("RentInstallments", "CollectionCommission", "REAL NOT NULL DEFAULT 0"),
                ("RentInstallments", "CommissionPaidToTreasury", "INTEGER NOT NULL DEFAULT 0"),
                ("RentInstallments", "InstallmentNumber", "INTEGER NOT NULL DEFAULT 0"),
                ("Contracts", "EarnestAmount", "REAL NOT NULL DEFAULT 0"),
                ("Contracts", "EarnestPaidDate", "TEXT"),
                ("Contracts", "EarnestStatus", "TEXT NOT NULL DEFAULT 'محجوز'"),
                ("Contracts", "EarnestNotes", "TEXT"),
                ("Settings", "PrintBackgroundPath", "TEXT"),
                ("Settings", "UserPassword", "TEXT DEFAULT '1234'"),
                ("Settings", "TopMargin", "REAL NOT NULL DEFAULT 60"),
                ("Settings", "BottomMargin", "REAL NOT NULL DEFAULT 60"),
                ("Settings", "CloudBackupUploadUrl", "TEXT DEFAULT ''"),
                ("Settings", "EnableCloudBackup", "INTEGER NOT NULL DEFAULT 0"),
                ("Settings", "CloudBackupIntervalMinutes", "INTEGER NOT NULL DEFAULT 30"),
                ("Settings", "EnableIntegrityChecks", "INTEGER NOT NULL DEFAULT 1"),
                ("Properties", "OfferType", "TEXT NOT NULL DEFAULT ''"),
                ("Properties", "KmzFilePath", "TEXT"),
                ("Properties", "OwnerClientId", "INTEGER"),
                ("Clients", "IsGroup", "INTEGER NOT NULL DEFAULT 0"),
                ("Clients", "GroupName", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentName", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentIdentity", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentMobile", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentSharePercentage", "REAL NOT NULL DEFAULT 0"),
                ("Clients", "AgentPOAType", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentPOAImagePath", "TEXT NOT NULL DEFAULT ''"),
                ("ClientGroupMembers", "SharePercentage", "REAL NOT NULL DEFAULT 0"),
                ("ClientGroupMembers", "MemberCode", "TEXT NOT NULL DEFAULT ''"),
                ("ClientGroupMembers", "FamilyName", "TEXT NOT NULL DEFAULT ''"),
                ("ClientGroupMembers", "FatherName", "TEXT NOT NULL DEFAULT ''"),
                ("ClientGroupMembers", "MotherName", "TEXT NOT NULL DEFAULT ''"),
                ("ClientGroupMembers", "BirthDate", "TEXT NOT NULL DEFAULT ''"),
                ("ClientGroupMembers", "Role", "TEXT NOT NULL DEFAULT ''"),
                ("ClientGroupMembers", "Address", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentBirthDate", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentRole", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentFamilyName", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentFatherName", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentMotherName", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "AgentAddress", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "GroupRole", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "FamilyName", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "FatherName", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "MotherName", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "BirthDate", "TEXT NOT NULL DEFAULT ''"),
                ("Clients", "SharePercentage", "REAL NOT NULL DEFAULT 100"),
                ("Contracts", "RentAmountUnit", "TEXT NOT NULL DEFAULT 'شهر'"),
                ("Contracts", "RentCurrency", "TEXT NOT NULL DEFAULT 'ر.س'"),
                ("Contracts", "DepositCurrency", "TEXT NOT NULL DEFAULT 'ر.س'"),
                ("Contracts", "EarnestCurrencyField", "TEXT NOT NULL DEFAULT 'ر.س'"),
                ("Clients", "AgentIdentityImagePath", "TEXT NOT NULL DEFAULT ''"),
                ("ClientGroupMembers", "IdentityImagePath", "TEXT NOT NULL DEFAULT ''"),
                ("Contracts", "ContractDurationValue", "TEXT NOT NULL DEFAULT ''"),
                ("Contracts", "ContractDurationUnit", "TEXT NOT NULL DEFAULT 'شهر'"),
                ("Contracts", "Witness1Name", "TEXT NOT NULL DEFAULT ''"),
                ("Contracts", "Witness1Identity", "TEXT NOT NULL DEFAULT ''"),
                ("Contracts", "Witness2Name", "TEXT NOT NULL DEFAULT ''"),
                ("Contracts", "Witness2Identity", "TEXT NOT NULL DEFAULT ''"),
                ("Contracts", "Witness1ImagePath", "TEXT NOT NULL DEFAULT ''"),
                ("Contracts", "Witness2ImagePath", "TEXT NOT NULL DEFAULT ''"),
                ("Contracts", "ContractImagePath", "TEXT NOT NULL DEFAULT ''"),
                // أعمدة تقارير الضرائب وربحية الفروع
                ("Contracts", "TaxType", "TEXT"),
                ("Contracts", "BaseRentAmount", "REAL"),
                ("Contracts", "TaxAmount", "REAL"),
                ("Contracts", "CreatedAt", "TEXT"),
                ("MaintenanceTickets", "BranchName", "TEXT"),
                ("Treasury", "BranchId", "INTEGER"),
                ("Treasury", "BranchName", "TEXT")
            };

            // Each entry is handled in a separate try, so a failure on one entry does not prevent
            // the remaining columns from being added. A failure can be a table that does not exist
            // yet or a malformed definition.
            foreach (var (tableName, columnName, colDef) in alterStatements)
            {
                try
                {
                    using var checkCmd = conn.CreateCommand();
                    checkCmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info(@table) WHERE name=@column";
                    var tableParam = checkCmd.CreateParameter();
                    tableParam.ParameterName = "@table";
                    tableParam.Value = tableName;
                    checkCmd.Parameters.Add(tableParam);
                    var columnParam = checkCmd.CreateParameter();
                    columnParam.ParameterName = "@column";
                    columnParam.Value = columnName;
                    checkCmd.Parameters.Add(columnParam);
                    // SQLite returns COUNT(*) as a 64-bit integer, which is why the scalar is cast
                    // to long and not int.
                    long exists = (long)checkCmd.ExecuteScalar()!;
                    // Only a count of 0 leads to ALTER TABLE. Running the method again finds the
                    // column and does nothing, so every entry is applied at most once per
                    // database.
                    if (exists == 0)
                    {
                        using var alterCmd = conn.CreateCommand();
                        // Identifiers cannot be bound as parameters in DDL, so table and column
                        // names are interpolated inside double quotes. The values come only from
                        // the fixed array above. Example: ("Units", "Length", "REAL NOT NULL
                        // DEFAULT 0") becomes ALTER TABLE "Units" ADD COLUMN "Length" REAL NOT
                        // NULL DEFAULT 0, and every existing Units row then reads 0.
                        alterCmd.CommandText = $"ALTER TABLE \"{tableName}\" ADD COLUMN \"{columnName}\" {colDef}";
                        // If the table is missing, the ALTER throws, and the surrounding catch
                        // moves on to the next entry.
                        alterCmd.ExecuteNonQuery();
                    }
                }
                catch { }
            }

            // ── Vouchers: السندات كما تقرؤها التقارير = حركات الخزينة (المصروف بالسالب) ──
            try
            {
                // Drops and recreates the Vouchers view on every run, so the stored definition
                // always matches this SQL. The view reads only from Treasury and depends on the
                // BranchId and BranchName columns added to Treasury by the loop above.
                using var cmd = conn.CreateCommand();
                // TransactionDate is exposed as CreatedAt, and Notes is always NULL. Rows whose
                // Type equals the Arabic expense label get a negated Amount; all other types keep
                // the positive value. Example: an expense row of 500 appears as -500, and any
                // other row of 500 stays 500. CAST to REAL gives a numeric Amount whatever storage
                // class the Treasury column holds.
                cmd.CommandText = @"
                    DROP VIEW IF EXISTS ""Vouchers"";
                    CREATE VIEW ""Vouchers"" AS
                    SELECT ""Id"", ""TransactionDate"" AS ""CreatedAt"", ""Description"", NULL AS ""Notes"", ""Type"",
                           CASE WHEN ""Type"" = 'مصروف' THEN -CAST(""Amount"" AS REAL) ELSE CAST(""Amount"" AS REAL) END AS ""Amount"",
                           ""BranchId"", ""BranchName""
                    FROM ""Treasury"";";
                // Failure here, for example when Treasury does not exist, is written only to the
                // debug output, and the method continues.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("[Vouchers] " + ex.Message); }

            try
            {
                // Creates the per-property installment table when absent. ON DELETE CASCADE ties
                // its rows to Properties, so deleting a property removes its installment rows
                // wherever SQLite enforces foreign keys.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS ""PropertyInstallments"" (
                        ""Id"" INTEGER NOT NULL CONSTRAINT ""PK_PropertyInstallments"" PRIMARY KEY AUTOINCREMENT,
                        ""PropertyId"" INTEGER NOT NULL,
                        ""Name"" TEXT,
                        ""Amount"" TEXT NOT NULL,
                        ""Notes"" TEXT,
                        CONSTRAINT ""FK_PropertyInstallments_Properties_PropertyId"" FOREIGN KEY (""PropertyId"") REFERENCES ""Properties"" (""Id"") ON DELETE CASCADE
                    );";
                cmd.ExecuteNonQuery();
            }
            catch { }

            // ── ClientGroupMembers: أعضاء المجموعة العائلية ─────────────────────────
            try
            {
                // Creates the group-member table only when it is missing. Columns added later to
                // ClientGroupMembers are not in this statement; they come from the ALTER list
                // above, which adds them to a table that already exists.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS ""ClientGroupMembers"" (
                        ""Id""             INTEGER NOT NULL CONSTRAINT ""PK_ClientGroupMembers"" PRIMARY KEY AUTOINCREMENT,
                        ""ClientId""       INTEGER NOT NULL,
                        ""Name""           TEXT    NOT NULL DEFAULT '',
                        ""IdentityNumber"" TEXT    NOT NULL DEFAULT '',
                        ""Mobile""         TEXT    NOT NULL DEFAULT '',
                        ""IsAgent""        INTEGER NOT NULL DEFAULT 0,
                        CONSTRAINT ""FK_ClientGroupMembers_Clients_ClientId""
                            FOREIGN KEY (""ClientId"") REFERENCES ""Clients"" (""Id"") ON DELETE CASCADE
                    );";
                cmd.ExecuteNonQuery();
            }
            catch { }

            // ── ContractMembers: ربط الأعضاء بالعقود ────────────────────────────────
            try
            {
                // Links contracts to group members. Both foreign keys cascade, so removing either
                // the contract or the member removes the link row. Nothing here prevents the same
                // pair from being inserted twice.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS ""ContractMembers"" (
                        ""Id""         INTEGER NOT NULL CONSTRAINT ""PK_ContractMembers"" PRIMARY KEY AUTOINCREMENT,
                        ""ContractId"" INTEGER NOT NULL,
                        ""MemberId""   INTEGER NOT NULL,
                        CONSTRAINT ""FK_ContractMembers_Contracts""
                            FOREIGN KEY (""ContractId"") REFERENCES ""Contracts"" (""Id"") ON DELETE CASCADE,
                        CONSTRAINT ""FK_ContractMembers_GroupMembers""
                            FOREIGN KEY (""MemberId"") REFERENCES ""ClientGroupMembers"" (""Id"") ON DELETE CASCADE
                    );";
                cmd.ExecuteNonQuery();
            }
            catch { }

            // ── OfficeAuthContracts: عقود تفويض المكتب ───────────
            try
            {
                // Creates the office authorization contracts table with a cascading foreign key to
                // Clients. PropertyId is nullable, so an authorization need not be tied to a
                // property.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS ""OfficeAuthContracts"" (
                        ""Id""                      INTEGER NOT NULL CONSTRAINT ""PK_OfficeAuthContracts"" PRIMARY KEY AUTOINCREMENT,
                        ""InternalNumber""           TEXT    NOT NULL DEFAULT '',
                        ""ClientId""                INTEGER NOT NULL,
                        ""PropertyId""              INTEGER NULL,
                        ""AuthType""                TEXT    NOT NULL DEFAULT '',
                        ""AuthScope""               TEXT    NOT NULL DEFAULT 'كامل العقار',
                        ""RequiredAmount""           REAL    NOT NULL DEFAULT 0,
                        ""RequiredCurrency""         TEXT    NOT NULL DEFAULT 'ر.س',
                        ""CommissionType""           TEXT    NOT NULL DEFAULT 'نسبة مئوية',
                        ""CommissionRate""           REAL    NOT NULL DEFAULT 0,
                        ""CommissionFixedAmount""    REAL    NOT NULL DEFAULT 0,
                        ""CommissionFixedCurrency""  TEXT    NOT NULL DEFAULT 'ر.س',
                        ""AgreementContent""         TEXT    NOT NULL DEFAULT '',
                        ""Witness1Name""             TEXT    NOT NULL DEFAULT '',
                        ""Witness1Identity""         TEXT    NOT NULL DEFAULT '',
                        ""Witness1Mobile""           TEXT    NOT NULL DEFAULT '',
                        ""Witness1IdImagePath""      TEXT    NOT NULL DEFAULT '',
                        ""Witness2Name""             TEXT    NOT NULL DEFAULT '',
                        ""Witness2Identity""         TEXT    NOT NULL DEFAULT '',
                        ""Witness2Mobile""           TEXT    NOT NULL DEFAULT '',
                        ""Witness2IdImagePath""      TEXT    NOT NULL DEFAULT '',
                        ""SignedContractImagePath""  TEXT    NOT NULL DEFAULT '',
                        ""CreatedDate""             TEXT    NOT NULL DEFAULT (datetime('now')),
                        CONSTRAINT ""FK_OfficeAuthContracts_Clients_ClientId""
                            FOREIGN KEY (""ClientId"") REFERENCES ""Clients"" (""Id"") ON DELETE CASCADE
                    );";
                cmd.ExecuteNonQuery();
            }
            catch { }

            // ── SaleContracts: عقود البيع والشراء والمناقلة ───────────────────────
            try
            {
                // Creates the sale contract table when absent. SellerClientId, BuyerClientId and
                // PropertyId are plain integers that default to 0, with no foreign key
                // constraints. Several defaults are Arabic labels stored as literal text.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS ""SaleContracts"" (
                        ""Id""                   INTEGER NOT NULL CONSTRAINT ""PK_SaleContracts"" PRIMARY KEY AUTOINCREMENT,
                        ""ContractType""         TEXT    NOT NULL DEFAULT 'بيع عقار',
                        ""ContractDate""         TEXT    NOT NULL DEFAULT (datetime('now')),
                        ""SellerClientId""        INTEGER NOT NULL DEFAULT 0,
                        ""BuyerClientId""         INTEGER NOT NULL DEFAULT 0,
                        ""PropertyId""           INTEGER NOT NULL DEFAULT 0,
                        ""TotalPrice""           REAL    NOT NULL DEFAULT 0,
                        ""PriceCurrency""        TEXT    NOT NULL DEFAULT 'ر.س',
                        ""VacancyDate""          TEXT    NOT NULL DEFAULT 'جاهز للافراغ',
                        ""HandoverDate""         TEXT    NOT NULL DEFAULT 'جاهز للتسليم',
                        ""PaymentMethod""        TEXT    NOT NULL DEFAULT 'كامل القيمة',
                        ""CommissionType""       TEXT    NOT NULL DEFAULT 'نسبة مئوية',
                        ""CommissionRate""       REAL    NOT NULL DEFAULT 2.5,
                        ""CommissionAmount""     REAL    NOT NULL DEFAULT 0,
                        ""CommissionCurrency""   TEXT    NOT NULL DEFAULT 'ر.س',
                        ""CommissionCollection"" TEXT    NOT NULL DEFAULT 'يتم دفعها كاملة للمكتب',
                        ""EarnestAmount""        REAL    NOT NULL DEFAULT 0,
                        ""EarnestCurrency""      TEXT    NOT NULL DEFAULT 'ر.س',
                        ""EarnestStatus""        TEXT    NOT NULL DEFAULT 'محتجز',
                        ""Notes""               TEXT    NOT NULL DEFAULT '',
                        ""Witness1Name""         TEXT    NOT NULL DEFAULT '',
                        ""Witness1Identity""     TEXT    NOT NULL DEFAULT '',
                        ""Witness1Mobile""       TEXT    NOT NULL DEFAULT '',
                        ""Witness1Address""      TEXT    NOT NULL DEFAULT '',
                        ""Witness1ImagePath""    TEXT    NOT NULL DEFAULT '',
                        ""Witness2Name""         TEXT    NOT NULL DEFAULT '',
                        ""Witness2Identity""     TEXT    NOT NULL DEFAULT '',
                        ""Witness2Mobile""       TEXT    NOT NULL DEFAULT '',
                        ""Witness2Address""      TEXT    NOT NULL DEFAULT '',
                        ""Witness2ImagePath""         TEXT    NOT NULL DEFAULT '',
                        ""ContractImagePath""         TEXT    NOT NULL DEFAULT '',
                        ""OfficeSignatoryName""       TEXT    NOT NULL DEFAULT '',
                        ""OfficeSignatoryIdentity""   TEXT    NOT NULL DEFAULT ''
                    );";
                cmd.ExecuteNonQuery();
            }
            catch { }

            // ── SaleInstallments: أقساط عقود البيع ───────────────────────────────
            try
            {
                // Installments belong to a sale contract through a cascading foreign key, so
                // deleting a SaleContracts row also deletes its installments.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS ""SaleInstallments"" (
                        ""Id""             INTEGER NOT NULL CONSTRAINT ""PK_SaleInstallments"" PRIMARY KEY AUTOINCREMENT,
                        ""SaleContractId"" INTEGER NOT NULL,
                        ""Amount""         REAL    NOT NULL DEFAULT 0,
                        ""Currency""       TEXT    NOT NULL DEFAULT 'ر.س',
                        ""DueDate""        TEXT    NOT NULL DEFAULT (datetime('now')),
                        ""Notes""         TEXT    NOT NULL DEFAULT '',
                        CONSTRAINT ""FK_SaleInstallments_SaleContracts""
                            FOREIGN KEY (""SaleContractId"") REFERENCES ""SaleContracts"" (""Id"") ON DELETE CASCADE
                    );";
                cmd.ExecuteNonQuery();
            }
            catch { }

            // ── SaleContracts: إضافة أعمدة المخول إن لم تكن موجودة ────────────────
            try
            {
                // Covers a SaleContracts table created before OfficeSignatoryName was part of the
                // CREATE statement above. When the column already exists, SQLite rejects the ALTER
                // with a duplicate column error, and the empty catch ignores it.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"ALTER TABLE ""SaleContracts"" ADD COLUMN ""OfficeSignatoryName"" TEXT NOT NULL DEFAULT ''";
                cmd.ExecuteNonQuery();
            }
            catch { }
            try
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"ALTER TABLE ""SaleContracts"" ADD COLUMN ""OfficeSignatoryIdentity"" TEXT NOT NULL DEFAULT ''";
                cmd.ExecuteNonQuery();
            }
            catch { }

            // ── Lookup tables: صفات العملاء وأنواع العقارات ──────────────────────
            try
            {
                // Creates both lookup tables in one command. LookupCategories uses a text key such
                // as PropertyType, and LookupItems refers to it through CategoryId. ParentId lets
                // an item sit under another item, for example a subtype under its main type.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS ""LookupCategories"" (
                        ""Id"" TEXT NOT NULL CONSTRAINT ""PK_LookupCategories"" PRIMARY KEY,
                        ""Name"" TEXT NOT NULL
                    );
                    CREATE TABLE IF NOT EXISTS ""LookupItems"" (
                        ""Id"" INTEGER NOT NULL CONSTRAINT ""PK_LookupItems"" PRIMARY KEY AUTOINCREMENT,
                        ""CategoryId"" TEXT NOT NULL,
                        ""Name"" TEXT NOT NULL,
                        ""ParentId"" INTEGER NULL,
                        ""IsActive"" INTEGER NOT NULL DEFAULT 1,
                        ""SortOrder"" INTEGER NOT NULL DEFAULT 0,
                        CONSTRAINT ""FK_LookupItems_LookupCategories_CategoryId"" FOREIGN KEY (""CategoryId"") REFERENCES ""LookupCategories"" (""Id"") ON DELETE CASCADE
                    );";
                // Both CREATE statements run in this single execution. If it throws, the seeding
                // call below is skipped as well.
                cmd.ExecuteNonQuery();
                // Seeds lookup data only on a database whose LookupItems table is empty. See
                // SeedDefaultLookups for the exact rule.
                SeedDefaultLookups(conn);
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine(ex.Message); }

            // ── AreaUnit: وحدة المساحة في عبارات العميل والعقار ──────────────────
            try
            {
                // Ensures the AreaUnit and Branch categories exist, plus six area units, even when
                // LookupItems was already populated and SeedDefaultLookups returned early.
                // Categories use INSERT OR IGNORE because Id is the primary key. Items use INSERT
                // … SELECT … WHERE NOT EXISTS, because LookupItems has no unique key on CategoryId
                // and Name for OR IGNORE to act on.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    INSERT OR IGNORE INTO LookupCategories (Id, Name) VALUES ('AreaUnit', 'وحدة المساحة');
                    INSERT OR IGNORE INTO LookupCategories (Id, Name) VALUES ('Branch', 'الفروع');

                    INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                    SELECT 'AreaUnit', 'م2', 1, 1 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId = 'AreaUnit' AND Name = 'م2');

                    INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                    SELECT 'AreaUnit', 'هكتار', 1, 2 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId = 'AreaUnit' AND Name = 'هكتار');

                    INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                    SELECT 'AreaUnit', 'دونم', 1, 3 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId = 'AreaUnit' AND Name = 'دونم');

                    INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                    SELECT 'AreaUnit', 'فدان', 1, 4 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId = 'AreaUnit' AND Name = 'فدان');

                    INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                    SELECT 'AreaUnit', 'قصبة', 1, 5 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId = 'AreaUnit' AND Name = 'قصبة');

                    INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                    SELECT 'AreaUnit', 'آر', 1, 6 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId = 'AreaUnit' AND Name = 'آر');
                ";
                // On a freshly seeded database every NOT EXISTS test finds its row, so no item is
                // duplicated. The Branch category is added with no items.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("[AreaUnit] " + ex.Message); }

            // ── ContractTemplates: قوالب التعاقدات القابلة للتحرير ───────────────
            try
            {
                // Creates the editable contract template table. TemplateBody holds the full text,
                // and IsDefault is stored as 0 or 1.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS ""ContractTemplates"" (
                        ""Id""           INTEGER NOT NULL CONSTRAINT ""PK_ContractTemplates"" PRIMARY KEY AUTOINCREMENT,
                        ""Name""         TEXT NOT NULL,
                        ""ContractType"" TEXT NOT NULL DEFAULT '',
                        ""TemplateBody"" TEXT NOT NULL DEFAULT '',
                        ""IsDefault""    INTEGER NOT NULL DEFAULT 0,
                        ""CreatedAt""    TEXT NOT NULL DEFAULT (datetime('now'))
                    );";
                cmd.ExecuteNonQuery();
                // Seeds the three built-in templates only when ContractTemplates is empty. If a
                // user deletes every template, the next run of this method inserts them again.
                SeedDefaultTemplates(conn);
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("[ContractTemplates] " + ex.Message); }

            // ── PropertyBrokers: جهات الوساطة والتعاون على العقارات ─────────────
            try
            {
                // Creates the broker table tied to Properties with a cascading foreign key.
                // CommissionShare defaults to 0 and is not range-checked by the schema.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS ""PropertyBrokers"" (
                        ""Id""              INTEGER NOT NULL CONSTRAINT ""PK_PropertyBrokers"" PRIMARY KEY AUTOINCREMENT,
                        ""PropertyId""      INTEGER NOT NULL,
                        ""BrokerName""      TEXT    NOT NULL DEFAULT '',
                        ""BrokerIdentity""  TEXT    NOT NULL DEFAULT '',
                        ""BrokerMobile""    TEXT    NOT NULL DEFAULT '',
                        ""BrokerAddress""   TEXT    NOT NULL DEFAULT '',
                        ""CommissionShare"" REAL    NOT NULL DEFAULT 0,
                        ""AddedDate""       TEXT    NOT NULL DEFAULT (datetime('now')),
                        CONSTRAINT ""FK_PropertyBrokers_Properties_PropertyId""
                            FOREIGN KEY (""PropertyId"") REFERENCES ""Properties"" (""Id"") ON DELETE CASCADE
                    );";
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("[PropertyBrokers] " + ex.Message); }

            // ── HandoverSchedules: جدولة التسليم التدريجي ────────────────────────
            try
            {
                // Creates handover schedule rows per contract with a cascading foreign key to
                // Contracts. IsCompleted is stored as 0 or 1 and starts at 0.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS ""HandoverSchedules"" (
                        ""Id""          INTEGER NOT NULL CONSTRAINT ""PK_HandoverSchedules"" PRIMARY KEY AUTOINCREMENT,
                        ""ContractId""  INTEGER NOT NULL,
                        ""Description"" TEXT    NOT NULL DEFAULT '',
                        ""HandoverDate"" TEXT   NOT NULL DEFAULT (datetime('now')),
                        ""Notes""       TEXT,
                        ""IsCompleted"" INTEGER NOT NULL DEFAULT 0,
                        CONSTRAINT ""FK_HandoverSchedules_Contracts_ContractId""
                            FOREIGN KEY (""ContractId"") REFERENCES ""Contracts"" (""Id"") ON DELETE CASCADE
                    );";
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("[HandoverSchedules] " + ex.Message); }

            // ── OfficeAuthContracts: عقود التفويض ────────────────────────────────
            try
            {
                // Because of IF NOT EXISTS, this statement changes nothing when
                // OfficeAuthContracts already exists, for example after the earlier block
                // succeeded. It only creates the table if that earlier statement failed.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    CREATE TABLE IF NOT EXISTS ""OfficeAuthContracts"" (
                        ""Id""                     INTEGER NOT NULL CONSTRAINT ""PK_OfficeAuthContracts"" PRIMARY KEY AUTOINCREMENT,
                        ""InternalNumber""          TEXT    NOT NULL DEFAULT '',
                        ""ClientId""               INTEGER NOT NULL DEFAULT 0,
                        ""PropertyId""             INTEGER,
                        ""AuthType""               TEXT    NOT NULL DEFAULT '',
                        ""AuthScope""              TEXT    NOT NULL DEFAULT 'كامل العقار',
                        ""RequiredAmount""         REAL    NOT NULL DEFAULT 0,
                        ""RequiredCurrency""       TEXT    NOT NULL DEFAULT 'ر.س',
                        ""CommissionType""         TEXT    NOT NULL DEFAULT 'نسبة مئوية',
                        ""CommissionRate""         REAL    NOT NULL DEFAULT 0,
                        ""CommissionFixedAmount""  REAL    NOT NULL DEFAULT 0,
                        ""CommissionFixedCurrency"" TEXT   NOT NULL DEFAULT 'ر.س',
                        ""AgreementContent""       TEXT    NOT NULL DEFAULT '',
                        ""Witness1Name""           TEXT    NOT NULL DEFAULT '',
                        ""Witness1Identity""       TEXT    NOT NULL DEFAULT '',
                        ""Witness1Mobile""         TEXT    NOT NULL DEFAULT '',
                        ""Witness1IdImagePath""    TEXT    NOT NULL DEFAULT '',
                        ""Witness2Name""           TEXT    NOT NULL DEFAULT '',
                        ""Witness2Identity""       TEXT    NOT NULL DEFAULT '',
                        ""Witness2Mobile""         TEXT    NOT NULL DEFAULT '',
                        ""Witness2IdImagePath""    TEXT    NOT NULL DEFAULT '',
                        ""SignedContractImagePath"" TEXT   NOT NULL DEFAULT '',
                        ""CreatedDate""            TEXT    NOT NULL DEFAULT (datetime('now'))
                    );";
                // Unlike the earlier block's empty catch, a failure here is reported to the debug
                // output under an [OfficeAuthContracts] prefix.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("[OfficeAuthContracts] " + ex.Message); }
        }

        /// <summary>
        /// Fills the lookup tables with the default categories and items, but only when LookupItems
        /// is completely empty. The caller must have created both tables first. Exceptions are not
        /// caught here and propagate to the try block in ApplySafeAlterTables.
        /// </summary>
        private void SeedDefaultLookups(System.Data.Common.DbConnection conn)
        {
            // One command object is reused for every statement. Only CommandText changes between
            // executions, and no parameters are bound.
            using var cmd = conn.CreateCommand();

            // The emptiness test looks at items only. If categories exist without any items,
            // seeding still proceeds.
            cmd.CommandText = "SELECT COUNT(*) FROM LookupItems";
            long count = (long)cmd.ExecuteScalar()!;
            // Any existing item, even one added by the user, stops the whole seed. Existing lookup
            // data is therefore never mixed with the defaults.
            if (count > 0)
                return;

            // Clears categories left from an earlier partial seed. Without this, the plain INSERT
            // of category Ids below would fail on the primary key. No items are affected, since
            // the count above was 0.
            cmd.CommandText = "DELETE FROM LookupCategories";
            cmd.ExecuteNonQuery();

            // ── الفئات ─────────────────────────────────────────────────────────
            cmd.CommandText = @"
                INSERT INTO LookupCategories (Id, Name) VALUES 
                ('PropertyType',       'نوع العقار الرئيسي'),
                ('PropertySubType',    'النوع الفرعي للعقار'),
                ('OfferType',          'نوع العرض'),
                ('ConstructionStatus', 'الحالة الإنشائية'),
                ('OwnershipDocument',  'نوع الثبوتية'),
                ('ClientRole',         'صفة العميل'),
                ('AreaUnit',           'وحدة المساحة');
            ";
            // Inserts seven categories in one statement, keyed by the English Ids that the item
            // inserts below use as CategoryId.
            cmd.ExecuteNonQuery();

            // ── وحدات المساحة (جذر) ─────────────────────────────────────────────
            cmd.CommandText = @"
                INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder) VALUES 
                ('AreaUnit', 'م2',    1, 1),
                ('AreaUnit', 'هكتار', 1, 2),
                ('AreaUnit', 'دونم',  1, 3),
                ('AreaUnit', 'فدان',  1, 4),
                ('AreaUnit', 'قصبة',  1, 5),
                ('AreaUnit', 'آر',    1, 6);
            ";
            // Area units are root items with no ParentId. SortOrder runs 1 to 6 and gives the
            // display order within the category.
            cmd.ExecuteNonQuery();

            // ── الأنواع الرئيسية (جذر) ──────────────────────────────────────────
            cmd.CommandText = @"
                INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder) VALUES 
                ('PropertyType', 'سكني',          1, 1),
                ('PropertyType', 'تجاري',          1, 2),
                ('PropertyType', 'سكني - تجاري',  1, 3),
                ('PropertyType', 'تجاري - إداري', 1, 4),
                ('PropertyType', 'زراعي',          1, 5),
                ('PropertyType', 'صناعي',          1, 6),
                ('PropertyType', 'غير ذلك',        1, 7);
            ";
            // The seven main property types must exist before the subtype insert. That insert
            // looks up each parent Id by CategoryId and Name, and a missing parent would leave
            // ParentId NULL.
            cmd.ExecuteNonQuery();

            // ── الأنواع الفرعية ─────────────────────────────────────────────────
            cmd.CommandText = @"
                INSERT INTO LookupItems (CategoryId, Name, ParentId, IsActive, SortOrder) VALUES 
                -- سكني
                ('PropertySubType', 'شقة',          (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='سكني' LIMIT 1), 1, 1),
                ('PropertySubType', 'فيلا',          (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='سكني' LIMIT 1), 1, 2),
                ('PropertySubType', 'عمارة',         (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='سكني' LIMIT 1), 1, 3),
                ('PropertySubType', 'بيت شعبي',      (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='سكني' LIMIT 1), 1, 4),
                ('PropertySubType', 'استراحة',       (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='سكني' LIMIT 1), 1, 5),
                ('PropertySubType', 'أرض سكنية',     (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='سكني' LIMIT 1), 1, 6),
                -- تجاري
                ('PropertySubType', 'محل تجاري',     (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='تجاري' LIMIT 1), 1, 1),
                ('PropertySubType', 'معرض',           (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='تجاري' LIMIT 1), 1, 2),
                ('PropertySubType', 'مكتب',           (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='تجاري' LIMIT 1), 1, 3),
                ('PropertySubType', 'مجمع تجاري',    (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='تجاري' LIMIT 1), 1, 4),
                ('PropertySubType', 'أرض تجارية',    (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='تجاري' LIMIT 1), 1, 5),
                -- سكني - تجاري
                ('PropertySubType', 'فيلا تجارية',   (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='سكني - تجاري' LIMIT 1), 1, 1),
                ('PropertySubType', 'عمارة متعددة',  (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='سكني - تجاري' LIMIT 1), 1, 2),
                -- زراعي
                ('PropertySubType', 'أرض زراعية',    (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='زراعي' LIMIT 1), 1, 1),
                ('PropertySubType', 'مزرعة مشجرة',   (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='زراعي' LIMIT 1), 1, 2),
                ('PropertySubType', 'استراحة زراعية',(SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='زراعي' LIMIT 1), 1, 3),
                -- صناعي
                ('PropertySubType', 'مستودع',         (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='صناعي' LIMIT 1), 1, 1),
                ('PropertySubType', 'ورشة',            (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='صناعي' LIMIT 1), 1, 2),
                ('PropertySubType', 'مصنع',            (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='صناعي' LIMIT 1), 1, 3),
                ('PropertySubType', 'أرض صناعية',     (SELECT Id FROM LookupItems WHERE CategoryId='PropertyType' AND Name='صناعي' LIMIT 1), 1, 4);
            ";
            // Inserts twenty subtypes under five of the main types: six, five, two, three and
            // four. Each parent is found with a LIMIT 1 subquery on the exact Arabic name, and
            // SortOrder restarts at 1 within each parent. Two main types receive no subtypes.
            cmd.ExecuteNonQuery();

            // ── نوع الثبوتية ───────────────────────────────────────────────────
            cmd.CommandText = @"
                INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder) VALUES 
                ('OwnershipDocument', 'صك طابو',           1, 1),
                ('OwnershipDocument', 'صك قديم',           1, 2),
                ('OwnershipDocument', 'مشاع',               1, 3),
                ('OwnershipDocument', 'أسهم',               1, 4),
                ('OwnershipDocument', 'عقد بيع ابتدائي',   1, 5),
                ('OwnershipDocument', 'تفويض قانوني',      1, 6),
                ('OwnershipDocument', 'إرث موثق',          1, 7),
                ('OwnershipDocument', 'بدون ثبوتيات',      1, 8);
            ";
            // Adds eight ownership document kinds as root items, ordered 1 to 8.
            cmd.ExecuteNonQuery();

            // ── صفة العميل ─────────────────────────────────────────────────────
            cmd.CommandText = @"
                INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder) VALUES 
                ('ClientRole', 'بائع',                        1, 1),
                ('ClientRole', 'مؤجر',                        1, 2),
                ('ClientRole', 'صاحب عقار للتأجير',          1, 3),
                ('ClientRole', 'صاحب عقار للاستثمار',        1, 4),
                ('ClientRole', 'مشتري',                       1, 5),
                ('ClientRole', 'مستأجر',                      1, 6),
                ('ClientRole', 'مستثمر',                      1, 7),
                ('ClientRole', 'يطلب عقار للشراء',           1, 8),
                ('ClientRole', 'يطلب عقار للإيجار',          1, 9),
                ('ClientRole', 'يطلب عقار للاستثمار',       1, 10);
            ";
            // Adds ten client roles as root items, ordered 1 to 10. In total the seed creates 7
            // categories and 51 items.
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts the three default contract templates when ContractTemplates is empty. Each tuple
        /// holds name, contract type, default flag and body. The caller must have created the table
        /// first; errors propagate to its try block.
        /// </summary>
        private void SeedDefaultTemplates(System.Data.Common.DbConnection conn)
        {
            using var cmd = conn.CreateCommand();
            // Counting all rows means a table with even one template, built-in or user-made, is
            // left untouched.
            cmd.CommandText = "SELECT COUNT(*) FROM ContractTemplates";
            long count = (long)cmd.ExecuteScalar()!;
            if (count > 0) return;

            // قوالب افتراضية قابلة للتحرير
            var templates = new[]
            {
                ("عقد بيع عقار", "بيع", true,
@"بسم الله الرحمن الرحيم

عقد بيع عقار
================

تاريخ العقد: {{التاريخ_الحالي}}

الطرف الأول (البائع):
الاسم: {{اسم_البائع}}
رقم الهوية: {{هوية_البائع}}

الطرف الثاني (المشتري):
الاسم: {{اسم_العميل}}
رقم الهوية: {{رقم_الهوية}}
رقم الجوال: {{جوال_العميل}}

بيانات العقار:
رقم العقار: {{رقم_العقار}}
نوع العملية: {{نوع_العقد}}

تفاصيل العقد:
تاريخ البداية: {{تاريخ_البداية}}
تاريخ الانتهاء: {{تاريخ_الانتهاء}}
القيمة الإجمالية: {{المبلغ_الإجمالي}} ر.س

اتُّفق بين الطرفين على البيع والشراء بالشروط المذكورة أعلاه، والثمن المذكور مقبوض بالكامل.

ملاحظات: {{ملاحظات}}

توقيع البائع: ____________________

توقيع المشتري: ____________________

اعتماد المكتب ({{اسم_المكتب}}): ____________________"),

                ("عقد إيجار", "إيجار", true,
@"بسم الله الرحمن الرحيم

عقد إيجار
================

تاريخ العقد: {{التاريخ_الحالي}}

الطرف الأول (المؤجر):
الاسم: {{اسم_البائع}}
رقم الهوية: {{هوية_البائع}}

الطرف الثاني (المستأجر):
الاسم: {{اسم_العميل}}
رقم الهوية: {{رقم_الهوية}}
رقم الجوال: {{جوال_العميل}}

بيانات العقار:
رقم العقار: {{رقم_العقار}}

مدة الإيجار:
من تاريخ: {{تاريخ_البداية}}
إلى تاريخ: {{تاريخ_الانتهاء}}
القيمة الإجمالية السنوية: {{المبلغ_الإجمالي}} ر.س
عدد الأقساط: {{عدد_الأقساط}}

الشروط والأحكام:
- يلتزم المستأجر بسداد الأقساط في مواعيدها المحددة.
- لا يحق للمستأجر التنازل عن العقد أو التأجير من الباطن إلا بإذن كتابي.
- يُسلَّم العقار بحالته الراهنة ويُردُّ بنفس الحالة.

ملاحظات: {{ملاحظات}}

توقيع المؤجر: ____________________

توقيع المستأجر: ____________________

اعتماد المكتب ({{اسم_المكتب}}): ____________________"),

                ("تفويض قانوني", "تفويض", true,
@"بسم الله الرحمن الرحيم

إقرار تفويض قانوني
================

تاريخ التفويض: {{التاريخ_الحالي}}

أنا الموقع أدناه:
الاسم: {{اسم_البائع}}
رقم الهوية: {{هوية_البائع}}

أُقر بأنني فوّضت وتنازلت للمكتب العقاري ({{اسم_المكتب}}) بكامل الصلاحيات القانونية والتنفيذية المتعلقة بالعقار رقم ({{رقم_العقار}}).

رقم العقد المرجعي: {{رقم_العقد}}
نوع العملية: {{نوع_العقد}}
تاريخ السريان: {{تاريخ_البداية}}
تاريخ الانتهاء: {{تاريخ_الانتهاء}}

وبناءً على ذلك يحق للمكتب استلام وتسليم المبالغ المالية، تمثيل المالك أمام الدوائر الحكومية، المحاكم، لجان فض المنازعات، وتحصيل العمولة المقررة بالنظام دون أي اعتراض مستقبلي.

وحرر هذا التفويض بكامل إرادتي المعتبرة شرعاً وقانوناً، والله خير الشاهدين.

الاسم والتوقيع (المُقِر): ____________________

توقيع الشاهد الأول: ____________________

توقيع الشاهد الثاني: ____________________

ختم واعتماد المكتب العقاري: ____________________")
            };

            // One insert command is reused for all three templates. Its text and parameters are
            // reset on each pass.
            using var insertCmd = conn.CreateCommand();
            // Tokens wrapped in double braces are stored verbatim in TemplateBody; this method
            // does not replace them.
            foreach (var (name, type, isDefault, body) in templates)
            {
                // The default flag is written into the SQL as the literal 1 or 0, while name, type
                // and body are bound as parameters. This way the multi-line Arabic body needs no
                // escaping. CreatedAt comes from SQLite's datetime('now').
                insertCmd.CommandText = $@"INSERT INTO ContractTemplates (Name, ContractType, TemplateBody, IsDefault, CreatedAt)
VALUES (@name, @type, @body, {(isDefault ? 1 : 0)}, datetime('now'))";
                // Clearing is required because the same command is reused. Without it, the second
                // pass would add a second set of @name, @type and @body parameters next to the
                // first.
                insertCmd.Parameters.Clear();
                var nameParam = insertCmd.CreateParameter();
                nameParam.ParameterName = "@name";
                nameParam.Value = name;
                insertCmd.Parameters.Add(nameParam);
                var typeParam = insertCmd.CreateParameter();
                typeParam.ParameterName = "@type";
                typeParam.Value = type;
                insertCmd.Parameters.Add(typeParam);
                var bodyParam = insertCmd.CreateParameter();
                bodyParam.ParameterName = "@body";
                bodyParam.Value = body;
                insertCmd.Parameters.Add(bodyParam);
                // Each template is inserted as its own statement. If one insert fails, the
                // exception ends the loop, and the templates before it remain saved.
                insertCmd.ExecuteNonQuery();
            }
        }
    }
}
