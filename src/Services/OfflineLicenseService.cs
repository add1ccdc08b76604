/*
 * Implements offline subscription licensing around a record file in
 * LocalApplicationData\GaldaTia\license.dat. The file holds base64url JSON plus a base64url
 * HMAC-SHA256 seal and is bound to the HwidGenerator fingerprint. After login, a missing file
 * starts a trial. Otherwise the seal and fingerprint are verified, a clock rollback is checked
 * against LastCheckUtc, and the check time is updated. Activation codes use the same
 * "payload.seal" form under a separate key; a valid code must match this device and not be
 * expired, and it then overwrites the record's expiry. BuildStatus turns a record into the
 * SubscriptionStatus shown to the user.
 */
using System;
using System.Buffers.Text;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Net.Http;

namespace GaldaTia.Services;

/// <summary>
/// Deserialised from an activation code with System.Text.Json default options, so property names
/// must match exactly.
/// </summary>
public sealed class ActivationCodePayload
{
    public string Hwid { get; set; } = "";
    public DateTime ExpiryUtc { get; set; }
    public DateTime IssuedAtUtc { get; set; }
    public string RenewalUrl { get; set; } = "";
    public string Note { get; set; } = "";
}

/// <summary>حالة الاشتراك كما تُحسب بعد تسجيل الدخول أو تطبيق رمز التفعيل.</summary>
public sealed class SubscriptionStatus
{
    public bool HasToken { get; set; }
    public bool IsActive { get; set; }
    public bool IsExpired { get; set; }
    public bool DeviceTimeTampered { get; set; }
    public bool IsTrial { get; set; }
    public bool UsesOfflineLicense { get; set; }
    public int DaysRemaining { get; set; }
    public string LicenseSource { get; set; } = "";
    public string ExpiryDateRaw { get; set; } = "";
    public string RenewalUrl { get; set; } = "";
    public string StatusMessage { get; set; } = "";
    public DateTime CheckedAtUtc { get; set; }
}

/// <summary>
/// الترخيص دون اتصال: سجل مختوم (HMAC) ومربوط ببصمة الجهاز في مجلد البرنامج المحلي،
/// يبدأ بفترة تجريبية ويُمدَّد برموز تفعيل يصدرها الموقع.
/// </summary>
public static class OfflineLicenseService
{
    private sealed class LicenseRecord
    {
        public string Hwid { get; set; } = "";
        public DateTime ExpiryUtc { get; set; }
        public DateTime LastCheckUtc { get; set; }
        public bool IsTrial { get; set; }
        public string Source { get; set; } = "";
        public string RenewalUrl { get; set; } = "";
    }

    /// <summary>
    /// The record and activation-code keys differ, so a seal made with one is never accepted by the
    /// other.
    /// </summary>
    private static readonly byte[] RecordSecret = Encoding.UTF8.GetBytes("SYROTRO::GaldaTia::LicenseRecord::v1");
    private static readonly byte[] CodeSecret = Encoding.UTF8.GetBytes("SYROTRO::GaldaTia::ActivationCode::v1");

    private static string RecordFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GaldaTia", "license.dat");

    /// <summary>
    /// trialDays is used only when no record file exists yet.
    /// </summary>
    public static SubscriptionStatus ResolveStatusAfterLogin(int trialDays)
    {
        var now = DateTime.UtcNow;
        var hwid = HwidGenerator.GenerateHWID();
        if (!File.Exists(RecordFile))
        {
            var trial = new LicenseRecord { Hwid = hwid, ExpiryUtc = now.AddDays(trialDays), LastCheckUtc = now, IsTrial = true, Source = "trial" };
            SaveRecord(trial);
            return BuildStatus(trial, now, false);
        }

        var record = LoadRecord();
        // A missing, unsealed, corrupt or foreign record gives an expired "invalid" status. The
        // file is not rewritten, so only ApplyActivationCode, which overwrites it, recovers the
        // license.
        if (record == null || !string.Equals(record.Hwid, hwid, StringComparison.OrdinalIgnoreCase))
        {
            return new SubscriptionStatus
            {
                IsExpired = true,
                LicenseSource = "invalid",
                StatusMessage = "سجل الترخيص على هذا الجهاز معدّل أو منقول من جهاز آخر. تواصل مع الدعم لتجديد الاشتراك.",
                HasToken = ResolveWebsiteAuthToken() != "",
                CheckedAtUtc = now
            };
        }

        // Allows 5 minutes of clock drift. Example: LastCheckUtc 10:00 and now 09:56 passes and
        // the record is updated. Now 09:54 is flagged, and the record stays unchanged until the
        // clock passes 09:55 again.
        bool tampered = now < record.LastCheckUtc.AddMinutes(-5);
        if (!tampered) { record.LastCheckUtc = now; SaveRecord(record); }
        return BuildStatus(record, now, tampered);
    }

