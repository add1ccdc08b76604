using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GaldaTia.Services;

/// <summary>
/// حفظ رمز الموقع مشفّراً بـ DPAPI للمستخدم الحالي في مجلد البرنامج المحلي.
/// </summary>
public static class SecureDesktopSecretStore
{
    private static string TokenFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GaldaTia", "website_token.dat");

    public static void SaveWebsiteAuthToken(string token)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                if (File.Exists(TokenFile)) File.Delete(TokenFile);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(TokenFile)!);
            var enc = ProtectedData.Protect(Encoding.UTF8.GetBytes(token.Trim()), null, DataProtectionScope.CurrentUser);
            File.WriteAllBytes(TokenFile, enc);
        }
        catch { /* DPAPI غير متاح: لا نُسقط البرنامج */ }
    }

    public static string LoadWebsiteAuthToken()
    {
        try
        {
            if (!File.Exists(TokenFile)) return "";
            var dec = ProtectedData.Unprotect(File.ReadAllBytes(TokenFile), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(dec);
        }
        catch { return ""; }
    }
}
