/*
 * Persists a WebView page's localStorage to disk as one UTF-8 .json file per key, under a data
 * folder chosen from the Settings row. An init script, injected before pages load, synchronously
 * copies every stored key into localStorage through BridgeHostObject.GetAllData. It then wraps
 * setItem so that each localStorage write posts a "save" message carrying the key and value. Write
 * also copies a token key, and the apiKey inside an API-settings key, into the secure secret
 * store. Backups zip the whole folder, and restores swap the folder out, rolling back if
 * extraction fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Linq;
using GaldaTia.Models;
 
namespace GaldaTia.Services
{
    public class WebViewBridgeService
    {
        /// <summary>
        /// The current data folder; Reload and SetDataRoot replace it, and every read, write,
        /// backup and restore uses whatever value it holds at call time.
        /// </summary>
        private string _dataRoot;
  
        public WebViewBridgeService()
        {
            // The folder is resolved from the database once and created up front, so Read can be
            // called before any Write.
            _dataRoot = ResolveDataRoot();
            EnsureDirectory();
        }
 
        // ──────────────────────────────────────────
        // واجهة الاستدعاء من JavaScript (حساسة لحالة الأحرف)
        // ──────────────────────────────────────────
 
        /// <summary>قراءة قيمة مفتاح من مجلد بيانات الموقع</summary>
        public string Read(string key)
        {
            var path = KeyToPath(key);
            // A missing key and an unreadable file both return an empty string, so callers cannot
            // tell an absent key from an empty value.
            if (!File.Exists(path)) return string.Empty;
            try { return File.ReadAllText(path, Encoding.UTF8); }
            catch { return string.Empty; }
        }
 
        /// <summary>كتابة قيمة مفتاح إلى مجلد بيانات الموقع</summary>
        public void Write(string key, string value)
        {
            // Recreates the folder in case it was removed or the root changed since construction.
            EnsureDirectory();
            var path = KeyToPath(key);
            try
            {
                File.WriteAllText(path, value, Encoding.UTF8);
                // Mirroring happens only after the file write succeeds; if the write throws,
                // nothing is mirrored and the exception is swallowed.
                MirrorSensitiveValue(key, value);
            }
            catch { /* لا تُسقط WebView */ }

        }
 
        /// <summary>إرجاع المسار الحالي لمجلد بيانات الموقع</summary>
        public string GetDataRoot() => _dataRoot;
 
        /// <summary>
        /// تغيير المجلد المحفوظ (يُحدِّث أيضاً قاعدة البيانات)
        /// </summary>
        public void SetDataRoot(string newRoot)
        {
            // The new folder is used as given, but StoragePath1 stores its parent because
            // ResolveDataRoot later appends SyrotroData; e.g. newRoot D:\X\SyrotroData stores
            // D:\X. With no Settings row, nothing is saved.
            _dataRoot = newRoot;
            EnsureDirectory();
            // حفظ المسار في قاعدة البيانات
            try
            {
                using var db = new GaldaTia.Models.SyrotroDbContext();
                var settings = db.Settings.FirstOrDefault();
                if (settings != null)
                {
                    settings.StoragePath1 = Path.GetDirectoryName(newRoot) ?? newRoot;
                    db.SaveChanges();
                }
            }
            catch { }
        }
 
        /// <summary>إعادة تحديد مجلد بيانات الموقع من الإعدادات</summary>
        public void Reload()
        {
            // Picks up any storage-path changes made in Settings since the service was
            // constructed.
            _dataRoot = ResolveDataRoot();
            EnsureDirectory();
        }

        public string GetAllDataJson()
        {
            var data = new Dictionary<string, string>();
            // A missing folder gives an empty JSON object, which the init script parses as no
            // keys.
            if (!Directory.Exists(_dataRoot)) return "{}";
            foreach (var file in Directory.GetFiles(_dataRoot, "*.json"))
            {
                try
                {
                    // Unescapes the %XX file name back into the original key, reversing KeyToPath;
                    // e.g. "a%2Eb.json" gives the key "a.b".
                    var key = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(file));
                    var content = File.ReadAllText(file, Encoding.UTF8);
                    // Each value is the raw file text, so the result is a JSON object of strings,
                    // matching what the init script passes to localStorage.setItem; files that
                    // fail to read are skipped.
                    if (!string.IsNullOrEmpty(key)) data[key] = content;
                }
                catch { }
            }
            return JsonSerializer.Serialize(data);
        }
 
        // ──────────────────────────────────────────
        // الحصول على الكود الذي نحقنه في كل WebView
        // ──────────────────────────────────────────
 
 
        /// <summary>
        /// الكود الذي يُحقن داخل WebView قبل تحميل أي صفحة.
        /// </summary>
        public static string BuildInitScript()
        {
            // Saved keys are copied into localStorage before setItem is overridden, so these
            // restoring writes use the original setItem and are not echoed back as save messages.
            return @"
(function() {
  'use strict';
  // ── 1. تحميل البيانات المحفوظة بشكل متزامن ──────────────
  try {
    var bridge = window.chrome.webview.hostObjects.sync.syrotroBridge;
    var allDataJson = bridge.GetAllData();
    var allData = JSON.parse(allDataJson);
    Object.keys(allData).forEach(function(k) {
      try { localStorage.setItem(k, allData[k]); } catch(e) {}
    });
  } catch(e) {}

  // ── 2. اعتراض الكتابة لحفظها في الملفات ──────────────────
  try {
    var _origSet = Storage.prototype.setItem;
    Storage.prototype.setItem = function(key, value) {
      _origSet.call(this, key, value);
      try {
        if (this === window.localStorage &&
            window.chrome && window.chrome.webview &&
            typeof window.chrome.webview.postMessage === 'function') {
          window.chrome.webview.postMessage(
            JSON.stringify({ action: 'save', key: key, data: value })
          );
        }
      } catch(e) {}
    };
  } catch(e) {}
})();
";
        }

        /// <summary>حفظ نسخة احتياطية للبيانات الحالية (JSON من localStorage)</summary>
        public string CreateBackup(string zipFilePath)
        {
            try
            {
                var dir = Path.GetDirectoryName(zipFilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                // An existing archive is deleted first because ZipFile.CreateFromDirectory throws
                // if the target file already exists.
                if (File.Exists(zipFilePath)) File.Delete(zipFilePath);

                // With no data folder, an empty archive is still created, so a successful call
                // always returns a path.
                if (Directory.Exists(_dataRoot))
                    ZipFile.CreateFromDirectory(_dataRoot, zipFilePath);
                else
                    ZipFile.Open(zipFilePath, ZipArchiveMode.Create).Dispose();

                // Returns the archive path on success or an "ERROR:"-prefixed message on failure,
                // so callers check the prefix instead of catching exceptions.
                return zipFilePath;
            }
            catch (Exception ex) { return "ERROR:" + ex.Message; }
        }

        public string RestoreBackup(string zipPath)
        {
            try
            {
                if (!File.Exists(zipPath)) return "ERROR:الملف غير موجود";
                
                // The current folder is renamed aside with a tick-based suffix, so extraction
                // starts from an empty target and the old data can be put back if it fails.
                var previousDataRoot = _dataRoot + "_restore_temp_" + DateTime.Now.Ticks;
                if (Directory.Exists(_dataRoot)) Directory.Move(_dataRoot, previousDataRoot);
                
                try
                {
                    // Extraction overwrites files, and the old folder is deleted only after it
                    // succeeds; if that delete fails, the temp folder is left behind and the
                    // result is still "OK".
                    ZipFile.ExtractToDirectory(zipPath, _dataRoot, true);
                    try { Directory.Delete(previousDataRoot, true); } catch {}
                    return "OK";
                }
                catch 
                {
                    // Rollback
                    try {
                        // Rollback removes any partial extraction and moves the old folder back,
                        // then rethrows so the outer catch turns the error into an "ERROR:"
                        // string.
                        if (Directory.Exists(_dataRoot)) Directory.Delete(_dataRoot, true);
                        Directory.Move(previousDataRoot, _dataRoot);
                    } catch {}
                    throw;
                }
            }
            catch (Exception ex) { return "ERROR:" + ex.Message; }
        }

        // ──────────────────────────────────────────
        // داخلية
        // ──────────────────────────────────────────
 
        private string KeyToPath(string key)
        {
            // ترميز الأحرف غير الصالحة لاسم الملف (%XX) ليُستعاد المفتاح نفسه من اسم الملف
            var safe = Regex.Replace(key, @"[^\w\-]", m => string.Concat(Encoding.UTF8.GetBytes(m.Value).Select(b => $"%{b:X2}")));
            // Every character that is not a word character (letter, digit or underscore in any
            // script) or a hyphen becomes its UTF-8 bytes as %XX, e.g. "a.b" becomes "a%2Eb.json";
            // "%" itself is encoded too, so distinct keys map to distinct file names.
            return Path.Combine(_dataRoot, safe + ".json");
        }

        private void EnsureDirectory()
        {
            // Failures are ignored here; a later file write then throws and is swallowed by Write.
            try { Directory.CreateDirectory(_dataRoot); } catch { }
        }

        private static void MirrorSensitiveValue(string key, string value)
        {
            try
            {
                // Key matching is case-insensitive here, although file names are built from the
                // exact key.
                if (string.Equals(key, "user_token", StringComparison.OrdinalIgnoreCase))
                {
                    SecureDesktopSecretStore.SaveWebsiteAuthToken(value);
                    return;
                }

                // Every other key is ignored; for the API-settings key, the value must be a JSON
                // object with an apiKey property.
                if (!string.Equals(key, "syrotro_website_api_settings", StringComparison.OrdinalIgnoreCase))
                    return;

                if (string.IsNullOrWhiteSpace(value)) return;
                // Invalid JSON throws here and is swallowed by the catch below, so nothing is
                // saved.
                using var doc = JsonDocument.Parse(value);
                if (doc.RootElement.TryGetProperty("apiKey", out var apiKeyEl))
                {
                    // GetString throws if apiKey is not a JSON string, while a JSON null becomes
                    // an empty string that is still saved.
                    var apiKey = apiKeyEl.GetString() ?? "";
                    SecureDesktopSecretStore.SaveWebsiteAuthToken(apiKey);
                }
            }
            catch { /* إذا فشل قراءة/تشفير الرمز لا تُسقط التطبيق */ }
        }

        private static string ResolveDataRoot()
        {
            try
            {
                // Uses the first Settings row; a missing row or a database error leaves both paths
                // empty and falls through to the local application data folder.
                using var db = new GaldaTia.Models.SyrotroDbContext();
                var settings = db.Settings.FirstOrDefault();
                var path1 = settings?.StoragePath1 ?? string.Empty;
                var path2 = settings?.StoragePath2 ?? string.Empty;

                if (!string.IsNullOrWhiteSpace(path1))
                {
                    var drive1 = Path.GetPathRoot(path1);
                    // A path is used only if its drive root exists, so a removed drive makes
                    // StoragePath1 fall through to StoragePath2; the folder itself need not exist
                    // yet.
                    if (!string.IsNullOrEmpty(drive1) && Directory.Exists(drive1))
                        return Path.Combine(path1, "SyrotroData");
                }

                if (!string.IsNullOrWhiteSpace(path2))
                {
                    var drive2 = Path.GetPathRoot(path2);
                    if (!string.IsNullOrEmpty(drive2) && Directory.Exists(drive2))
                        return Path.Combine(path2, "SyrotroData");
                }
            }
            catch { }

            // مسار محايد احتياطي عند انعدام التخزين المحدد.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "GaldaTia", "SyrotroData");
        }
    }
 
    // ══════════════════════════════════════════════════════════════
    // كائن HostObject العام الذي يُحقن في WebView
    // يظهر في JavaScript كـ: window.chrome.webview.hostObjects.syrotroBridge
    // ══════════════════════════════════════════════════════════════
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BridgeHostObject
    {
        private readonly WebViewBridgeService _bridge;
        /// <summary>
        /// Holds the service instance passed in, so GetAllData reflects that instance's current
        /// data root.
        /// </summary>
        public BridgeHostObject(WebViewBridgeService bridge) { _bridge = bridge; }
 
        /// <summary>قراءة جميع المفاتيح المحفوظة للموقع</summary>
        public string GetAllData()
        {
            // Called synchronously by the init script through hostObjects.sync, which looks the
            // method up by the name GetAllData.
            return _bridge.GetAllDataJson();
        }
    }
}
