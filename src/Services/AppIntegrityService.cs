using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using GaldaTia.Models;

namespace GaldaTia.Services;

internal sealed class IntegrityManifestEntry
{
    public string RelativePath { get; set; } = "";
    public string Sha256 { get; set; } = "";
    public long Length { get; set; }
}

internal sealed class IntegrityManifest
{
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public List<IntegrityManifestEntry> Files { get; set; } = [];
}

/// <summary>
/// Verifies the installed program files against a manifest stored per user in LocalApplicationData.
/// On the first run it records the manifest as the baseline, and later runs compare against that
/// baseline.
/// </summary>
public static class AppIntegrityService
{
    private const string ManifestFileName = "integrity.manifest";
    private const string EntropySalt = "GALDATIA_INTEGRITY_2026";

    /// <summary>
    /// Returns false only when a stored baseline differs from the current files. In that case
    /// `message` holds the Arabic notice plus at most the first 10 problems. Every other outcome
    /// returns true with an empty message, including a disabled check, a first run and an
    /// exception.
    /// </summary>
    public static bool VerifyOrInitialize(out string message)
    {
        message = "";
        if (!IsIntegrityCheckEnabled()) return true;

        try
        {
            var current = CaptureManifest();
            var baseline = ReadManifest();
            // With no manifest on disk, the current files are written as the baseline and treated
            // as valid.
            if (baseline == null)
            {
                WriteManifest(current);
                Log($"Integrity manifest created ({current.Files.Count} files).");
                return true;
            }

            var problems = Compare(baseline, current);
            if (problems.Count == 0) return true;

            Log($"Integrity check failed (manifest {GetManifestPath()}): " + string.Join("; ", problems));
            message = "تم اكتشاف تغيير في ملفات البرنامج، لذلك لن يعمل البرنامج. أعد تثبيته من المصدر الرسمي.\n\n" +
                      string.Join("\n", problems.Take(10));
            return false;
        }
        catch (Exception ex)
        {
            // تعذر قراءة/كتابة البيان (DPAPI أو صلاحيات): لا نمنع التشغيل، ونسجّل السبب
            Log("Integrity check error: " + ex.Message);
            return true;
        }
    }

