/*
 * Brings an existing SQLite database up to the v2 schema and runs a start-up alert sweep, all
 * through the one connection passed to Apply. Apply runs five steps in a fixed order: it creates
 * extra tables and indexes, adds columns, creates triggers, raises power-of-attorney expiry
 * alerts, then seeds lookup rows. Each step catches failures per statement, or for the whole step
 * in the sweep's case, so a failure is logged or ignored and the later steps still run. Guards
 * such as IF NOT EXISTS, OR IGNORE, NOT EXISTS, a flag column and caught duplicate-column errors
 * keep repeated calls from duplicating what earlier calls created.
 */
using System;
using Microsoft.Data.Sqlite;
using System.Diagnostics;

namespace GaldaTia.Services
{
    /// <summary>
    /// Applies v2 additive schema changes idempotently.
    /// Tables, indexes and triggers use IF NOT EXISTS; ALTER TABLE fails when the
    /// column already exists, and that error is caught and swallowed.
    /// </summary>
    public static class V2SchemaMigration
    {
        /// <summary>
        /// The caller owns the connection, which must already be open. Apply opens no transaction
        /// of its own, so each statement's effect stays in place even when a later one fails.
        /// </summary>
        public static void Apply(Microsoft.Data.Sqlite.SqliteConnection conn)
        {
            // Tables come first so that CountryConfigs exists before ApplyAdditionalLookupSeeds
            // inserts into it.
            ApplySupplementalTables(conn);
            // Columns are added before the triggers and the sweep because the ownership triggers
            // test Ownerships.OwnershipType and the sweep reads Settings.PoaAlertDaysBefore, and
            // both columns are added in this step.
            ApplyMissingColumns(conn);
            ApplyBusinessLogicTriggers(conn);
            // The sweep runs on every Apply call. It is not a schema change, so each start-up
            // re-checks expiry dates against the current time.
            ApplyPoaAlertSweep(conn);
            ApplyAdditionalLookupSeeds(conn);
        }

