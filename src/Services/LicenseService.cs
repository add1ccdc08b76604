using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GaldaTia.Services;

/// <summary>
/// مفتاح الترخيص: بصمة مختومة ببصمة الجهاز (HMAC-SHA256 بسرّ البرنامج).
/// </summary>
public static class LicenseService
{
    private static readonly byte[] Secret = Encoding.UTF8.GetBytes("SYROTRO::GaldaTia::LicenseKey::v1");

    public static string GetCurrentHwid() => HwidGenerator.GenerateHWID();

    /// <summary>يُستدعى مع كل ضغطة مفتاح في مولّد المفاتيح، لذا لا يرمي استثناءً.</summary>
    public static string GenerateKeyForHwid(string hwid)
    {
        var normalized = (hwid ?? "").Trim().ToUpperInvariant();
        // This takes the first 25 hex characters of the HMAC, uppercase. The same id is trimmed
        // and upper-cased first, so case and surrounding spaces do not change the key.
        var hex = Convert.ToHexString(HMACSHA256.HashData(Secret, Encoding.UTF8.GetBytes(normalized)))[..25];
        // The key is grouped as five blocks of five joined by dashes.
        return string.Join("-", Enumerable.Range(0, 5).Select(i => hex.Substring(i * 5, 5)));
    }

    public static bool ValidateKey(string hwid, string key)
    {
        if (string.IsNullOrWhiteSpace(hwid) || string.IsNullOrWhiteSpace(key)) return false;
        // Dashes, whitespace and case are ignored on both sides. FixedTimeEquals returns false
        // when the lengths differ.
        static string Clean(string s) => new string(s.Where(c => c != '-' && !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
        return CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(Clean(key)), Encoding.UTF8.GetBytes(Clean(GenerateKeyForHwid(hwid))));
    }
}
