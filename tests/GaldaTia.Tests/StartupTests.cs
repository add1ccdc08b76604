/*
 * Tests startup and access rules. DatabaseStartTests checks the schema, triggers and lookups that
 * the startup steps create, and that the V2 migration is idempotent. LicenceTests checks key
 * validation, activation code handling, the trial record and the hardware fingerprint, each with a
 * fresh data folder. PermissionTests checks Perm.Has.
 */
using System.Buffers.Text;
using System.Text;
using GaldaTia.Models;
using GaldaTia.Services;
using GaldaTia.ViewModels;
using Microsoft.Data.Sqlite;
using Xunit;

namespace GaldaTia.Tests;

public class DatabaseStartTests
{
    public DatabaseStartTests() => TestDatabase.CreateStarted();

    [Fact]
    public void EmptyFileGetsTablesTriggersAndDefaultLookups()
    {
        Assert.Equal(1, TestDatabase.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='TechnicianDirectory'"));
        Assert.Equal(1, TestDatabase.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type='trigger' AND name='trg_ownership_100pct_insert'"));
        // The default lookups include at least one property type.
        Assert.True(TestDatabase.Scalar("SELECT COUNT(*) FROM LookupItems WHERE CategoryId='PropertyType'") > 0);
        Assert.Equal(1, TestDatabase.Scalar("SELECT COUNT(*) FROM LookupCategories WHERE Id='Branch'"));
    }

    [Fact]
    public void OwnershipAndSettingInsertsSucceedAndOwnershipStopsAtHundredPercent()
    {
        using var db = new SyrotroDbContext();
        var owner = new Client { Name = "مالك", Mobile = "0500000001" };
        var property = new Property { Type = "سكني", City = "الرياض" };
        db.AddRange(owner, property);
        // The owner and the property are saved first so that the ownership row can use their
        // generated Ids.
        db.SaveChanges();
        db.Ownerships.Add(new Ownership { PropertyId = property.Id, ClientId = owner.Id, Percentage = 100 });
        db.Settings.Add(new Setting());
        db.SaveChanges();

        using (var check = new SyrotroDbContext())
        {
            Assert.Equal(1, check.Ownerships.Count());
            // A Setting created with no values gets a UserPassword of "1234" by the time it is
            // read back.
            Assert.Equal("1234", check.Settings.Single().UserPassword);
        }

        db.Ownerships.Add(new Ownership { PropertyId = property.Id, ClientId = owner.Id, Percentage = 1 });
        // The existing 100% plus this 1% would total 101, which the ownership trigger rejects.
        // ThrowsAny accepts whatever exception type the provider raises.
        Assert.ThrowsAny<Exception>(() => db.SaveChanges());
    }

    // خطوة الترحيل عند البدء تكتب تنبيه الوكالة التي تنتهي خلال مهلة التنبيه، ومرة واحدة فقط
    [Fact]
    public void StartMigrationWritesPowerOfAttorneyExpiryAlertOnce()
    {
        using (var db = new SyrotroDbContext())
        {
            var client = new Client { Name = "موكّل", Mobile = "0500000008" };
            db.Clients.Add(client);
            db.SaveChanges();
            db.PowersOfAttorney.AddRange(
                new PowerOfAttorney { ClientId = client.Id, PoANumber = "P-SOON", ExpiryDate = DateTime.Today.AddDays(5).ToString("yyyy-MM-dd") },
                new PowerOfAttorney { ClientId = client.Id, PoANumber = "P-LATER", ExpiryDate = DateTime.Today.AddDays(60).ToString("yyyy-MM-dd") });
            db.SaveChanges();
        }

        // Applying the migration twice on separate connections simulates two program starts.
        for (int start = 0; start < 2; start++)
        {
            using var conn = new SqliteConnection(SyrotroDbContext.GetConnectionString());
            conn.Open();
            V2SchemaMigration.Apply(conn);
        }

        // One alert in total shows that the second start added no duplicate and that P-LATER, 60
        // days out, is outside the notice window.
        Assert.Equal(1, TestDatabase.Scalar("SELECT COUNT(*) FROM DashboardAlerts"));
        Assert.Equal(1, TestDatabase.Scalar("SELECT COUNT(*) FROM DashboardAlerts WHERE AlertType = 'poa_expiry' AND Body LIKE '%P-SOON%' AND IsRead = 0"));
    }

    // قاعدة قديمة فيها سجل عميل بلا عمود CreatedAt: الترحيل عند البدء يضيفه
    [Fact]
    public void StartMigrationAddsTimelineCreatedAtToATableWithRows()
    {
        using var conn = new SqliteConnection(SyrotroDbContext.GetConnectionString());
        conn.Open();
        // Dropping the column reproduces an older schema.
        using (var drop = new SqliteCommand("ALTER TABLE ClientTimeline DROP COLUMN CreatedAt", conn)) drop.ExecuteNonQuery();
        using (var db = new SyrotroDbContext())
        {
            var client = new Client { Name = "عميل قديم", Mobile = "0500000007" };
            db.Clients.Add(client);
            db.SaveChanges();
            // A row is present, so the migration must add the column to a table that is not empty.
            db.ClientTimeline.Add(new ClientTimelineEntry { ClientId = client.Id, NoteText = "زيارة" });
            db.SaveChanges();
        }

        V2SchemaMigration.Apply(conn);

        Assert.Equal(1, TestDatabase.Scalar("SELECT COUNT(*) FROM pragma_table_info('ClientTimeline') WHERE name = 'CreatedAt'"));
    }
}

public class LicenceTests
{
    // %LOCALAPPDATA% لكل اختبار في مجلد مؤقت جديد
    public LicenceTests() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME",
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"galdatia_home_{Guid.NewGuid():N}")).FullName);

    [Fact]
    public void ValidateKeyRefusesEmptyAndWrongKeys()
    {
        var hwid = LicenseService.GetCurrentHwid();
        // Empty, whitespace and wrongly shaped keys for this machine, and any key for an empty
        // hardware id, must all be refused.
        Assert.False(LicenseService.ValidateKey(hwid, ""));
        Assert.False(LicenseService.ValidateKey(hwid, "   "));
        Assert.False(LicenseService.ValidateKey(hwid, "ABCDE-12345-ABCDE-12345-ABCDE"));
        Assert.False(LicenseService.ValidateKey("", "ABCDE"));
    }

    [Fact]
    public void MalformedAndBadlySealedCodesAreCouponErrors()
    {
        var json = Encoding.UTF8.GetBytes($"{{\"Hwid\":\"{LicenseService.GetCurrentHwid()}\",\"ExpiryUtc\":\"2099-01-01T00:00:00Z\"}}");
        // The payload carries this machine's id and a far expiry, but its seal was not made by the
        // service, so it must be rejected like the malformed strings.
        var forged = Base64Url.EncodeToString(json) + "." + Base64Url.EncodeToString(new byte[32]);

        foreach (var code in new[] { "", "not-a-code", "a.b.c", "%%%.%%%", forged })
        {
            var status = OfflineLicenseService.ApplyActivationCode(code);
            // Every bad code reports the coupon-error source and a message for the user instead of
            // throwing.
            Assert.Equal("coupon-error", status.LicenseSource);
            Assert.False(status.IsActive);
            Assert.False(string.IsNullOrWhiteSpace(status.StatusMessage));
        }
    }

    [Fact]
    public void FirstLoginStartsAnActiveThirtyDayTrial()
    {
        // 30 is the trial length, which comes back as the days remaining on a first login.
        var status = OfflineLicenseService.ResolveStatusAfterLogin(30);
        Assert.True(status.IsTrial);
        Assert.True(status.IsActive);
        Assert.False(status.IsExpired);
        Assert.False(status.DeviceTimeTampered);
        Assert.Equal(30, status.DaysRemaining);
        Assert.Equal("trial", status.LicenseSource);
    }

    [Fact]
    public void EditedLicenceRecordIsNotActive()
    {
        OfflineLicenseService.ResolveStatusAfterLogin(30);
        // The trial record is the only license.dat under the data folder, stored as payload.seal
        // in Base64Url.
        var record = Directory.GetFiles(Environment.GetEnvironmentVariable("XDG_DATA_HOME")!, "license.dat", SearchOption.AllDirectories).Single();
        var parts = File.ReadAllText(record).Split('.');
        // Only IsTrial is flipped and the original seal is kept, so the seal no longer matches the
        // payload.
        var json = Encoding.UTF8.GetString(Base64Url.DecodeFromChars(parts[0])).Replace("\"IsTrial\":true", "\"IsTrial\":false");
        File.WriteAllText(record, Base64Url.EncodeToString(Encoding.UTF8.GetBytes(json)) + "." + parts[1]);

        var status = OfflineLicenseService.ResolveStatusAfterLogin(30);
        Assert.False(status.IsActive);
        // A record that fails its check is treated as expired, not active.
        Assert.True(status.IsExpired);
    }

    [Fact]
    public void HwidIsNotEmptyWithoutWmi()
    {
        // بلا WMI تكون المعرّفات الثلاثة فارغة: لا يجوز أن تتشابه كل الأجهزة في بصمة "--"
        var hwid = HwidGenerator.GenerateHWID();
        // An MD5 digest written as hex is 32 characters.
        Assert.Equal(32, hwid.Length);
        Assert.NotEqual(Convert.ToHexString(System.Security.Cryptography.MD5.HashData("--"u8)), hwid);
        // The fingerprint must be stable between calls on the same machine.
        Assert.Equal(hwid, HwidGenerator.GenerateHWID());
    }
}

public class PermissionTests
{
    [Fact]
    public void PermHasRules()
    {
        // Null or blank permission strings grant nothing.
        Assert.False(Perm.Has(null, Perm.Clients));
        Assert.False(Perm.Has("  ", Perm.Clients));
        // admin grants any permission.
        Assert.True(Perm.Has("admin", Perm.Delete));
        // The permission string is a pipe-separated list and matching ignores case, so
        // "PROPERTIES" matches "properties".
        Assert.True(Perm.Has("clients|properties", "PROPERTIES"));
        Assert.False(Perm.Has("clients|properties", Perm.Treasury));
    }
}