    public static SubscriptionStatus ApplyActivationCode(string code)
    {
        var now = DateTime.UtcNow;
        // Error statuses leave IsActive and HasToken at false.
        static SubscriptionStatus Error(string message) => new()
        {
            LicenseSource = "coupon-error",
            StatusMessage = message,
            CheckedAtUtc = DateTime.UtcNow
        };

        try
        {
            // The expected form is "<base64url JSON>.<base64url seal>". Any other number of dots
            // is rejected.
            var parts = (code ?? "").Trim().Split('.');
            if (parts.Length != 2) return Error("رمز التفعيل غير صالح: صيغة غير معروفة.");
            var json = Base64Url.DecodeFromChars(parts[0]);
            var seal = Base64Url.DecodeFromChars(parts[1]);
            // FixedTimeEquals compares in time that does not depend on where bytes differ, and it
            // returns false for a seal of the wrong length.
            if (!CryptographicOperations.FixedTimeEquals(seal, HMACSHA256.HashData(CodeSecret, json)))
                return Error("رمز التفعيل غير صالح: التوقيع غير مطابق.");

            var payload = JsonSerializer.Deserialize<ActivationCodePayload>(json);
            if (payload == null || !string.Equals(payload.Hwid?.Trim(), HwidGenerator.GenerateHWID(), StringComparison.OrdinalIgnoreCase))
                return Error("رمز التفعيل صادر لجهاز آخر.");
            // The code's expiry replaces the stored one and must lie in the future.
            if (payload.ExpiryUtc <= now)
                return Error("رمز التفعيل منتهي الصلاحية.");

            var record = LoadRecord() ?? new LicenseRecord();
            record.Hwid = payload.Hwid.Trim();
            record.ExpiryUtc = payload.ExpiryUtc;
            // LastCheckUtc never moves backwards here, so an activation cannot clear an earlier
            // rollback mark.
            record.LastCheckUtc = now > record.LastCheckUtc ? now : record.LastCheckUtc;
            record.IsTrial = false;
            record.Source = "offline";
            record.RenewalUrl = payload.RenewalUrl ?? "";
            SaveRecord(record);
            return BuildStatus(record, now, false);
        }
        catch
        {
            return Error("رمز التفعيل غير صالح: تعذّرت قراءته.");
        }
    }

    /// <summary>
    /// Lookup order is the secure store, then the bridge "user_token" (trimmed of JSON quotes),
    /// then "apiKey" inside the website settings JSON. It returns "" if none of these yields a
    /// value.
    /// </summary>
    public static string ResolveWebsiteAuthToken()
    {
        var token = SecureDesktopSecretStore.LoadWebsiteAuthToken();
        if (!string.IsNullOrWhiteSpace(token)) return token.Trim();
        try
        {
            var bridge = new WebViewBridgeService();
            token = bridge.Read("user_token").Trim().Trim('"');
            if (!string.IsNullOrWhiteSpace(token)) return token;
            var raw = bridge.Read("syrotro_website_api_settings");
            if (string.IsNullOrWhiteSpace(raw)) return "";
            using var doc = JsonDocument.Parse(raw);
            if (doc.RootElement.TryGetProperty("apiKey", out var apiKey))
                return apiKey.GetString()?.Trim() ?? "";
        }
        catch { }
        return "";
    }

    private static SubscriptionStatus BuildStatus(LicenseRecord record, DateTime now, bool tampered)
    {
        // Ceiling rounds part days up. For example, 1.2 days left shows 2, and 0.5 days past
        // expiry shows 0.
        var days = (int)Math.Ceiling((record.ExpiryUtc - now).TotalDays);
        // A record with a rolled-back clock is inactive but not reported as expired.
        bool expired = record.ExpiryUtc <= now;
        string kind = record.IsTrial ? "الفترة التجريبية" : "الاشتراك";
        return new SubscriptionStatus
        {
            HasToken = ResolveWebsiteAuthToken() != "",
            IsActive = !expired && !tampered,
            IsExpired = expired,
            DeviceTimeTampered = tampered,
            IsTrial = record.IsTrial,
            UsesOfflineLicense = record.Source == "offline",
            DaysRemaining = days,
            LicenseSource = record.Source,
            ExpiryDateRaw = record.ExpiryUtc.ToString("yyyy-MM-dd"),
            RenewalUrl = record.RenewalUrl,
            StatusMessage = tampered ? "تم اكتشاف إرجاع ساعة الجهاز إلى الخلف. صحّح التاريخ والوقت ثم أعد تسجيل الدخول."
                : expired ? $"انتهت {kind} بتاريخ {record.ExpiryUtc:yyyy-MM-dd}."
                : $"{kind} سارية، متبقٍ {days} يوم (حتى {record.ExpiryUtc:yyyy-MM-dd}).",
            CheckedAtUtc = now
        };
    }

    private static LicenseRecord LoadRecord()
    {
        try
        {
            // Returns null for a missing file, a malformed one or a seal mismatch, and callers
            // treat every one of these as invalid.
            var parts = File.ReadAllText(RecordFile).Trim().Split('.');
            var json = Base64Url.DecodeFromChars(parts[0]);
            if (parts.Length != 2 || !CryptographicOperations.FixedTimeEquals(Base64Url.DecodeFromChars(parts[1]), HMACSHA256.HashData(RecordSecret, json)))
                return null;
            return JsonSerializer.Deserialize<LicenseRecord>(json);
        }
        catch { return null; }
    }

    private static void SaveRecord(LicenseRecord record)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(RecordFile)!);
        var json = JsonSerializer.SerializeToUtf8Bytes(record);
        // Overwrites the whole file each time, sealing the exact JSON bytes that are stored.
        File.WriteAllText(RecordFile, Base64Url.EncodeToString(json) + "." + Base64Url.EncodeToString(HMACSHA256.HashData(RecordSecret, json)));
    }
}