    private static IntegrityManifest CaptureManifest()
    {
        var baseDir = AppDomain.CurrentDomain.BaseDirectory;
        var manifest = new IntegrityManifest();

        foreach (var filePath in EnumerateProtectedFiles(baseDir))
        {
            var fileInfo = new FileInfo(filePath);
            manifest.Files.Add(new IntegrityManifestEntry
            {
                RelativePath = Path.GetRelativePath(baseDir, filePath).Replace('\\', '/'),
                Length = fileInfo.Length,
                Sha256 = ComputeSha256(filePath)
            });
        }

        // Sorting gives the serialized manifest a stable order. Compare itself matches entries by
        // path and does not depend on this order.
        manifest.Files = manifest.Files
            .OrderBy(item => item.RelativePath, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return manifest;
    }

    /// <summary>
    /// Yields files under the base directory that have a listed extension. It skips folders and
    /// files the program or WebView2 writes at runtime, because those change between runs and would
    /// otherwise be reported as modified or unexpected.
    /// </summary>
    private static IEnumerable<string> EnumerateProtectedFiles(string baseDir)
    {
        var allowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".exe", ".dll", ".json", ".runtimeconfig.json", ".deps.json",
            ".html", ".js", ".css", ".png", ".svg", ".webp", ".ico"
        };

        foreach (var file in Directory.EnumerateFiles(baseDir, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(baseDir, file).Replace('\\', '/');
            var fileName = Path.GetFileName(file);
            var extension = Path.GetExtension(file);

            // Prefix checks apply only at the top level. The Contains checks below also catch
            // these folders when nested deeper.
            if (relative.StartsWith("WebView2UserData/", StringComparison.OrdinalIgnoreCase)) continue;
            if (relative.StartsWith("GaldaTia.exe.WebView2/", StringComparison.OrdinalIgnoreCase)) continue;
            if (relative.StartsWith("logs/", StringComparison.OrdinalIgnoreCase)) continue;
            if (fileName.Equals("config.json", StringComparison.OrdinalIgnoreCase)) continue;
            // ملفات يكتبها البرنامج نفسه بجانبه: ليست عبثاً
            if (fileName.Equals("remember.json", StringComparison.OrdinalIgnoreCase)) continue;
            if (relative.StartsWith("SYROTRO_Files/", StringComparison.OrdinalIgnoreCase)) continue;
            if (relative.StartsWith("ClientImages/", StringComparison.OrdinalIgnoreCase)) continue;
            // بيانات الواجهة وجلسة المتصفح حين يكون مسار التخزين داخل مجلد البرنامج
            if (relative.Contains("SyrotroData/", StringComparison.OrdinalIgnoreCase)) continue;
            if (relative.Contains("WebView2UserData", StringComparison.OrdinalIgnoreCase)) continue;
            if (fileName.EndsWith(".log", StringComparison.OrdinalIgnoreCase)) continue;
            if (!allowedExtensions.Contains(extension) &&
                !fileName.EndsWith(".runtimeconfig.json", StringComparison.OrdinalIgnoreCase) &&
                !fileName.EndsWith(".deps.json", StringComparison.OrdinalIgnoreCase)) continue;

            yield return file;
        }
    }

    /// <summary>
    /// Path keys are matched case-insensitively. The hash comparison also ignores case, so hex
    /// written with either letter case compares equal.
    /// </summary>
    private static List<string> Compare(IntegrityManifest baseline, IntegrityManifest current)
    {
        var problems = new List<string>();
        var baselineMap = baseline.Files.ToDictionary(item => item.RelativePath, StringComparer.OrdinalIgnoreCase);
        var currentMap = current.Files.ToDictionary(item => item.RelativePath, StringComparer.OrdinalIgnoreCase);

        foreach (var (path, entry) in baselineMap)
        {
            if (!currentMap.TryGetValue(path, out var currentEntry))
            {
                problems.Add($"Missing file: {path}");
                continue;
            }

            if (entry.Length != currentEntry.Length || !string.Equals(entry.Sha256, currentEntry.Sha256, StringComparison.OrdinalIgnoreCase))
                problems.Add($"Modified file: {path}");
        }

        // Files present now but absent from the baseline are reported too, so newly added DLLs or
        // scripts fail the check.
        foreach (var extra in currentMap.Keys.Except(baselineMap.Keys, StringComparer.OrdinalIgnoreCase))
            problems.Add($"Unexpected file: {extra}");

        return problems;
    }

    private static IntegrityManifest? ReadManifest()
    {
        var path = GetManifestPath();
        if (!File.Exists(path))
            return null;

        var bytes = File.ReadAllBytes(path);
        // Decryption must use the same entropy and CurrentUser scope as WriteManifest. If the
        // machine or user name changes, Unprotect throws, and VerifyOrInitialize returns true.
        var unprotected = System.Security.Cryptography.ProtectedData.Unprotect(bytes, GetEntropy(), DataProtectionScope.CurrentUser);
        return JsonSerializer.Deserialize<IntegrityManifest>(unprotected);
    }

    private static void WriteManifest(IntegrityManifest manifest)
    {
        var path = GetManifestPath();
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var json = JsonSerializer.SerializeToUtf8Bytes(manifest);
        var protectedBytes = System.Security.Cryptography.ProtectedData.Protect(json, GetEntropy(), DataProtectionScope.CurrentUser);
        File.WriteAllBytes(path, protectedBytes);
    }

    private static string ComputeSha256(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        var hash = SHA256.HashData(stream);
        return Convert.ToHexString(hash);
    }

    private static string GetManifestPath() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GaldaTia", "Security", ManifestFileName);

    /// <summary>
    /// Defaults to enabled whenever the setting cannot be read: missing database, empty value,
    /// unrecognized type or any exception. Only an explicit 0 or "false" disables the check.
    /// </summary>
    private static bool IsIntegrityCheckEnabled()
    {
        try
        {
            var dbPath = SyrotroDbContext.ResolveDatabasePath();
            if (!File.Exists(dbPath)) return true;

            using var conn = new SqliteConnection($"Data Source={dbPath}");
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT EnableIntegrityChecks FROM Settings ORDER BY Id LIMIT 1";
            var val = cmd.ExecuteScalar();
            if (val == null || val == System.DBNull.Value) return true;
            // SQLite returns INTEGER columns as long, so this branch normally handles stored
            // flags.
            if (val is long lv) return lv != 0;
            if (val is int iv) return iv != 0;
            if (bool.TryParse(val.ToString(), out var bv)) return bv;
            return true; // Default to enabled for safety
        }
        catch
        {
            return true; // Fallback to checking if error occurs
        }
    }

    /// <summary>
    /// Mixes machine and user name into the DPAPI entropy, which ties the manifest to this account
    /// on this machine.
    /// </summary>
    private static byte[] GetEntropy() =>
        Encoding.UTF8.GetBytes($"{EntropySalt}{Environment.MachineName}{Environment.UserName}");

    /// <summary>
    /// Logging failures are swallowed so that a log write cannot change the verification result.
    /// </summary>
    private static void Log(string message)
    {
        try
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GaldaTia");
            Directory.CreateDirectory(dir);
            File.AppendAllText(
                Path.Combine(dir, "security.log"),
                $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}");
        }
        catch { }
    }
}
