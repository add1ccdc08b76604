using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using GaldaTia.Models;
using GaldaTia.Services;
using Microsoft.Data.Sqlite;
using Xunit;

namespace GaldaTia.Tests;

/// <summary>الموقع داخل الاختبار: HttpListener على 127.0.0.1 بمنفذ حر، يحفظ كل طلب ويجيب بالدالة المعطاة.</summary>
public sealed class LoopbackSite : IDisposable
{
    /// <summary>
    /// Dispose closes this listener, which makes the pending GetContextAsync throw and ends the
    /// request loop.
    /// </summary>
    private readonly HttpListener _listener = new();
    public string BaseUrl { get; }
    /// <summary>
    /// The request loop runs on a pool thread and adds to this list under a lock on the list
    /// itself. The tests read it after awaiting the calls that caused the requests.
    /// </summary>
    public List<(string Method, string Path, string ApiKey, string Body)> Requests { get; } = new();

    public LoopbackSite(Func<HttpListenerRequest, (int Status, string Json)> answer)
    {
        // Binding to port 0 lets the OS pick a free port. The probe is stopped straight away so
        // that HttpListener can take the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        // HttpListener prefixes must end with a slash, so the root prefix accepts every path on
        // this port.
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        // The loop task is discarded on purpose and stops on its own once the listener closes.
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // Closing the listener faults the pending wait, and returning here is the loop's
                // only exit.
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                // Latin1 maps every byte to one char, so a multipart body that contains binary zip
                // data still reads without loss. Tests can then search it for the ASCII form-field
                // headers.
                var body = new StreamReader(ctx.Request.InputStream, Encoding.Latin1).ReadToEnd();
                // If the X-API-Key header is absent, the indexer returns null and the entry
                // records null.
                lock (Requests) Requests.Add((ctx.Request.HttpMethod, ctx.Request.Url!.AbsolutePath, ctx.Request.Headers["X-API-Key"], body));
                var (status, json) = answer(ctx.Request);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes(json));
                // Closing the response sends the status, headers and body to the client.
                ctx.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}

public class PortalTests
{
    private readonly string _home;
    private readonly string _dbPath;