        /// <summary>
        /// Creates the supplemental tables, each with its index where one is listed. A failure in
        /// one entry is logged and the loop moves on to the next.
        /// </summary>
        private static void ApplySupplementalTables(Microsoft.Data.Sqlite.SqliteConnection conn)
        {
            // Each entry pairs a SQL string with a label that is used only in the log message.
            // Some strings hold two statements, a CREATE TABLE followed by a CREATE INDEX, and
            // both run in one command.
            var stmts = new[]
            {
                (@"CREATE TABLE IF NOT EXISTS ""CountryConfigs"" (
                    ""Id""                    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                    ""CountryCode""           TEXT    NOT NULL UNIQUE DEFAULT '',
                    ""CountryNameAr""         TEXT    NOT NULL DEFAULT '',
                    ""DefaultCurrency""       TEXT    NOT NULL DEFAULT 'SAR',
                    ""DefaultTaxPct""         REAL    NOT NULL DEFAULT 0,
                    ""FieldsJson""            TEXT    NOT NULL DEFAULT '{}',
                    ""LabelOverridesJson""    TEXT    NOT NULL DEFAULT '{}',
                    ""IsActive""              INTEGER NOT NULL DEFAULT 1
                );", "CountryConfigs"),

                (@"CREATE TABLE IF NOT EXISTS ""UserRolePermissions"" (
                    ""Id""              INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                    ""UserId""          INTEGER NOT NULL REFERENCES ""Users""(""Id""),
                    ""PermissionKey""   TEXT    NOT NULL DEFAULT '',
                    ""IsAllowed""       INTEGER NOT NULL DEFAULT 1,
                    ""GrantedByUserId"" INTEGER,
                    ""GrantedAt""       TEXT    NOT NULL DEFAULT (datetime('now')),
                    UNIQUE(""UserId"", ""PermissionKey"")
                );
                CREATE INDEX IF NOT EXISTS ""idx_perm_user"" ON ""UserRolePermissions""(""UserId"");",
                "UserRolePermissions"),

                (@"CREATE TABLE IF NOT EXISTS ""PropertyLegalStatus"" (
                    ""Id""                      INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                    ""PropertyId""              INTEGER NOT NULL UNIQUE REFERENCES ""Properties""(""Id""),
                    ""HasLegalRestrictions""    INTEGER NOT NULL DEFAULT 0,
                    ""RestrictionDocPath""      TEXT    NOT NULL DEFAULT '',
                    ""RestrictionNotes""        TEXT    NOT NULL DEFAULT '',
                    ""ClearanceCertPath""       TEXT    NOT NULL DEFAULT '',
                    ""ClearanceCertDate""       TEXT    NOT NULL DEFAULT '',
                    ""IssuingAuthority""         TEXT    NOT NULL DEFAULT '',
                    ""LastVerifiedAt""           TEXT,
                    ""VerifiedByUserId""         INTEGER,
                    ""CreatedAt""               TEXT    NOT NULL DEFAULT (datetime('now'))
                );", "PropertyLegalStatus"),

                (@"CREATE TABLE IF NOT EXISTS ""PropertyGisPolygons"" (
                    ""Id""                   INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                    ""PropertyId""           INTEGER NOT NULL REFERENCES ""Properties""(""Id""),
                    ""PolygonName""          TEXT    NOT NULL DEFAULT '',
                    ""CoordinatesJson""      TEXT    NOT NULL DEFAULT '[]',
                    ""CalculatedAreaSqm""    REAL    NOT NULL DEFAULT 0,
                    ""AreaUnit""             TEXT    NOT NULL DEFAULT 'م2',
                    ""DrawingMethod""        TEXT    NOT NULL DEFAULT 'map',
                    ""UtmZone""              TEXT    NOT NULL DEFAULT '',
                    ""UtmNorthing""          REAL    NOT NULL DEFAULT 0,
                    ""UtmEasting""           REAL    NOT NULL DEFAULT 0,
                    ""Notes""               TEXT    NOT NULL DEFAULT '',
                    ""CreatedAt""           TEXT    NOT NULL DEFAULT (datetime('now'))
                );", "PropertyGisPolygons"),

                (@"CREATE TABLE IF NOT EXISTS ""CloudSyncQueue"" (
                    ""Id""             INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                    ""TableName""      TEXT    NOT NULL DEFAULT '',
                    ""RecordId""       INTEGER NOT NULL DEFAULT 0,
                    ""Operation""      TEXT    NOT NULL DEFAULT 'UPDATE',
                    ""PayloadJson""    TEXT    NOT NULL DEFAULT '{}',
                    ""SyncStatus""     TEXT    NOT NULL DEFAULT 'pending',
                    ""SyncAttempts""   INTEGER NOT NULL DEFAULT 0,
                    ""LastAttemptAt""  TEXT,
                    ""ErrorMessage""   TEXT    NOT NULL DEFAULT '',
                    ""CreatedAt""      TEXT    NOT NULL DEFAULT (datetime('now'))
                );
                CREATE INDEX IF NOT EXISTS ""idx_sync_status"" ON ""CloudSyncQueue""(""SyncStatus"");",
                "CloudSyncQueue"),

                (@"CREATE TABLE IF NOT EXISTS ""AdImpressions"" (
                    ""Id""              INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                    ""CampaignId""      INTEGER NOT NULL REFERENCES ""AdCampaigns""(""Id""),
                    ""ImpressionType""  TEXT    NOT NULL DEFAULT 'view',
                    ""OccurredAt""      TEXT    NOT NULL DEFAULT (datetime('now'))
                );", "AdImpressions"),

