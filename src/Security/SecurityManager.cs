/*
 * Builds a machine identifier from WMI. The processor ID and the baseboard serial are joined with
 * a hyphen, hashed with SHA-256 and returned as 64 uppercase hex characters. A failed WMI lookup
 * becomes a marker string inside the hash input rather than an error, so the fixed fallback is
 * returned only if hashing itself throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using GaldaTia.Services;

namespace GaldaTia.Security
{
    public static class SecurityManager
    {
        public static string GenerateHWID()
        {
            try
            {
                // 1. Get Processor Data
                string cpuSerial = GetHardwareInfo("Win32_Processor", "ProcessorId");

                // 2. Get Motherboard Data
                string boardSerial = GetHardwareInfo("Win32_BaseBoard", "SerialNumber");

                string combined = cpuSerial + "-" + boardSerial;

                using (var sha256 = SHA256.Create())
                {
                    byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(combined));
                    var sb = new StringBuilder();
                    foreach (var b in hashBytes)
                        sb.Append(b.ToString("x2"));
                    // Each of the 32 digest bytes becomes two hex digits, giving 64 characters
                    // that are upper-cased after joining.
                    return sb.ToString().ToUpper();
                }
            }
            catch
            {
                return "DEMO-HWID-001";
            }
        }

        private static string GetHardwareInfo(string wmiClass, string wmiProperty)
        {
            try
            {
                string result = "";
                using (var searcher = new ManagementObjectSearcher("SELECT " + wmiProperty + " FROM " + wmiClass))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // The first instance with a non-null value wins; if none has one, the
                        // result stays empty and that part of the identifier is an empty string.
                        if (obj[wmiProperty] != null)
                        {
                            result = obj[wmiProperty].ToString();
                            break;
                        }
                    }
                }
                return result.Trim();
            }
            catch
            {
                return "UNKNOWN";
            }
        }

        /// <summary>
        /// Returns false on every call.
        /// </summary>
        public static bool IsDemoMode()
        {
            return false;
        }
    }
}
