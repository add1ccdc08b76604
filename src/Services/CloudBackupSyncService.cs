/*
 * Builds zip backups of the SQLite database, the app's data-root files and a metadata entry, and
 * optionally uploads them to a configured URL. Start runs a background loop that calls
 * RunCycleAsync every five minutes. Each cycle reads the first settings row and packages only when
 * the configured interval has elapsed, writing into a pending folder. It then uploads whatever is
 * pending, moving each accepted zip to an uploaded folder and leaving rejected ones for the next
 * cycle. The manual backup writes straight to a chosen folder and does not take the cycle lock.
 */
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using GaldaTia.Models;
using Microsoft.Data.Sqlite;

namespace GaldaTia.Services;

public static class CloudBackupSyncService
{
    /// <summary>
    /// Lets only one cycle run at a time: a cycle that finds it held skips its turn instead of
    /// queueing behind it.
    /// </summary>
    private static readonly SemaphoreSlim CycleLock = new(1, 1);
    private static bool _started;
    /// <summary>
    /// Starts at MinValue, so the first cycle after launch always packages.
    /// </summary>
    private static DateTime _lastPackageUtc = DateTime.MinValue;

    public static void Start()
    {
        // Makes repeated calls to Start no-ops within the process, so only one background loop is
        // launched.
        if (_started)
        {
            return;
        }

        _started = true;
        _ = Task.Run(async () =>
        {
            while (true)
            {
                // Any cycle failure is logged and the loop continues, so one bad cycle does not
                // stop later backups.
                try
                {
                    await RunCycleAsync();
                }
                catch (Exception ex)
                {
                    Log("Cycle error: " + ex.Message);
                }
                await Task.Delay(TimeSpan.FromMinutes(5));
            }
        });
    }

    public static string CreateManualBackupToFolder(string targetFolder)
    {
        if (string.IsNullOrWhiteSpace(targetFolder))
        {
            throw new InvalidOperationException("Backup target folder is not configured.");
        }

        Directory.CreateDirectory(targetFolder);
        // The name uses local time to the second, so two backups in the same second into the same
        // folder share a name, and CreatePackage replaces the earlier one.
        var zipPath = Path.Combine(targetFolder, $"SyrotroBackup_{DateTime.Now:yyyyMMdd_HHmmss}.zip");
        try { CreatePackage(zipPath); }
        catch { File.Delete(zipPath); throw; } // لا تبقى حزمة ناقصة كأنها نسخة سليمة
        return zipPath;
    }

    private static async Task RunCycleAsync()
    {
        // A zero timeout makes this a non-blocking check; the lock is released in the finally
        // below.
        if (!await CycleLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            using var db = new SyrotroDbContext();
            var settings = db.Settings.FirstOrDefault();
            if (settings is null)
            {
                return;
            }

            var cloudEnabled = settings.EnableCloudBackup && !string.IsNullOrWhiteSpace(settings.CloudBackupUploadUrl);
            // A zero or negative setting falls back to 30 minutes; for example, with 30 and the
            // last package 20 minutes ago, no package is built but pending uploads are still
            // retried.
            var intervalMinutes = settings.CloudBackupIntervalMinutes <= 0 ? 30 : settings.CloudBackupIntervalMinutes;
            var shouldPackage = DateTime.UtcNow - _lastPackageUtc >= TimeSpan.FromMinutes(intervalMinutes);
            if (shouldPackage)
            {
                var pendingDir = GetPendingDirectory();
                var queuedZip = Path.Combine(pendingDir, $"SyrotroBackup_{DateTime.UtcNow:yyyyMMdd_HHmmss}.zip");
                try { CreatePackage(queuedZip); }
                catch { File.Delete(queuedZip); throw; } // حزمة ناقصة لا تُرفع
                // Set only after a successful package, so a failed build is attempted again on the
                // next five-minute tick.
                _lastPackageUtc = DateTime.UtcNow;

                if (!string.IsNullOrWhiteSpace(settings.AutoBackupPath))
                {
                    Directory.CreateDirectory(settings.AutoBackupPath);
                    // The local copy is written before the pending file may be deleted below, and
                    // it replaces any same-named file.
                    File.Copy(queuedZip, Path.Combine(settings.AutoBackupPath, Path.GetFileName(queuedZip)), overwrite: true);
                }
                // بلا رفع سحابي لا ينتظر الحزمة أحد: لا تتراكم في مجلد الانتظار
                if (!cloudEnabled) File.Delete(queuedZip);
            }

            if (cloudEnabled)
            {
                await UploadPendingPackagesAsync(settings.CloudBackupUploadUrl.Trim());
            }
        }
        finally
        {
            CycleLock.Release();
        }
    }