                (@"CREATE TABLE IF NOT EXISTS ""ClientOffers"" (
                    ""Id""              INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                    ""ClientId""        INTEGER NOT NULL REFERENCES ""Clients""(""Id""),
                    ""PropertyId""      INTEGER NOT NULL REFERENCES ""Properties""(""Id""),
                    ""OfferType""       TEXT    NOT NULL DEFAULT 'بيع',
                    ""AskingPrice""     NUMERIC(18,2) NOT NULL DEFAULT 0,
                    ""Currency""        TEXT    NOT NULL DEFAULT 'ر.س',
                    ""Notes""           TEXT    NOT NULL DEFAULT '',
                    ""IsCompleted""     INTEGER NOT NULL DEFAULT 0,
                    ""CompletedAt""     TEXT,
                    ""ContractId""      INTEGER,
                    ""CreatedAt""       TEXT    NOT NULL DEFAULT (datetime('now')),
                    UNIQUE(""ClientId"", ""PropertyId"", ""OfferType"")
                );
                CREATE INDEX IF NOT EXISTS ""idx_offers_client"" ON ""ClientOffers""(""ClientId"",""IsCompleted"");",
                "ClientOffers"),
            };

            // Each entry gets its own try so that one bad statement doesn't stop the others. IF
            // NOT EXISTS makes a re-run a no-op when the table or index is already there.
            foreach (var (sql, name) in stmts)
            {
                try
                {
                    // A fresh command for each entry, disposed at the end of each loop pass.
                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Debug.WriteLine only writes in builds where DEBUG is defined, so in other
                    // builds a failure here leaves no trace.
                    Debug.WriteLine($"[V2Migration] Table '{name}': {ex.Message}");
                }
            }
        }

        /// <summary>
        /// SQLite has no ADD COLUMN IF NOT EXISTS, so each column is simply attempted and the error
        /// for an existing column is swallowed. That makes the list safe to run again on every
        /// start-up.
        /// </summary>
        private static void ApplyMissingColumns(Microsoft.Data.Sqlite.SqliteConnection conn)
        {
            // Each tuple is (table, column, column definition). SQLite refuses to add a NOT NULL
            // column without a non-null default, so every NOT NULL entry carries a constant
            // DEFAULT. AuthContractId is nullable and has none. The two ClientTimeline.CreatedAt
            // entries work as a pair: if the first succeeds, the second fails as a duplicate and
            // is swallowed; if the first is refused, the second adds the column with the constant
            // default.
            var alters = new[]
            {
                ("AdCampaigns",     "IsCollapsible",                          "INTEGER NOT NULL DEFAULT 1"),
                ("AdCampaigns",     "NewsText",                               "TEXT NOT NULL DEFAULT ''"),
                ("ClientTimeline",  "CreatedAt",                              "TEXT NOT NULL DEFAULT (datetime('now'))"),
                // SQLite لا تقبل الافتراضي غير الثابت في جدول فيه صفوف: يُضاف العمود عندها بافتراضي ثابت
                ("ClientTimeline",  "CreatedAt",                              "TEXT NOT NULL DEFAULT ''"),
                ("ClientRequests",  "OfferMode",                              "INTEGER NOT NULL DEFAULT 0"),
                ("ClientRequests",  "DistrictsJson",                          "TEXT NOT NULL DEFAULT '[]'"),
                ("ClientRequests",  "FurnishingStatus",                       "TEXT NOT NULL DEFAULT 'غير مفروش'"),
                ("ClientRequests",  "MinRooms",                              "INTEGER NOT NULL DEFAULT 0"),
                ("ClientRequests",  "MaxRooms",                              "INTEGER NOT NULL DEFAULT 0"),
                ("Properties",      "AreaUnit",                              "TEXT NOT NULL DEFAULT 'م2'"),
                ("Properties",      "FurnishingStatus",                      "TEXT NOT NULL DEFAULT 'غير مفروش'"),
                ("Properties",      "FurnishingsDescription",                "TEXT NOT NULL DEFAULT ''"),
                ("Properties",      "RoomsCount",                            "INTEGER NOT NULL DEFAULT 0"),
                ("Contracts",       "ContractDurationValue",                 "TEXT NOT NULL DEFAULT ''"),
                ("Contracts",       "ContractDurationUnit",                  "TEXT NOT NULL DEFAULT 'شهر'"),
                ("Contracts",       "RentAmountUnit",                        "TEXT NOT NULL DEFAULT 'شهر'"),
                ("Contracts",       "RentCurrency",                          "TEXT NOT NULL DEFAULT 'ر.س'"),
                ("Contracts",       "DepositCurrency",                       "TEXT NOT NULL DEFAULT 'ر.س'"),
                ("Contracts",       "EarnestCurrency",                       "TEXT NOT NULL DEFAULT 'ر.س'"),
                ("Contracts",       "Witness1Name",                          "TEXT NOT NULL DEFAULT ''"),
                ("Contracts",       "Witness1Identity",                      "TEXT NOT NULL DEFAULT ''"),
                ("Contracts",       "Witness2Name",                          "TEXT NOT NULL DEFAULT ''"),
                ("Contracts",       "Witness2Identity",                      "TEXT NOT NULL DEFAULT ''"),
                ("Contracts",       "Witness1ImagePath",                     "TEXT NOT NULL DEFAULT ''"),
                ("Contracts",       "Witness2ImagePath",                     "TEXT NOT NULL DEFAULT ''"),
                ("Contracts",       "ContractImagePath",                     "TEXT NOT NULL DEFAULT ''"),
                ("Contracts",       "AuthContractId",                        "INTEGER"),
                ("Clients",         "GroupSummary",                          "TEXT NOT NULL DEFAULT ''"),
                ("Properties",      "LifecycleStatus",                       "TEXT NOT NULL DEFAULT 'active'"),
                ("Settings",        "PoaAlertDaysBefore",                    "INTEGER NOT NULL DEFAULT 15"),
                ("Settings",        "SmtpEmail",                             "TEXT NOT NULL DEFAULT ''"),
                ("Settings",        "SmtpPasswordEncrypted",                 "TEXT NOT NULL DEFAULT ''"),
                ("Settings",        "SmtpHost",                              "TEXT NOT NULL DEFAULT ''"),
                ("Settings",        "SmtpPort",                              "INTEGER NOT NULL DEFAULT 587"),
                ("Ownerships",      "OwnershipType",                         "TEXT NOT NULL DEFAULT 'owner'"),
            };

            // The order of the entries matters only for pairs that share a column, such as
            // ClientTimeline.CreatedAt, where the earlier definition is tried first.
            foreach (var (table, column, type) in alters)
            {
                try
                {
                    using var cmd = conn.CreateCommand();
                    // Names and definitions are spliced into the SQL text because identifiers and
                    // DDL cannot be bound as parameters. The values come only from the fixed array
                    // above.
                    cmd.CommandText = $"ALTER TABLE \"{table}\" ADD COLUMN \"{column}\" {type}";
                    cmd.ExecuteNonQuery();
                }
                catch { /* column already exists */ }
            }
        }

        /// <summary>
        /// Installs the triggers that enforce data rules inside the database itself, so the rules
        /// apply to every writer that uses this file, not just one code path. IF NOT EXISTS leaves
        /// any existing trigger with the same name unchanged, so editing a trigger body here has no
        /// effect on databases that already have it.
        /// </summary>
        private static void ApplyBusinessLogicTriggers(Microsoft.Data.Sqlite.SqliteConnection conn)
        {
            // The timeline triggers abort every UPDATE and DELETE on ClientTimeline, leaving rows
            // insert-only. The ownership pair caps the total Percentage of 'owner' rows per
            // property at 100, plus 0.001 of slack for rounding. For example, existing owners at
            // 60 and a new row at 40.0005 give 100.0005, which passes, while a new row at 41 gives
            // 101 and aborts. The update trigger leaves out the row being changed (Id != NEW.Id)
            // so that its old value isn't counted twice. It fires only when Percentage is among
            // the updated columns. The lead-claim trigger aborts an active insert when two active
            // claims already exist for that lead, so a third one fails. Inserts with any other
            // Status are not checked.
            var triggers = new (string, string)[]
            {
                (@"CREATE TRIGGER IF NOT EXISTS trg_prevent_timeline_update
                   BEFORE UPDATE ON ""ClientTimeline""
                   BEGIN
                     SELECT RAISE(ABORT, 'ClientTimeline entries are immutable and cannot be updated');
                   END;", "trg_prevent_timeline_update"),

                (@"CREATE TRIGGER IF NOT EXISTS trg_prevent_timeline_delete
                   BEFORE DELETE ON ""ClientTimeline""
                   BEGIN
                     SELECT RAISE(ABORT, 'ClientTimeline entries are immutable and cannot be deleted');
                   END;", "trg_prevent_timeline_delete"),

                (@"CREATE TRIGGER IF NOT EXISTS trg_ownership_100pct_insert
                   BEFORE INSERT ON ""Ownerships""
                   WHEN NEW.OwnershipType = 'owner'
                   BEGIN
                     SELECT CASE
                       WHEN (
                         SELECT COALESCE(SUM(Percentage), 0)
                         FROM ""Ownerships""
                         WHERE PropertyId = NEW.PropertyId
                           AND OwnershipType = 'owner'
                       ) + COALESCE(NEW.Percentage, 0) > 100.001
                       THEN RAISE(ABORT, 'مجموع نسب الملكية يتجاوز 100% لهذا العقار')
                     END;
                   END;", "trg_ownership_100pct_insert"),

                (@"CREATE TRIGGER IF NOT EXISTS trg_ownership_100pct_update
                   BEFORE UPDATE OF Percentage ON ""Ownerships""
                   WHEN NEW.OwnershipType = 'owner'
                   BEGIN
                     SELECT CASE
                       WHEN (
                         SELECT COALESCE(SUM(Percentage), 0)
                         FROM ""Ownerships""
                         WHERE PropertyId = NEW.PropertyId
                           AND OwnershipType = 'owner'
                           AND Id != NEW.Id
                       ) + COALESCE(NEW.Percentage, 0) > 100.001
                       THEN RAISE(ABORT, 'مجموع نسب الملكية يتجاوز 100% لهذا العقار')
                     END;
                   END;", "trg_ownership_100pct_update"),

                (@"CREATE TRIGGER IF NOT EXISTS trg_max_2_lead_claims
                   BEFORE INSERT ON ""LeadClaims""
                   WHEN NEW.Status = 'active'
                   BEGIN
                     SELECT CASE
                       WHEN (
                         SELECT COUNT(*)
                         FROM ""LeadClaims""
                         WHERE LeadId = NEW.LeadId
                           AND Status = 'active'
                       ) >= 2
                       THEN RAISE(ABORT, 'هذا الطلب وصل للحد الأقصى من المطالبات (2 وكالات فقط)')
                     END;
                   END;", "trg_max_2_lead_claims"),
            };

            // Each trigger is created on its own so that one failure, for example when its table
            // does not exist yet, does not block the others.
            foreach (var (sql, name) in triggers)
            {
                try
                {
                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The label in the log names the trigger that failed. The same DEBUG-only
                    // logging applies here as for tables.
                    Debug.WriteLine($"[V2Migration] Trigger '{name}': {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Raises dashboard alerts for powers of attorney that are near or past expiry, flags them
        /// so they are alerted only once, and then marks past-due ones as expired. The whole sweep
        /// shares one try, so any failure is logged and Apply continues with the seeds.
        /// </summary>
        private static void ApplyPoaAlertSweep(Microsoft.Data.Sqlite.SqliteConnection conn)
        {
            try
            {
                // Read configurable alert threshold from Settings
                int alertDays = 15;
                // The threshold defaults to 15 days. ExecuteScalar returns null when Settings has
                // no rows and DBNull when the value is NULL, and in both cases the default is
                // kept.
                try
                {
                    using var settCmd = conn.CreateCommand();
                    settCmd.CommandText = "SELECT PoaAlertDaysBefore FROM Settings LIMIT 1;";
                    var val = settCmd.ExecuteScalar();
                    // Convert.ToInt32 handles the 64-bit integer that SQLite returns for INTEGER
                    // columns.
                    if (val != null && val != DBNull.Value) alertDays = Convert.ToInt32(val);
                }
                catch { /* Settings may not have this column yet — safe fallback */ }

                using var cmd = conn.CreateCommand();
                // The three statements run in this order on purpose. The INSERT selects rows while
                // AlertSent15Days is still 0, and the first UPDATE then sets the flag so that
                // later sweeps skip them. IsExpired is set last so that a PoA already past its
                // date, but never alerted, still passes the IsExpired = 0 filter and gets its
                // alert. Rows with an empty or NULL ExpiryDate, or a date that julianday cannot
                // parse, drop out because the comparisons yield false or NULL. julianday('now')
                // includes the time of day, so the difference is fractional. For example, with
                // alertDays = 15, an expiry 10.6 days away gives 'warning' and a body showing 10
                // days, because CAST truncates. One 3 days away gives 'critical', and one 2.3 days
                // past gives 'critical' with -2 shown. alertDays is an int, so it is spliced into
                // the SQL text directly.
                cmd.CommandText = $@"
                    INSERT INTO DashboardAlerts
                        (AlertType, Severity, Title, Body, RelatedEntityType, RelatedEntityId, TriggerDate, IsRead, IsDismissed, CreatedAt)
                    SELECT
                        'poa_expiry',
                        CASE
                            WHEN julianday(ExpiryDate) - julianday('now') <= 0 THEN 'critical'
                            WHEN julianday(ExpiryDate) - julianday('now') <= 7 THEN 'critical'
                            ELSE 'warning'
                        END,
                        'انتهاء وكالة — ' || AuthorizedSignatoryName,
                        'الوكالة رقم ' || PoANumber || ' تنتهي بتاريخ ' || ExpiryDate ||
                            ' (باقٍ: ' || CAST(CAST(julianday(ExpiryDate) - julianday('now') AS INTEGER) AS TEXT) || ' يوم)',
                        'PoA',
                        Id,
                        datetime('now'), 0, 0, datetime('now')
                    FROM ""PowersOfAttorney""
                    WHERE ExpiryDate != ''
                      AND IsExpired       = 0
                      AND AlertSent15Days = 0
                      AND julianday(ExpiryDate) - julianday('now') <= {alertDays};

                    UPDATE ""PowersOfAttorney""
                    SET    AlertSent15Days = 1
                    WHERE  ExpiryDate != ''
                      AND  IsExpired     = 0
                      AND  AlertSent15Days = 0
                      AND  julianday(ExpiryDate) - julianday('now') <= {alertDays};

                    UPDATE ""PowersOfAttorney""
                    SET    IsExpired = 1
                    WHERE  ExpiryDate != ''
                      AND  IsExpired  = 0
                      AND  julianday(ExpiryDate) < julianday('now');
                ";
                // All three statements run in one ExecuteNonQuery. With no transaction, if a later
                // statement fails, the effects of the earlier ones remain.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Same DEBUG-only logging as the other steps. A failed sweep is simply tried again
                // on the next Apply.
                Debug.WriteLine($"[V2Migration] PoA Sweep: {ex.Message}");
            }
        }

        /// <summary>
        /// Seeds the reference rows that forms are expected to find, and can be re-run without
        /// creating duplicates.
        /// </summary>
        private static void ApplyAdditionalLookupSeeds(Microsoft.Data.Sqlite.SqliteConnection conn)
        {
            // CountryConfigs rows use INSERT OR IGNORE against the UNIQUE CountryCode, so an
            // existing code keeps its current values and is not overwritten. LookupCategories uses
            // OR IGNORE in the same way. LookupItems has no conflict target here, so each item is
            // guarded by NOT EXISTS on the pair (CategoryId, Name). An item renamed in the
            // database would therefore be inserted again under its seeded name.
            var seeds = new[]
            {
                @"INSERT OR IGNORE INTO CountryConfigs
                    (CountryCode, CountryNameAr, DefaultCurrency, DefaultTaxPct, FieldsJson)
                  VALUES
                    ('SA', 'المملكة العربية السعودية', 'ر.س', 15.0, '{""ShowKhana"":true,""ShowNafath"":true,""ShowPlaceOfRegistry"":true}'),
                    ('AE', 'الإمارات العربية المتحدة', 'د.إ', 5.0,  '{""ShowKhana"":false}'),
                    ('EG', 'مصر',                      'ج.م', 14.0, '{""ShowKhana"":false}'),
                    ('KW', 'الكويت',                   'د.ك', 0.0,  '{""ShowKhana"":false}'),
                    ('QA', 'قطر',                       'ر.ق', 0.0,  '{""ShowKhana"":false}'),
                    ('BH', 'البحرين',                   'د.ب', 10.0, '{""ShowKhana"":false}'),
                    ('JO', 'الأردن',                    'د.أ', 16.0, '{""ShowKhana"":false}'),
                    ('SY', 'سوريا',                     'ل.س', 0.0,  '{""ShowKhana"":false}');",

                @"INSERT OR IGNORE INTO LookupCategories (Id, Name) VALUES
                    ('Profession',       'المهنة'),
                    ('Nationality',      'الجنسية'),
                    ('ClientRelation',   'صفة العميل بالعقار'),
                    ('OfferType',        'نوع العرض / الطلب');

                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'Profession', 'طبيب',     1, 1  WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='Profession' AND Name='طبيب');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'Profession', 'مهندس',   1, 2  WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='Profession' AND Name='مهندس');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'Profession', 'معلم',     1, 3  WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='Profession' AND Name='معلم');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'Profession', 'تاجر',     1, 4  WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='Profession' AND Name='تاجر');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'Profession', 'محامي',    1, 5  WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='Profession' AND Name='محامي');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'Profession', 'موظف حكومي', 1, 6 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='Profession' AND Name='موظف حكومي');

                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'ClientRelation', 'مالك',         1, 1 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='ClientRelation' AND Name='مالك');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'ClientRelation', 'وكيل مفوض',   1, 2 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='ClientRelation' AND Name='وكيل مفوض');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'ClientRelation', 'وارث',         1, 3 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='ClientRelation' AND Name='وارث');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'ClientRelation', 'شريك',         1, 4 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='ClientRelation' AND Name='شريك');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'ClientRelation', 'وسيط تجاري',  1, 5 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='ClientRelation' AND Name='وسيط تجاري');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'ClientRelation', 'مشتري',        1, 6 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='ClientRelation' AND Name='مشتري');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'ClientRelation', 'مستأجر',       1, 7 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='ClientRelation' AND Name='مستأجر');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'ClientRelation', 'مقاول',        1, 8 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='ClientRelation' AND Name='مقاول');

                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'OfferType', 'بيع',      1, 1 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='OfferType' AND Name='بيع');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'OfferType', 'إيجار',    1, 2 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='OfferType' AND Name='إيجار');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'OfferType', 'شراء',     1, 3 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='OfferType' AND Name='شراء');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'OfferType', 'استئجار',  1, 4 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='OfferType' AND Name='استئجار');
                  INSERT INTO LookupItems (CategoryId, Name, IsActive, SortOrder)
                  SELECT 'OfferType', 'استثمار',  1, 5 WHERE NOT EXISTS (SELECT 1 FROM LookupItems WHERE CategoryId='OfferType' AND Name='استثمار');"
            };

            // The second seed string holds many statements in one command. A failure there stops
            // the statements that follow it in the same string, while those already run stay
            // applied.
            foreach (var sql in seeds)
            {
                try
                {
                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Any seed failure, such as a missing LookupItems table, is logged here and
                    // the loop moves on to the next string.
                    Debug.WriteLine($"[V2Migration] Seed: {ex.Message}");
                }
            }
        }
    }
}