    // %LOCALAPPDATA% (ومعه مجلد بيانات الواجهة ومجلدات CloudSync) في مجلد مؤقت جديد، وقاعدة جديدة
    public PortalTests()
    {
        // xUnit builds a new class instance for each test, so each test gets its own home folder.
        _home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"galdatia_home_{Guid.NewGuid():N}")).FullName;
        // On Unix, .NET resolves the local application data folder from XDG_DATA_HOME, so the
        // bridge data root moves under _home, as the first test asserts.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _home);
        // This also rewrites config.json, so the app's context opens the new database file.
        _dbPath = TestDatabase.CreateStarted();
    }

    /// <summary>
    /// The anonymous object serializes to an object with properties baseUrl and apiKey under this
    /// bridge key.
    /// </summary>
    private static void PointAtSite(string baseUrl, string apiKey) =>
        new WebViewBridgeService().Write("syrotro_website_api_settings", JsonSerializer.Serialize(new { baseUrl, apiKey }));

    /// <summary>
    /// Polls up to 150 times at 100 ms intervals, about 15 seconds. A timeout returns without
    /// error, so the assertions that follow are what report the failure.
    /// </summary>
    private static async Task WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 150 && !condition(); i++) await Task.Delay(100);
    }

    [Fact]
    public void BridgeKeepsKeysAndRestoresABackup()
    {
        var bridge = new WebViewBridgeService();
        Assert.Equal(Path.Combine(_home, "GaldaTia", "SyrotroData"), bridge.GetDataRoot());
        bridge.Write("office_name", "مكتب الأمل");
        // The dot and colon in this key check that keys which are not plain identifiers survive
        // the round trip through GetAllData.
        bridge.Write("portal.theme:v2", "dark");
        // Reading through a new service instance proves the value was persisted, not only held in
        // memory.
        Assert.Equal("مكتب الأمل", new WebViewBridgeService().Read("office_name"));
        var all = JsonSerializer.Deserialize<Dictionary<string, string>>(new BridgeHostObject(bridge).GetAllData());
        Assert.Equal("مكتب الأمل", all["office_name"]);
        Assert.Equal("dark", all["portal.theme:v2"]);

        var zip = Path.Combine(_home, "backup", "portal.zip");
        Assert.Equal(zip, bridge.CreateBackup(zip));
        bridge.Write("office_name", "تغيّر");
        bridge.Write("later_key", "x");

        // A restore replaces the whole store: the value changed after the backup reverts, and the
        // key added later disappears. Read returns an empty string for a missing key.
        Assert.Equal("OK", bridge.RestoreBackup(zip));
        Assert.Equal("مكتب الأمل", bridge.Read("office_name"));
        Assert.Equal("", bridge.Read("later_key"));
        // A missing archive gives an "ERROR:" string instead of an exception, and the next line
        // checks that the store is left untouched.
        Assert.StartsWith("ERROR:", bridge.RestoreBackup(Path.Combine(_home, "missing.zip")));
        Assert.Equal("مكتب الأمل", bridge.Read("office_name"));
    }

    [Fact]
    public async Task BannerIsFetchedWithTheBridgeTokenAndRefusedOn401()
    {
        // The stub returns 401 for any key other than key-1, the banner JSON on the placement
        // path, and an empty object on every other path.
        using var site = new LoopbackSite(req =>
            req.Headers["X-API-Key"] != "key-1" ? (401, "{}")
            : req.Url!.AbsolutePath == "/api/desktop/ads/placement/desktop_portal_bottom_banner"
                ? (200, """{"ad":{"id":7,"title":"عرض الشهر","linkUrl":"https://offers.test/7"}}""")
                : (200, "{}"));
        PointAtSite(site.BaseUrl, "key-1");

        var banner = await DesktopAdService.GetBottomBannerAsync();
        Assert.Equal(7, banner.Id);
        Assert.Equal("عرض الشهر", banner.Title);
        // The JSON's linkUrl arrives as TargetUrl on the banner.
        Assert.Equal("https://offers.test/7", banner.TargetUrl);

        await DesktopAdService.RecordAdViewAsync(banner.Id);
        await DesktopAdService.RecordAdClickAsync(banner.Id);
        Assert.Contains(site.Requests, r => r.Method == "POST" && r.Path == "/api/desktop/ads/7/view" && r.ApiKey == "key-1");
        Assert.Contains(site.Requests, r => r.Method == "POST" && r.Path == "/api/desktop/ads/7/click" && r.ApiKey == "key-1");

        // After the key changes, the stub answers 401, and the service reports this as a null
        // banner rather than throwing.
        PointAtSite(site.BaseUrl, "revoked-key");
        Assert.Null(await DesktopAdService.GetBottomBannerAsync());
    }

    [Fact]
    public void BackupPackageHoldsDatabaseBridgeDataAndMetadata()
    {
        // The bridge key "clients" is stored as clients.json under the data root. The archive
        // check and the locked-file step below both depend on this.
        new WebViewBridgeService().Write("clients", "[]");
        using (var db = new SyrotroDbContext())
        {
            db.Settings.Add(new Setting { OfficeName = "مكتب النسخة" });
            db.SaveChanges();
        }

        var zip = CloudBackupSyncService.CreateManualBackupToFolder(Path.Combine(_home, "backups"));

        using var archive = ZipFile.OpenRead(zip);
        var names = archive.Entries.Select(e => e.FullName).ToList();
        Assert.Contains("database/" + Path.GetFileName(_dbPath), names);
        Assert.Contains("SyrotroData/clients.json", names);
        using var metadata = JsonDocument.Parse(archive.GetEntry("metadata.json")!.Open());
        Assert.Equal(Path.GetFileName(_dbPath), metadata.RootElement.GetProperty("DatabaseFileName").GetString());
        var copy = Path.Combine(_home, "copy.sqlite");
        archive.GetEntry("database/" + Path.GetFileName(_dbPath))!.ExtractToFile(copy);
        // Pooling=False keeps the pooled connection from holding the extracted copy open after the
        // block.
        using (var conn = new SqliteConnection($"Data Source={copy};Pooling=False"))
        {
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM Settings WHERE OfficeName = 'مكتب النسخة'";
            Assert.Equal(1L, cmd.ExecuteScalar());
        }
        // An empty target folder is refused with InvalidOperationException before any work is
        // done.
        Assert.Throws<InvalidOperationException>(() => CloudBackupSyncService.CreateManualBackupToFolder(""));

        // ملف بيانات مقفل: لا تبقى في المجلد حزمة ناقصة
        var failed = Path.Combine(_home, "failed");
        // FileShare.None makes every other open of clients.json fail, so copying bridge data
        // raises an IOException mid-package.
        using (File.Open(Path.Combine(new WebViewBridgeService().GetDataRoot(), "clients.json"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            Assert.ThrowsAny<IOException>(() => CloudBackupSyncService.CreateManualBackupToFolder(failed));
        // GetFiles would throw if the folder did not exist, so this asserts that the folder was
        // created and that the partial zip was removed.
        Assert.Empty(Directory.GetFiles(failed));
    }

    // دورة النسخ بلا رفع سحابي: النسخة في مجلد النسخ التلقائي، ولا شيء يبقى في مجلد الانتظار (ولا حزمة ناقصة)
    [Fact]
    public async Task CycleWithoutCloudBackupLeavesNothingPending()
    {
        var autoFolder = Path.Combine(_home, "auto");
        using (var db = new SyrotroDbContext())
        {
            // AutoBackupPath tells the cycle where to keep its local copy of each package.
            db.Settings.Add(new Setting { AutoBackupPath = autoFolder });
            db.SaveChanges();
        }
        var pending = Path.Combine(_home, "GaldaTia", "CloudSync", "pending");
        var locked = Path.Combine(new WebViewBridgeService().GetDataRoot(), "clients.json");
        // The file must exist before it can be locked below.
        File.WriteAllText(locked, "[]");
        // الدورة التي يشغّلها Start كل خمس دقائق، كأنها أول دورة
        var lastPackage = typeof(CloudBackupSyncService).GetField("_lastPackageUtc", BindingFlags.NonPublic | BindingFlags.Static)!;
        async Task RunCycle()
        {
            // Setting the timestamp to MinValue before each run makes every call package again, as
            // a first cycle would.
            lastPackage.SetValue(null, DateTime.MinValue);
            // The private RunCycleAsync is invoked and its Task is awaited, so exceptions from the
            // cycle reach the assertion instead of being lost.
            await (Task)typeof(CloudBackupSyncService).GetMethod("RunCycleAsync", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;
        }

        using (File.Open(locked, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            await Assert.ThrowsAnyAsync<IOException>(RunCycle);
        // A failed cycle must not leave a half-written package waiting for upload.
        Assert.Empty(Directory.GetFiles(pending));

        await RunCycle();
        lastPackage.SetValue(null, DateTime.MinValue); // ودورة Start الأولى في اختبار الرفع تحزم من جديد
        Assert.Single(Directory.GetFiles(autoFolder, "*.zip"));
        // Cloud backup is not enabled here, so the package lands only in the auto folder and the
        // pending folder stays empty.
        Assert.Empty(Directory.GetFiles(pending));
    }

    [Fact]
    public async Task UploadCycleMovesThePackageFromPendingToUploaded()
    {
        // Every path answers 200, so the upload always succeeds.
        using var site = new LoopbackSite(_ => (200, "{}"));
        PointAtSite(site.BaseUrl, "key-1");
        using (var db = new SyrotroDbContext())
        {
            db.Settings.Add(new Setting { EnableCloudBackup = true, CloudBackupUploadUrl = site.BaseUrl + "/api/desktop/backups/upload" });
            db.SaveChanges();
        }
        var uploaded = Path.Combine(_home, "GaldaTia", "CloudSync", "uploaded");

        // Start runs the cycle in the background, so the test polls the uploaded folder instead of
        // awaiting.
        CloudBackupSyncService.Start();
        await WaitFor(() => Directory.Exists(uploaded) && Directory.GetFiles(uploaded, "*.zip").Length > 0);

        var zip = Assert.Single(Directory.GetFiles(uploaded, "*.zip"));
        Assert.Empty(Directory.GetFiles(Path.Combine(_home, "GaldaTia", "CloudSync", "pending")));
        // Exactly one request means the cycle made only the upload call.
        var upload = Assert.Single(site.Requests);
        Assert.Equal(("POST", "/api/desktop/backups/upload", "key-1"), (upload.Method, upload.Path, upload.ApiKey));
        // The multipart body names the file part backupFile and carries the package's own file
        // name. The assertion expects these parameters without quotes.
        Assert.Contains("name=backupFile; filename=" + Path.GetFileName(zip), upload.Body);
        Assert.Contains("name=createdAtUtc", upload.Body);
    }

    [Fact]
    public async Task SweepsWriteAlertsForPowersOfAttorneyAndOverdueCheques()
    {
        // The dates are stored as yyyy-MM-dd strings, so the seed data uses the same format
        // relative to today.
        string Day(int offset) => DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd");
        using (var db = new SyrotroDbContext())
        {
            var client = new Client { Name = "موكّل", Mobile = "0500000009" };
            db.Clients.Add(client);
            db.SaveChanges();
            // The powers of attorney expired 3 days ago, expire in 5 days and expire in 60 days.
            // The test expects alerts for only the first two.
            db.PowersOfAttorney.AddRange(
                new PowerOfAttorney { ClientId = client.Id, PoANumber = "P-EXPIRED", ExpiryDate = Day(-3) },
                new PowerOfAttorney { ClientId = client.Id, PoANumber = "P-SOON", ExpiryDate = Day(5) },
                new PowerOfAttorney { ClientId = client.Id, PoANumber = "P-LATER", ExpiryDate = Day(60) });
            // There is one cheque due yesterday and still open, one due yesterday but Cleared, and
            // one due tomorrow. Only the first should raise an overdue alert.
            db.PostDatedChecks.AddRange(
                new PostDatedCheck { CheckNumber = "C-OVERDUE", DueDate = Day(-1) },
                new PostDatedCheck { CheckNumber = "C-CLEARED", DueDate = Day(-1), Status = "Cleared" },
                new PostDatedCheck { CheckNumber = "C-FUTURE", DueDate = Day(1) });
            db.SaveChanges();
        }

        // The WhatsApp background service runs the sweeps. It is stopped once three alerts exist
        // so that no later sweep adds rows before the count is checked.
        BackgroundServices.StartWhatsAppService();
        await WaitFor(() => TestDatabase.Scalar("SELECT COUNT(*) FROM DashboardAlerts") >= 3);
        BackgroundServices.StopWhatsAppService();

        using var check = new SyrotroDbContext();
        var alerts = check.DashboardAlerts.OrderBy(a => a.Id).Select(a => new { a.AlertType, a.Title }).ToList();
        // An exact count of 3 shows that P-LATER, C-CLEARED and C-FUTURE produced no alerts.
        Assert.Equal(3, alerts.Count);
        Assert.Contains(alerts, a => a.AlertType == "poa_expired" && a.Title.Contains("P-EXPIRED"));
        Assert.Contains(alerts, a => a.AlertType == "poa_expiry" && a.Title.Contains("P-SOON"));
        Assert.Contains(alerts, a => a.AlertType == "check_overdue" && a.Title.Contains("C-OVERDUE"));
        // Besides alerting, the sweep marks the expired power of attorney as expired.
        Assert.True(check.PowersOfAttorney.Single(p => p.PoANumber == "P-EXPIRED").IsExpired);
    }
}