    private static async Task UploadPendingPackagesAsync(string uploadUrl)
    {
        // Names share one prefix and a yyyyMMdd_HHmmss stamp, so ordering by path uploads the
        // oldest package first.
        var pendingFiles = Directory.Exists(GetPendingDirectory())
            ? Directory.GetFiles(GetPendingDirectory(), "*.zip").OrderBy(path => path).ToArray()
            : Array.Empty<string>();

        if (pendingFiles.Length == 0)
        {
            return;
        }

        var authToken = OfflineLicenseService.ResolveWebsiteAuthToken();
        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        foreach (var zipPath in pendingFiles)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, uploadUrl);
                if (!string.IsNullOrWhiteSpace(authToken))
                {
                    request.Headers.Add("X-API-Key", authToken);
                }

                using var form = new MultipartFormDataContent();
                // FileShare.Delete lets other code delete or move the file while this upload
                // stream is open.
                using var fileStream = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
                using var fileContent = new StreamContent(fileStream);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                form.Add(fileContent, "backupFile", Path.GetFileName(zipPath));
                // This timestamp records the upload attempt, not when the package was built; "O"
                // gives the round-trip ISO 8601 form.
                form.Add(new StringContent(DateTime.UtcNow.ToString("O"), Encoding.UTF8), "createdAtUtc");
                request.Content = form;

                using var response = await client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    Log($"Upload failed for {Path.GetFileName(zipPath)}: {(int)response.StatusCode}");
                    // A rejected package stays in the pending folder, so it is sent again on the
                    // next cycle.
                    continue;
                }

                Directory.CreateDirectory(GetUploadedDirectory());
                var archivedPath = Path.Combine(GetUploadedDirectory(), Path.GetFileName(zipPath));
                // An older archived copy with the same name is replaced, because File.Move here
                // does not overwrite.
                if (File.Exists(archivedPath))
                {
                    File.Delete(archivedPath);
                }

                File.Move(zipPath, archivedPath);
            }
            catch (Exception ex)
            {
                Log("Upload exception for " + Path.GetFileName(zipPath) + ": " + ex.Message);
            }
        }
    }

    private static void CreatePackage(string zipPath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(zipPath)!);
        // A leftover file at this path is removed so the archive starts empty.
        if (File.Exists(zipPath))
        {
            File.Delete(zipPath);
        }

        var dbPath = SyrotroDbContext.ResolveDatabasePath();
        var dataRoot = new WebViewBridgeService().GetDataRoot();

        using var fileStream = File.Create(zipPath);
        using var archive = new ZipArchive(fileStream, ZipArchiveMode.Create);

        if (File.Exists(dbPath))
        {
            // نسخة متسقة من القاعدة كلها عبر SQLite نفسها (مع ما في ملف WAL، ودون تعارض مع الاتصالات المفتوحة)
            var dbCopy = Path.Combine(Path.GetTempPath(), $"SyrotroBackup_{Guid.NewGuid():N}.sqlite");
            try
            {
                // The backup API copies a consistent snapshot of the live database into the temp
                // file. The copy connection turns off pooling so no pooled handle keeps that file
                // open when finally deletes it.
                using (var source = new SqliteConnection(SyrotroDbContext.GetConnectionString()))
                using (var copy = new SqliteConnection($"Data Source={dbCopy};Pooling=False"))
                {
                    source.Open();
                    source.BackupDatabase(copy);
                }
                archive.CreateEntryFromFile(dbCopy, "database/" + Path.GetFileName(dbPath), CompressionLevel.Optimal);
            }
            finally { File.Delete(dbCopy); }
        }

        if (Directory.Exists(dataRoot))
        {
            foreach (var file in Directory.GetFiles(dataRoot, "*", SearchOption.AllDirectories))
            {
                // Entry names use forward slashes so the archive keeps the same folder layout on
                // any platform.
                var relative = Path.GetRelativePath(dataRoot, file).Replace('\\', '/');
                archive.CreateEntryFromFile(file, "SyrotroData/" + relative, CompressionLevel.Optimal);
            }
        }

        var metadata = new
        {
            CreatedAtUtc = DateTime.UtcNow,
            Machine = Environment.MachineName,
            DatabaseFileName = Path.GetFileName(dbPath),
            DataRoot = dataRoot
        };

        // The using declarations are disposed in reverse order. The writer flushes the metadata
        // into its entry first, and then the archive writes its directory before the file stream
        // closes.
        var metadataEntry = archive.CreateEntry("metadata.json", CompressionLevel.Optimal);
        using var metadataStream = metadataEntry.Open();
        using var writer = new StreamWriter(metadataStream, Encoding.UTF8);
        writer.Write(JsonSerializer.Serialize(metadata));
    }

    private static string GetPendingDirectory()
        => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "GaldaTia",
            "CloudSync",
            "pending");

    private static string GetUploadedDirectory()
        => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "GaldaTia",
            "CloudSync",
            "uploaded");

    /// <summary>
    /// Logging failures are swallowed so a log write can never break a cycle or an upload.
    /// </summary>
    private static void Log(string message)
    {
        try
        {
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "GaldaTia");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "cloud-sync.log"), $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}");
        }
        catch
        {
        }
    }
}
