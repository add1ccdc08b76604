/*
 * Builds a machine fingerprint from the WMI processor id, baseboard serial and disk-drive serial.
 * The three values are joined with dashes and hashed with MD5 into 32 uppercase hex characters. If
 * all three are empty or anything throws, it hashes the machine name plus the user name instead,
 * so that value differs between user accounts. OfflineLicenseService compares this string against
 * the license record and activation codes, so any change to its inputs or format invalidates
 * existing licenses.
 */
using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace GaldaTia.Services;

public static class HwidGenerator
{
    public static string GenerateHWID()
    {
        try
        {
            string cpuId = GetIdentifier("Win32_Processor", "ProcessorId");
            string motherboardId = GetIdentifier("Win32_BaseBoard", "SerialNumber");
            string diskId = GetIdentifier("Win32_DiskDrive", "SerialNumber");
            if (cpuId == "" && motherboardId == "" && diskId == "")
                throw new PlatformNotSupportedException(); // WMI غير متاح: ننتقل إلى البديل أدناه

            string systemIdentity = $"{cpuId}-{motherboardId}-{diskId}";
            
            return CreateMD5(systemIdentity).ToUpper();
        }
        catch
        {
            // Fallback in case WMI queries are restricted
            return CreateMD5(Environment.MachineName + Environment.UserName).ToUpper();
        }
    }

    private static string GetIdentifier(string wmiClass, string wmiProperty)
    {
        string result = "";
        try
        {
            // Takes the first WMI instance with a non-null value. On a query failure the exception
            // is swallowed and the result is "".
            using var searcher = new ManagementObjectSearcher("SELECT " + wmiProperty + " FROM " + wmiClass);
            foreach (ManagementBaseObject obj in searcher.Get())
            {
                if (obj[wmiProperty] != null)
                {
                    result = obj[wmiProperty].ToString()!;
                    break;
                }
            }
        }
        catch { }
        return result.Trim();
    }

    private static string CreateMD5(string input)
    {
        using (var md5 = MD5.Create())
        {
            // ASCII encoding turns each non-ASCII character into '?', so different non-ASCII names
            // can hash the same.
            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] hashBytes = md5.ComputeHash(inputBytes);

            var sb = new StringBuilder();
            foreach (byte b in hashBytes)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
