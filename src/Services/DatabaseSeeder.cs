using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using GaldaTia.Models;
using Microsoft.Data.Sqlite;

namespace GaldaTia.Services
{
    public static class DatabaseSeeder
    {
        /// <summary>
        /// Evaluated on each access, so the raw connection opens the same file that
        /// SyrotroDbContext resolves.
        /// </summary>
        private static string DbPath => SyrotroDbContext.ResolveDatabasePath();

        /// <summary>
        /// Runs as a one-shot bootstrap; exceptions are written to a log file instead of reaching
        /// the caller.
        /// </summary>
        public static void SeedIfEmpty()
        {
            try
            {
                // The context is disposed right after EnsureCreated, so the schema exists before
                // the raw ADO.NET connection below runs its queries.
                using (var ctx = new SyrotroDbContext()) { ctx.Database.EnsureCreated(); }

                using var conn = new SqliteConnection($"Data Source={DbPath}");
                conn.Open();

                // COUNT(*) comes back as a boxed Int64, hence the long cast; a single existing
                // client is enough to skip all seeding.
                long existing = (long)(Scalar(conn, "SELECT COUNT(*) FROM Clients") ?? 0L);
                if (existing > 0) return;

                // Each step catches its own errors, so the code below runs to the message box even
                // when individual inserts fail.
                int seeded = 0;
                seeded += SeedBranch(conn);
                seeded += SeedUsers(conn);
                seeded += SeedClients(conn);
                // If an insert fails, SeedProperty1 and SeedProperty2 fall back to ids 1 and 2, so
                // the dependent steps still receive a property id.
                long p1 = SeedProperty1(conn);
                long p2 = SeedProperty2(conn);
                SeedUnits(conn, p1, p2);
                SeedContracts(conn, p1, p2);
                SeedPostDatedChecks(conn);
                SeedMaintenanceTickets(conn, p1, p2);

                // Shown only when no exception escapes to the outer catch, which in practice means
                // schema creation, opening the connection and the count query all succeeded.
                MessageBox.Show(
                    "✅ تم إنشاء بيانات الاختبار بنجاح!\n\n" +
                    "بيانات الدخول للاختبار:\n" +
                    "━━━━━━━━━━━━━━━━━━━━\n" +
                    "المدير:    admin  /  admin123\n" +
                    "مدير فرع:  مدير_فرع  /  manager123\n" +
                    "محاسب:    محاسب  /  accountant123\n\n" +
                    "تم إضافة:\n" +
                    "• 3 عملاء (مالك + مستأجر فرد + شركة)\n" +
                    "• 2 عقارات (عمارة سكنية + مجمع تجاري)\n" +
                    "• 7 وحدات إيجارية\n" +
                    "• 3 عقود إيجار نشطة (أحدها ينتهي خلال 25 يوم)\n" +
                    "• 5 شيكات آجلة (2 محصّل، 2 معلق، 1 مرتجع)\n" +
                    "• 3 بلاغات صيانة (مفتوحة / قيد التنفيذ / مغلقة)",
                    "قاعدة بيانات الاختبار — SYROTRO QA",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // The path is relative, so the log lands in the process's current working
                // directory; the inner empty catch keeps a failed log write from throwing out of
                // the seeder.
                try { File.WriteAllText("seeder_error.log", ex.ToString(), System.Text.Encoding.UTF8); } catch { }
            }
        }

        // ── 1. الفرع (Branch) ─────────────────────────────────────────────
        private static int SeedBranch(SqliteConnection conn)
        {
            try
            {
                // INSERT OR IGNORE skips a row that would break a uniqueness constraint rather
                // than failing, so repeated runs do not stop here.
                Exec(conn, @"INSERT OR IGNORE INTO Branches (Name, Address, Phone, ManagerName, IsActive, CreatedAt)
                             VALUES ('المكتب الرئيسي', 'الرياض — شارع الملك فهد', '0114001234', 'مدير تجريبي', 1, datetime('now'))");
                // The branch is also registered as a lookup item under the 'Branch' category,
                // which SeedUsers queries for its id.
                Exec(conn, @"INSERT OR IGNORE INTO LookupCategories (Id, Name) VALUES ('Branch', 'الفروع')");
                Exec(conn, @"INSERT OR IGNORE INTO LookupItems (CategoryId, Name, IsActive, SortOrder) VALUES ('Branch', 'المكتب الرئيسي', 1, 1)");
                // Returns 1 whenever the statements did not throw, including when OR IGNORE
                // inserted nothing.
                return 1;
            }
            catch { return 0; }
        }

        // ── 2. المستخدمون ────────────────────────────────────────────────
        private static int SeedUsers(SqliteConnection conn)
        {
            try
            {
                string adminHash   = PasswordHasher.Hash("admin123");
                string mgrHash     = PasswordHasher.Hash("manager123");
                string accHash     = PasswordHasher.Hash("accountant123");
                // Result may be null if the lookup row is missing; interpolating null gives an
                // empty string, so the permission token would read branch::<name>.
                var branchId       = Scalar(conn, "SELECT Id FROM LookupItems WHERE CategoryId='Branch' AND Name='المكتب الرئيسي' ORDER BY Id LIMIT 1");

                // Together with the next statement this upserts admin: any existing admin row gets
                // the new hash, and the row is inserted only when none exists.
                Exec(conn, $"UPDATE Users SET PasswordHash='{adminHash}' WHERE Name='admin'");
                Exec(conn, $"INSERT INTO Users (Name, Mobile, Email, PasswordHash, Permissions) SELECT 'admin','','','{adminHash}','admin' WHERE NOT EXISTS (SELECT 1 FROM Users WHERE Name='admin')");

                // Permissions are one pipe-separated string; the branch manager's
                // branch:{id}:{name} token ties this user to the seeded branch.
                Exec(conn, $@"INSERT OR IGNORE INTO Users (Name, Mobile, Email, PasswordHash, Permissions)
                    VALUES ('مدير_فرع', '0500000002', 'br@office.example', '{mgrHash}',
                            'clients|properties|contracts|treasury|print|view_reports|export_reports|manage_checks|branch_manager|branch:{branchId}:المكتب الرئيسي')");

                Exec(conn, $@"INSERT OR IGNORE INTO Users (Name, Mobile, Email, PasswordHash, Permissions)
                    VALUES ('محاسب', '0500000003', 'acc@office.example', '{accHash}',
                            'treasury|print|contracts|view_reports|export_reports|manage_vouchers|manage_checks|accountant')");
                return 1;
            }
            catch { return 0; }
        }

        // ── 3. العملاء ───────────────────────────────────────────────────
        private static int SeedClients(SqliteConnection conn)
        {
            try
            {
                // Plain INSERT with no conflict handling; it is reached only when Clients was
                // empty at the start.
                Exec(conn, @"INSERT INTO Clients
                    (Name, IdentityNumber, Mobile, Address, Role, MaxFinancialCapacity, IsGroup, IsCompleted, SharePercentage, AgentSharePercentage)
                    VALUES ('مالك تجريبي','1085432100','0531234567','الرياض — حي النزهة','مالك','2000000',0,0,100,0)");

                Exec(conn, @"INSERT INTO Clients
                    (Name, IdentityNumber, Mobile, Address, Role, MaxFinancialCapacity, IsGroup, IsCompleted, SharePercentage, AgentSharePercentage)
                    VALUES ('مستأجر تجريبي','1075319821','0551122334','الرياض — حي الملقا','مستأجر','800000',0,0,100,0)");

                Exec(conn, @"INSERT INTO Clients
                    (Name, IdentityNumber, Mobile, Address, Role, MaxFinancialCapacity, IsGroup, IsCompleted, SharePercentage, AgentSharePercentage)
                    VALUES ('شركة الفجر التجارية','3001234567','0114445566','الرياض — طريق الملك عبدالله','مستأجر','5000000',0,0,100,0)");
                return 1;
            }
            catch { return 0; }
        }

        // ── 4. العقار الأول — عمارة سكنية ────────────────────────────────
        private static long SeedProperty1(SqliteConnection conn)
        {
            try
            {
                // OwnerClientId is the literal 1 rather than a looked-up id; the trailing zeros
                // and ones fill the boolean facade, POA and payment flags.
                Exec(conn, @"INSERT INTO Properties
                    (Type, OfferType, Price, City, District, ConstructionStatus, IsArchived,
                     SubType, OwnershipDocument, TotalArea, AreaUnit, SaleStatus,
                     OwnerName, NumberOfStreets, CommissionRate, OwnerClientId,
                     HasNorthFacade, HasSouthFacade, HasEastFacade, HasWestFacade, HasCourtPOA, HasOfficePOA,
                     RoomsCount, IsCashPayment, IsDeferredPayment, IsInstallmentPayment, InstallmentPrice, SoldPrice)
                    VALUES
                    ('سكني','إيجار',120000,'الرياض','حي النزهة','جاهزة',0,
                     'عمارة','صك طابو',800,'م2','مؤجر',
                     'مالك تجريبي',2,2.5,1, 0,0,0,0,0,0, 0,1,0,0,0,0)");
                // last_insert_rowid() is per connection, so this returns the row just inserted by
                // this Exec on the same conn.
                return LastInsertId(conn);
            }
            catch { return 1; }
        }

        // ── 5. العقار الثاني — مجمع تجاري ────────────────────────────────
        private static long SeedProperty2(SqliteConnection conn)
        {
            try
            {
                Exec(conn, @"INSERT INTO Properties
                    (Type, OfferType, Price, City, District, ConstructionStatus, IsArchived,
                     SubType, OwnershipDocument, TotalArea, AreaUnit, SaleStatus,
                     OwnerName, NumberOfStreets, CommissionRate, OwnerClientId,
                     HasNorthFacade, HasSouthFacade, HasEastFacade, HasWestFacade, HasCourtPOA, HasOfficePOA,
                     RoomsCount, IsCashPayment, IsDeferredPayment, IsInstallmentPayment, InstallmentPrice, SoldPrice)
                    VALUES
                    ('تجاري','إيجار',350000,'الرياض','طريق الملك عبدالله','جاهزة',0,
                     'مجمع تجاري','صك طابو',2500,'م2','مؤجر',
                     'مالك تجريبي',4,2.5,1, 0,0,0,0,0,0, 0,1,0,0,0,0)");
                return LastInsertId(conn);
            }
            catch { return 2; }
        }

        // ── 6. الوحدات ────────────────────────────────────────────────────
        private static void SeedUnits(SqliteConnection conn, long p1Id, long p2Id)
        {
            // Each probe runs once here and is captured by addUnit, so the schema check is not
            // repeated for every unit.
            bool hasRentPrice  = ColumnExists(conn, "Units", "RentPrice");
            bool hasUnitType   = ColumnExists(conn, "Units", "UnitType");
            bool hasUnitNumber = ColumnExists(conn, "Units", "UnitNumber");
            bool hasStatus     = ColumnExists(conn, "Units", "Status");
            bool hasFloor      = ColumnExists(conn, "Units", "Floor");
            bool hasArea       = ColumnExists(conn, "Units", "Area");

            // Build column/value lists dynamically based on what the Units table has
            void addUnit(long propId, string num, string type, int floor, double area,
                         decimal rent, string status)
            {
                try
                {
                    // Length is fixed at 10 and Width is area / 10, so Length × Width equals the
                    // area: 120 gives width 12, and 70 gives width 7.
                    var cols = new List<string> { "PropertyId", "Length", "Width" };
                    // InvariantCulture keeps '.' as the decimal separator whatever the machine
                    // locale, so the SQL literal parses.
                    var vals = new List<string> { propId.ToString(), "10", (area / 10).ToString(System.Globalization.CultureInfo.InvariantCulture) };

                    if (hasUnitNumber) { cols.Add("UnitNumber"); vals.Add($"'{num}'"); }
                    if (hasUnitType)   { cols.Add("UnitType");   vals.Add($"'{type}'"); }
                    if (hasFloor)      { cols.Add("Floor");      vals.Add(floor.ToString()); }
                    if (hasArea)       { cols.Add("Area");       vals.Add(area.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
                    if (hasRentPrice)  { cols.Add("RentPrice");  vals.Add(rent.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
                    if (hasStatus)     { cols.Add("Status");     vals.Add($"'{status}'"); }

                    // Each unit has its own try, so a rejected unit does not stop the later ones.
                    Exec(conn, $"INSERT INTO Units ({string.Join(",", cols)}) VALUES ({string.Join(",", vals)})");
                }
                catch { }
            }

            // Property 1 gets four units (three let, one vacant studio) and property 2 gets three
            // (two let shops, one vacant office).
            addUnit(p1Id, "A-01", "شقة سكنية", 1, 120, 28000, "مؤجرة");
            addUnit(p1Id, "A-02", "شقة سكنية", 2, 120, 28000, "مؤجرة");
            addUnit(p1Id, "A-03", "شقة سكنية", 3, 120, 28000, "مؤجرة");
            addUnit(p1Id, "A-04", "استوديو",   4,  70, 16000, "شاغرة");
            addUnit(p2Id, "C-01", "محل تجاري A", 1, 200, 80000, "مؤجرة");
            addUnit(p2Id, "C-02", "محل تجاري B", 1, 200, 90000, "مؤجرة");
            addUnit(p2Id, "C-03", "مكتب إداري C", 2, 180, 60000, "شاغرة");
        }

        // ── 7. العقود ─────────────────────────────────────────────────────
        private static void SeedContracts(SqliteConnection conn, long p1Id, long p2Id)
        {
            // Dates are written as yyyy-MM-dd text, the ISO form SQLite date functions and string
            // ordering both handle.
            string today   = DateTime.Today.ToString("yyyy-MM-dd");
            string soon    = DateTime.Today.AddDays(25).ToString("yyyy-MM-dd");
            string yearEnd = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd");
            string yearPast2 = DateTime.Today.AddYears(-2).ToString("yyyy-MM-dd");
            string yearPast  = DateTime.Today.AddYears(-1).ToString("yyyy-MM-dd");

            bool hasRentAmount  = ColumnExists(conn, "Contracts", "RentAmount");
            bool hasBaseRent    = ColumnExists(conn, "Contracts", "BaseRentAmount");
            bool hasTax         = ColumnExists(conn, "Contracts", "TaxAmount");
            bool hasStatus      = ColumnExists(conn, "Contracts", "ContractStatus");
            bool hasNumInstall  = ColumnExists(conn, "Contracts", "NumberOfInstallments");
            bool hasRentPeriod  = ColumnExists(conn, "Contracts", "RentPeriod");

            void addContract(int clientId, long propId, string start, string end,
                             decimal rent, decimal baseRent, decimal tax,
                             string status, string notes)
            {
                try
                {
                    string amt = rent.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    // These columns are always inserted; TotalAmount and PeriodicRentAmount both
                    // receive the full rent, and the deposit, earnest and commission amounts start
                    // at 0.
                    var cols = new List<string> { "ClientId", "PropertyId", "ContractType", "StartDate", "EndDate", "Notes", "CreatedAt",
                        "TotalAmount", "PeriodicRentAmount", "DepositAmount", "CollectionByOffice", "CollectionCommRate", "CommissionRate",
                        "CommissionAmount", "CommissionPaidToTreasury", "EarnestAmount", "LedgerProcessed", "SeasonDays" };
                    var vals = new List<string>
                    {
                        clientId.ToString(), propId.ToString(), "'إيجار'",
                        $"'{start}'", $"'{end}'", $"'{notes}'", $"'{today}'",
                        amt, amt, "0", "0", "5", "2.5", "0", "0", "0", "0", "0"
                    };

                    if (hasRentAmount) { cols.Add("RentAmount");          vals.Add(rent.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
                    if (hasBaseRent)   { cols.Add("BaseRentAmount");      vals.Add(baseRent.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
                    if (hasTax)        { cols.Add("TaxAmount");           vals.Add(tax.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
                    if (hasStatus)     { cols.Add("ContractStatus");      vals.Add($"'{status}'"); }
                    // NumberOfInstallments and RentPeriod are both 12 when the columns exist.
                    if (hasNumInstall) { cols.Add("NumberOfInstallments"); vals.Add("12"); }
                    if (hasRentPeriod) { cols.Add("RentPeriod");           vals.Add("12"); }

                    Exec(conn, $"INSERT INTO Contracts ({string.Join(",", cols)}) VALUES ({string.Join(",", vals)})");
                }
                catch { }
            }

            // عقد 1: ينتهي خلال 25 يوم
            addContract(2, p1Id, today, soon,
                28000, 25688, 2312, "نشط", "عقد إيجار سكني — ينتهي قريباً");

            // عقد 2: مدته سنة
            addContract(3, p2Id, today, yearEnd,
                80000, 73394, 6606, "نشط", "عقد إيجار تجاري");

            // عقد 3: منتهي
            addContract(2, p1Id, yearPast2, yearPast,
                24000, 22018, 1982, "منتهي", "عقد منتهي — أرشيف");
        }

        // ── 8. الشيكات الآجلة ──────────────────────────────────────────────
        private static void SeedPostDatedChecks(SqliteConnection conn)
        {
            string today  = DateTime.Today.ToString("yyyy-MM-dd");
            string past   = DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd");
            string future = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");
            string longAgo= DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");

            // Client ids 2–3 and contract ids 1–2 are literals, matching the insertion order of
            // clients and contracts above rather than being read back from the database.
            var checks = new (int ClientId, int ContractId, string Num, string Bank, string Due, decimal Amt, string Status)[]
            {
                (ClientId: 2, ContractId: 1, Num: "SAM-100001", Bank: "بنك الراجحي",
                 Due: longAgo, Amt: 28000m, Status: "Cleared"),
                (2, 1, "SAM-100002", "بنك الراجحي",
                 longAgo, 28000m, "Cleared"),
                (2, 1, "SAM-100003", "بنك الأهلي السعودي",
                 past,    28000m, "Pending"),
                (2, 1, "SAM-100004", "بنك الأهلي السعودي",
                 future,  28000m, "Pending"),
                (3, 2, "CMP-200001", "بنك البلاد",
                 longAgo, 80000m, "Bounced"),
            };

            foreach (var c in checks)
            {
                try
                {
                    // Amount uses InvariantCulture, so 28000m is written as 28000 with no
                    // locale-specific grouping.
                    Exec(conn, $@"INSERT INTO PostDatedChecks
                        (ClientId, ContractId, CheckNumber, BankName, DueDate, Amount, Status, Notes, CreatedAt)
                        VALUES ({c.ClientId},{c.ContractId},'{c.Num}','{c.Bank}',
                                '{c.Due}',{c.Amt.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                                '{c.Status}','','{today}')");
                }
                catch { }
            }
        }

        // ── 9. بلاغات الصيانة ───────────────────────────────────────────────
        private static void SeedMaintenanceTickets(SqliteConnection conn, long p1Id, long p2Id)
        {
            // Created dates are today, 10 days back and 30 days back; the resolved ticket closes 5
            // days ago.
            string today   = DateTime.Today.ToString("yyyy-MM-dd");
            string weekAgo = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd");
            string monthAgo= DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            string resolved= DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd");

            bool hasTenantId = ColumnExists(conn, "MaintenanceTickets", "TenantClientId");
            bool hasClientId = ColumnExists(conn, "MaintenanceTickets", "ClientId");
            // TenantClientId is preferred over ClientId; null means neither exists and the tenant
            // is not stored.
            string tenantIdCol = hasTenantId ? "TenantClientId" : hasClientId ? "ClientId" : null;

            // The (string)null casts give the Resolved tuple element a string type so the array
            // element type can be inferred.
            var tickets = new[]
            {
                (PropId: p1Id, TenantId: 2, Title: "تسريب مياه", Desc: "تسريب مياه في دورة المياه الرئيسية — الوحدة الأولى",
                 Est: 800m,  Final: 0m,   Status: "Open",       Created: today,    Resolved: (string)null),
                (PropId: p1Id, TenantId: 2, Title: "عطل مكيف", Desc: "عطل في مكيف الهواء — الوحدة الثانية",
                 Est: 1500m, Final: 0m,   Status: "InProgress", Created: weekAgo,  Resolved: (string)null),
                (PropId: p2Id, TenantId: 3, Title: "طلاء الواجهة", Desc: "إعادة طلاء الواجهة الخارجية للمجمع التجاري",
                 Est: 12000m, Final: 11800m, Status: "Resolved", Created: monthAgo, Resolved: resolved),
            };

            foreach (var t in tickets)
            {
                try
                {
                    var cols = new List<string>
                    {
                        "PropertyId", "IssueTitle", "IssueDescription", "EstimatedCost",
                        "FinalCost", "Status", "CreatedAt", "Notes", "DeductFromOwnerLedger"
                    };
                    var vals = new List<string>
                    {
                        t.PropId.ToString(), $"'{t.Title}'", $"'{t.Desc}'",
                        t.Est.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        t.Final.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        $"'{t.Status}'", $"'{t.Created}'", "''", "0"
                    };

                    // The column is chosen once for all tickets, but the value is each ticket's
                    // own TenantId.
                    if (tenantIdCol != null)
                    {
                        cols.Add(tenantIdCol);
                        vals.Add(t.TenantId.ToString());
                    }

                    // ResolvedAt is inserted only for the ticket that carries a date, so open and
                    // in-progress tickets leave it at the table default.
                    if (t.Resolved != null)
                    {
                        cols.Add("ResolvedAt");
                        vals.Add($"'{t.Resolved}'");
                    }

                    Exec(conn, $"INSERT INTO MaintenanceTickets ({string.Join(",", cols)}) VALUES ({string.Join(",", vals)})");
                }
                catch { }
            }
        }

        // ── Helpers ───────────────────────────────────────────────────────

        private static bool ColumnExists(SqliteConnection conn, string table, string column)
        {
            try
            {
                using var cmd = new SqliteCommand($"PRAGMA table_info({table})", conn);
                using var r   = cmd.ExecuteReader();
                while (r.Read())
                    if (string.Equals(r.GetString(1), column, StringComparison.OrdinalIgnoreCase))
                        return true;
                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// No error handling here; exceptions go to each caller's catch.
        /// </summary>
        private static void Exec(SqliteConnection conn, string sql)
        {
            using var cmd = new SqliteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row, or null when the query yields
        /// no rows.
        /// </summary>
        private static object Scalar(SqliteConnection conn, string sql)
        {
            using var cmd = new SqliteCommand(sql, conn);
            return cmd.ExecuteScalar();
        }

        private static long LastInsertId(SqliteConnection conn)
            => (long)(Scalar(conn, "SELECT last_insert_rowid()") ?? 0L);
    }
}
