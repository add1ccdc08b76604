/*
 * Hosts a web interface inside a WPF window through WebView2 and connects it to native storage,
 * licensing, backup, scanner and ad services. On load the window fills the work area, creates the
 * WebView2 environment in a user data folder chosen from saved settings, and then navigates to a
 * bundled index.html through a virtual host mapping, or to the caller's URL when that file is
 * missing. The page calls the host by posting JSON strings whose "action" field picks a handler.
 * Handlers that answer queue work on the dispatcher and call window.__syrotroBridgeReply with the
 * page's requestId. A bottom ad banner is fetched once the page is set up and again on a 15-minute
 * timer. The toolbar also copies localStorage to and from the clipboard, and the custom title bar
 * handles moving, minimizing and resizing. EnsureWebViewReady must finish before CoreWebView2 is
 * used, and _eventsHooked stops its handlers from being attached twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GaldaTia.Services;
using GaldaTia.Models;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;

namespace GaldaTia.Views
{
    public partial class SyrotroV2PortalWindow : Window
    {
        /// <summary>
        /// Caller-supplied address, used by Window_Loaded only when the bundled index.html does not
        /// exist.
        /// </summary>
        private readonly string _url;
        /// <summary>
        /// Resolved once in the constructor. Resolving it can move or copy an older session folder
        /// on disk as a side effect.
        /// </summary>
        private readonly string _userDataFolder;
        /// <summary>
        /// Absolute path of the bundled page under the app base directory. Whether it exists
        /// decides which navigation mode Window_Loaded uses.
        /// </summary>
        private readonly string _localIndexPath;
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so RefreshDesktopAdAsync can touch
        /// banner controls directly. It is started only after the first banner has been applied.
        /// </summary>
        private readonly DispatcherTimer _adRefreshTimer;
        /// <summary>
        /// Set the first time EnsureWebViewReady sees a live CoreWebView2. Load, export and import
        /// all call that method, and this flag stops the host object, scripts and event handlers
        /// from being registered again.
        /// </summary>
        private bool _eventsHooked;
        /// <summary>
        /// One storage bridge shared by the registered host object and by the "save", "migrate",
        /// "get_path", backup and "browse_folder" message handlers.
        /// </summary>
        private readonly WebViewBridgeService _bridge;
        /// <summary>
        /// Banner currently on screen, or null when there is none. The click handler reads it to
        /// find the target URL and id.
        /// </summary>
        private DesktopAdBanner? _currentDesktopAd;
        /// <summary>
        /// Ad ids already reported as viewed while this window lives. HashSet.Add returns false for
        /// an id already present, so a banner returned again by later refreshes is recorded once.
        /// </summary>
        private readonly HashSet<int> _viewedDesktopAdIds = new();

        /// <summary>
        /// Only stores state and attaches handlers. WebView2 setup is asynchronous and happens in
        /// Window_Loaded, because a constructor cannot await.
        /// </summary>
        public SyrotroV2PortalWindow(string url)
        {
            InitializeComponent();
            _url = url;
            // Runs the settings lookup and any folder migration now, so the path is fixed before
            // the WebView2 environment is created.
            _userDataFolder = ResolveWebViewUserDataFolder();
            // The page is expected in a webui subfolder beside the executable. Nothing is checked
            // here; File.Exists is tested again in Window_Loaded.
            _localIndexPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "webui", "index.html");
            _bridge = new WebViewBridgeService();

            _adRefreshTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMinutes(15)
            };
            // Each tick fetches the banner again and reapplies it, so a banner removed on the
            // server side collapses the strip on the next tick.
            _adRefreshTimer.Tick += async (_, __) => await RefreshDesktopAdAsync();
            // Stopping the timer on close keeps later ticks from updating controls of a closed
            // window.
            Closed += (_, __) => _adRefreshTimer.Stop();

            // The modifiers are tested with bit masks, not equality, so the combination still
            // matches when Shift is held as well.
            this.KeyDown += (a, e) =>
            {
                // Ctrl+Alt+K → KeyGenerator
                if (e.Key == Key.K &&
                    (Keyboard.Modifiers & ModifierKeys.Control) != 0 &&
                    (Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                {
                    // A new KeyGeneratorWindow is created on every press. Setting Owner keeps it
                    // above the portal and centred relative to it.
                    var win = new KeyGeneratorWindow();
                    win.Owner = this;
                    // ShowDialog blocks input to the portal until the generator window is closed.
                    win.ShowDialog();
                }
            };

            // Startup diagnostics go to the same webview.log that every later WebView2 event
            // writes to. Existence of the bundled page is logged here because it decides the
            // navigation path.
            LogWebView("PortalCtor: BaseDir=" + AppDomain.CurrentDomain.BaseDirectory);
            LogWebView($"PortalCtor: LocalIndexPath={_localIndexPath} Exists={File.Exists(_localIndexPath)}");
            LogWebView("PortalCtor: UserDataFolder=" + _userDataFolder);
        }

        /// <summary>
        /// Appends one line, stamped with local time to the second, to webview.log under
        /// LocalApplicationData, creating the folder on each call if needed. Every failure is
        /// swallowed, so callers inside event handlers and catch blocks can log without extra
        /// protection.
        /// </summary>
        private static void LogWebView(string message)
        {
            try
            {
                var dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "GaldaTia");
                Directory.CreateDirectory(dir);
                var file = Path.Combine(dir, "webview.log");
                // AppendAllText opens and closes the file on every call. Nothing is buffered, so
                // the last line written before a crash is kept.
                File.AppendAllText(file, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}");
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Chooses the WebView2 profile folder. The root is the first non-blank of StoragePath1 and
        /// StoragePath2 from the first Settings row, each with the app subfolder added, or
        /// LocalApplicationData when both are blank or the database cannot be read. For example, a
        /// blank StoragePath1 and StoragePath2 of D:\Data gives D:\Data plus the app subfolder plus
        /// WebView2UserData. A profile left beside the executable is migrated into the new location
        /// once.
        /// </summary>
        private static string ResolveWebViewUserDataFolder()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var oldFolder = Path.Combine(baseDir, "WebView2UserData");

            // قراءة المسار المحفوظ
            // إذا وُجدت جلسة قديمة في مجلد البرنامج، ننقلها تلقائياً
            // مسار project folder أو الافتراضي
            string targetRoot;
            try
            {
                // The context is opened only to read the first settings row. The using declaration
                // disposes it when the try block ends.
                using var db = new SyrotroDbContext();
                var setting = db.Settings.FirstOrDefault();
                string p1 = setting?.StoragePath1 ?? "";
                string p2 = setting?.StoragePath2 ?? "";
                // IsNullOrWhiteSpace treats a path of spaces as unset, so it falls through to the
                // next option.
                if (!string.IsNullOrWhiteSpace(p1))
                {
                    targetRoot = Path.Combine(p1, "GaldaTia");
                }
                else if (!string.IsNullOrWhiteSpace(p2))
                {
                    targetRoot = Path.Combine(p2, "GaldaTia");
                }
                else
                {
                    targetRoot = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "GaldaTia");
                }
            }
            catch
            {
                // Any exception while reading settings, such as a missing database or a schema
                // mismatch, lands here and uses the per-user default.
                targetRoot = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "GaldaTia");
            }

            // The folder is not created here. EnsureWebViewReady creates it just before the
            // environment starts.
            var newFolder = Path.Combine(targetRoot, "WebView2UserData");

            try
            {
                // Creating the root can throw for an unavailable drive or a denied path. The outer
                // catch then switches the whole result to LocalApplicationData.
                Directory.CreateDirectory(targetRoot);

                // Migration: نسخ الجلسة القديمة إلى المسار الجديد تلقائياً
                if (Directory.Exists(oldFolder) && !Directory.Exists(newFolder))
                {
                    // Migration happens only when the old folder exists and the new one does not,
                    // so an existing session at the target is never overwritten.
                    try
                    {
                        // On the same volume this is a rename. Directory.Move throws IOException
                        // across volumes, which moves execution to the copy fallback.
                        Directory.Move(oldFolder, newFolder);
                    }
                    catch
                    {
                        // After copying, the old folder is renamed with a _backup suffix so it is
                        // not picked up again, and a failed rename is ignored. If the copy itself
                        // throws, the exception leaves this catch and reaches the outer one, which
                        // replaces the result with the LocalApplicationData path.
                        CopyDirectory(oldFolder, newFolder);
                        try { Directory.Move(oldFolder, oldFolder + "_backup"); } catch { }
                    }
                }
            }
            catch
            {
                // This path is only returned; EnsureWebViewReady creates it before use.
                newFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "GaldaTia",
                    "WebView2UserData");
            }

            return newFolder;
        }

        /// <summary>
        /// Recursive copy in which files overwrite existing ones of the same name. Subfolders,
        /// including empty ones, are recreated because CreateDirectory runs at the start of every
        /// call. Each folder level adds one level of recursion.
        /// </summary>
        private static void CopyDirectory(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);

            foreach (var file in Directory.GetFiles(sourceDir))
            {
                var fileName = Path.GetFileName(file);
                var destFile = Path.Combine(destDir, fileName);
                File.Copy(file, destFile, overwrite: true);
            }

            foreach (var subDir in Directory.GetDirectories(sourceDir))
            {
                var dirName = Path.GetFileName(subDir);
                var destSubDir = Path.Combine(destDir, dirName);
                CopyDirectory(subDir, destSubDir);
            }
        }

        /// <summary>
        /// The order matters. The chrome styling and size come first. Then the WebView is made
        /// ready so the virtual host mapping, the host object and the document-created scripts are
        /// in place before the first page loads. Navigation follows, and the ad strip comes last so
        /// it cannot delay the page.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // شريط عنوان سماوي + حدود زرقاء
            TitleBarBorder.Background = new LinearGradientBrush(
                new GradientStopCollection
                {
                    new GradientStop(Color.FromRgb(0x7d,0xd3,0xfc), 0), // sky-300
                    new GradientStop(Color.FromRgb(0x38,0xbd,0xf8), 1)  // sky-400
                },
                new Point(0, 0),
                new Point(1, 0));
            // The bottom border of the title bar is two device-independent pixels thick, set on
            // the next line.
            TitleBarBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0x02,0x84,0xc7)); // sky-600-ish
            TitleBarBorder.BorderThickness = new Thickness(0, 0, 0, 2);

            // ملء الشاشة مع ترك شريط المهام ظاهر
            var wa = SystemParameters.WorkArea;
            // The window gets the work-area bounds instead of WindowState.Maximized, so the
            // taskbar stays visible and ToggleWorkArea can detect the full size by comparing Width
            // and Height.
            Left = wa.Left;
            Top = wa.Top;
            Width = wa.Width;
            Height = wa.Height;

            // Initialization errors are shown in a message box inside EnsureWebViewReady and not
            // rethrown, so the code below still runs.
            await EnsureWebViewReady();

            // اختر التنقل: إن وُجدت نسخة الواجهة المحلية، استخدمها. فضّل عنوان افتراضي افتراضي.
            if (File.Exists(_localIndexPath)) NavigateLocalWebUi();
            else Navigate(_url);

            // The first fetch is awaited before the timer starts, so the first tick comes 15
            // minutes after this call.
            await RefreshDesktopAdAsync();
            _adRefreshTimer.Start();
        }

        /// <summary>
        /// Fetches the current bottom banner and applies it. A null result from the service hides
        /// the strip completely.
        /// </summary>
        private async Task RefreshDesktopAdAsync()
        {
            var banner = await DesktopAdService.GetBottomBannerAsync();
            ApplyDesktopAdBanner(banner);
        }

        /// <summary>
        /// This is async void because it awaits the view recording. Every UI change happens before
        /// that await, so the banner is shown even when recording is slow or fails.
        /// </summary>
        private async void ApplyDesktopAdBanner(DesktopAdBanner? banner)
        {
            // With no banner the host row collapses to height zero, giving the web view the full
            // client area, and the image source is released.
            if (banner == null)
            {
                _currentDesktopAd = null;
                AdBannerHost.Visibility = Visibility.Collapsed;
                AdBannerRow.Height = new GridLength(0);
                AdBannerImage.Source = null;
                AdBannerImage.Visibility = Visibility.Collapsed;
                AdPlaceholderPanel.Visibility = Visibility.Collapsed;
                return;
            }

            // Blank title, subtitle or call-to-action fields fall back to built-in texts, so the
            // strip never shows empty labels.
            _currentDesktopAd = banner;
            AdBannerHost.Visibility = Visibility.Visible;
            // Fixed height of 90 device-independent pixels for the banner row.
            AdBannerRow.Height = new GridLength(90);
            AdBannerTitleText.Text = string.IsNullOrWhiteSpace(_currentDesktopAd.Title) ? "مساحة إعلانية ذكية" : _currentDesktopAd.Title;
            AdBannerSubtitleText.Text = string.IsNullOrWhiteSpace(_currentDesktopAd.Subtitle) ? "يتم تحديث الإعلانات من الموقع وعرض آخر نسخة صالحة محلياً عند الحاجة." : _currentDesktopAd.Subtitle;
            AdBannerCtaText.Text = string.IsNullOrWhiteSpace(_currentDesktopAd.CtaText) ? "إعلان" : _currentDesktopAd.CtaText;

            // Null when the path is blank, the file is missing, or decoding fails. The text-only
            // layout is used in that case.
            var imageSource = LoadImageSource(_currentDesktopAd.ImagePath);
            if (imageSource != null)
            {
                AdBannerImage.Source = imageSource;
                AdBannerImage.Visibility = Visibility.Visible;
                AdPlaceholderPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                AdBannerImage.Source = null;
                AdBannerImage.Visibility = Visibility.Collapsed;
                AdPlaceholderPanel.Visibility = Visibility.Collapsed;
            }

            // The cursor and tooltip show whether the banner links anywhere. The click handler
            // checks the URL again on its own.
            AdBannerButton.Cursor = string.IsNullOrWhiteSpace(_currentDesktopAd.TargetUrl) ? Cursors.Arrow : Cursors.Hand;
            AdBannerButton.ToolTip = string.IsNullOrWhiteSpace(_currentDesktopAd.TargetUrl) ? "لا يوجد رابط مرتبط بهذا الإعلان حالياً" : _currentDesktopAd.TargetUrl;

            // Ids of zero or below are never reported. Because the id enters the set before the
            // await, a failed report is not retried for the same id.
            if (_currentDesktopAd.Id > 0 && _viewedDesktopAdIds.Add(_currentDesktopAd.Id))
            {
                try
                {
                    await DesktopAdService.RecordAdViewAsync(_currentDesktopAd.Id);
                }
                catch { }
            }
        }

        /// <summary>
        /// Loads an image from a local file path. OnLoad reads the whole file during EndInit, so no
        /// file handle stays open, and Freeze makes the bitmap read-only and usable from any
        /// thread. A relative path makes the Uri constructor throw, which returns null like a
        /// missing file.
        /// </summary>
        private static ImageSource? LoadImageSource(string? path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                    return null;

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(path, UriKind.Absolute);
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The field is copied to a local first, because a timer tick during the awaited click
        /// recording may replace or clear it.
        /// </summary>
        private async void AdBannerButton_Click(object sender, RoutedEventArgs e)
        {
            var ad = _currentDesktopAd; // قد يفرّغه مؤقت التحديث أثناء الانتظار
            if (string.IsNullOrWhiteSpace(ad?.TargetUrl))
                return;

            // The click is recorded before the URL is opened. A failed report is swallowed and the
            // URL still opens.
            if (ad.Id > 0)
            {
                try { await DesktopAdService.RecordAdClickAsync(ad.Id); }
                catch { }
            }
            DesktopAdService.OpenTargetUrl(ad.TargetUrl);
        }

        /// <summary>
        /// Serves the folder holding index.html under a virtual HTTPS host name, so relative asset
        /// paths resolve and the page runs with a real origin instead of file:. A failed mapping is
        /// ignored and the virtual URL is still tried. Any other exception falls back to a file
        /// URI.
        /// </summary>
        private void NavigateLocalWebUi()
        {
            try
            {
                // مسار مجلد الصفحة
                var folder = Path.GetDirectoryName(_localIndexPath) ?? AppDomain.CurrentDomain.BaseDirectory;
                // Falls back to the base directory only when GetDirectoryName returns null, as it
                // does for a root path.
                LogWebView("NavigateLocalWebUi: Folder=" + folder);

                // عيّن خريطة مضيف افتراضي حتى تكون الموارد من نفس المصدر
                try
                {
                    // CoreWebView2HostResourceAccessKind.Allow grants access to the mapped files
                    // from any origin. If CoreWebView2 is null because initialization failed, this
                    // throws and the empty catch swallows it.
                    Browser.CoreWebView2.SetVirtualHostNameToFolderMapping(
                        "galdatia.local",
                        folder,
                        CoreWebView2HostResourceAccessKind.Allow);
                    LogWebView("VirtualHostMapped: https://galdatia.local/ -> " + folder);
                }
                catch { }

                // تنقل عبر المضيف الافتراضي لضمان تحميل الموارد النسبية بشكل صحيح
                Navigate("https://galdatia.local/index.html");
            }
            catch
            {
                // احتياطي: اصنع عنوان ملف عبر Uri وتأكد من الترميز
                Navigate(new Uri(_localIndexPath).AbsoluteUri);
            }
        }

        /// <summary>
        /// Works in two phases. It creates the environment with the resolved user data folder only
        /// if CoreWebView2 does not exist yet, then registers the host object, message handler,
        /// document scripts and event handlers once. Load, export and import all call it, and every
        /// failure ends in a message box instead of an exception.
        /// </summary>
        private async Task EnsureWebViewReady()
        {
            try
            {
                if (Browser.CoreWebView2 == null)
                {
                    Directory.CreateDirectory(_userDataFolder);
                    // A null browser folder means the installed WebView2 runtime is used. The
                    // profile, including localStorage, lives in the resolved user data folder.
                    var env = await CoreWebView2Environment.CreateAsync(null, _userDataFolder);
                    await Browser.EnsureCoreWebView2Async(env);
                }

                if (!_eventsHooked && Browser.CoreWebView2 != null)
                {
                    // The flag is set before any hook is attached, so a partial failure below is
                    // not retried on the next call.
                    _eventsHooked = true;

                    // Developer tools are turned on explicitly, and a failure here is ignored so
                    // the other hooks still install.
                    try { Browser.CoreWebView2.Settings.AreDevToolsEnabled = true; }
                    catch { }

                    // Expose the native bridge FIRST so the page has access to it as soon as it loads.
                    // This avoids the race where the page's migration script runs before window.chrome.webview is ready.
                    try
                    {
                        // The host object wraps the shared _bridge and is reachable from script
                        // under chrome.webview.hostObjects. A failed registration is only logged,
                        // and the message-based actions keep working.
                        Browser.CoreWebView2.AddHostObjectToScript("syrotroBridge", new BridgeHostObject(_bridge));
                    }
                    catch (Exception ex)
                    {
                        LogWebView("HostObjectRegisterFailed: " + ex.Message);
                    }

                    try
                    {
                        // Handles messages from the page. Only string messages are read. Text
                        // starting with "{" is parsed and routed by its action, and every message
                        // that no action branch returns from falls through to the log line at the
                        // end. This covers plain text, malformed JSON, unknown actions and the
                        // error hook's "tag: value" lines.
                        Browser.CoreWebView2.WebMessageReceived += (a, args) =>
                        {
                            try
                            {
                                var msg = args.TryGetWebMessageAsString();
                                if (string.IsNullOrWhiteSpace(msg))
                                    return;

                                // A cheap prefix test that keeps the error hook's plain-text lines
                                // out of the JSON parser.
                                if (msg.StartsWith("{"))
                                {
                                    try
                                    {
                                        using var doc = JsonDocument.Parse(msg);
                                        var root = doc.RootElement;
                                        if (root.TryGetProperty("action", out var actionEl))
                                        {
                                            var action = actionEl.GetString() ?? string.Empty;
                                            // Both key and data must be present and must be JSON
                                            // strings. A non-string value makes GetString throw,
                                            // which the inner catch swallows before the message is
                                            // logged. An empty key is ignored, but the message is
                                            // still treated as handled.
                                            if (action == "save" && root.TryGetProperty("key", out var keyEl) && root.TryGetProperty("data", out var dataEl))
                                            {
                                                var key = keyEl.GetString() ?? string.Empty;
                                                var data = dataEl.GetString() ?? string.Empty;
                                                if (!string.IsNullOrEmpty(key))
                                                    _bridge.Write(key, data);
                                                return;
                                            }

                                            // Unlike "save", values of any JSON kind are accepted.
                                            // Strings are stored as their text and everything else
                                            // as raw JSON, so the number 5 is stored as "5" and an
                                            // object keeps its JSON text. Data that is not an
                                            // object makes EnumerateObject throw, and the message
                                            // is then only logged.
                                            if (action == "migrate" && root.TryGetProperty("data", out var mdEl))
                                            {
                                                foreach (var prop in mdEl.EnumerateObject())
                                                {
                                                    var val = prop.Value.ValueKind == JsonValueKind.String ? prop.Value.GetString() ?? string.Empty : prop.Value.GetRawText();
                                                    if (!string.IsNullOrEmpty(prop.Name))
                                                        _bridge.Write(prop.Name, val);
                                                }
                                                // The count enumerates the object a second time.
                                                // Properties skipped because of an empty name are
                                                // still counted.
                                                LogWebView($"Migrated {mdEl.EnumerateObject().Count()} keys to SyrotroData");
                                                return;
                                            }

                                            if (action == "get_hwid")
                                            {
                                                // requestId is optional and becomes an empty string
                                                // when absent, so the reply still goes out with an
                                                // empty id.
                                                var reqId = root.TryGetProperty("requestId", out var reqEl) ? reqEl.GetString() ?? "" : "";
                                                // The reply is queued on the dispatcher, so the
                                                // message handler returns at once and the script
                                                // call runs later on the UI thread.
                                                _ = Dispatcher.InvokeAsync(async () =>
                                                {
                                                    try
                                                    {
                                                        var hwid = LicenseService.GetCurrentHwid();
                                                        var activated = App.IsAppActivated;
                                                        var hwidJson = JsonSerializer.Serialize(hwid);
                                                        // reqId and hwid pass through JsonSerializer, which
                                                        // turns them into escaped JavaScript string
                                                        // literals. The leading existence test keeps the
                                                        // script from failing if the page has not defined
                                                        // the reply function.
                                                        await Browser.CoreWebView2.ExecuteScriptAsync(
                                                            $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:true, hwid:{hwidJson}, activated:{(activated ? "true" : "false")}}});");
                                                    }
                                                    catch { }
                                                });
                                                return;
                                            }

                                            if (action == "get_subscription_status")
                                            {
                                                var reqId = root.TryGetProperty("requestId", out var reqEl) ? reqEl.GetString() ?? "" : "";
                                                _ = Dispatcher.InvokeAsync(async () =>
                                                {
                                                    try
                                                    {
                                                        // A null application state is replaced by a default
                                                        // SubscriptionStatus, so the page always gets a full
                                                        // set of fields.
                                                        var status = App.SubscriptionState ?? new SubscriptionStatus();
                                                        var payload = JsonSerializer.Serialize(new
                                                        {
                                                            ok = true,
                                                            hasToken = status.HasToken,
                                                            isActive = status.IsActive,
                                                            isExpired = status.IsExpired,
                                                            deviceTimeTampered = status.DeviceTimeTampered,
                                                            isTrial = status.IsTrial,
                                                            usesOfflineLicense = status.UsesOfflineLicense,
                                                            daysRemaining = status.DaysRemaining,
                                                            licenseSource = status.LicenseSource,
                                                            expiryDateRaw = status.ExpiryDateRaw,
                                                            renewalUrl = status.RenewalUrl,
                                                            message = status.StatusMessage,
                                                            checkedAtUtc = status.CheckedAtUtc
                                                        });
                                                        await Browser.CoreWebView2.ExecuteScriptAsync($"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {payload});");
                                                    }
                                                    catch { }
                                                });
                                                return;
                                            }

                                            if (action == "apply_activation_code")
                                            {
                                                var reqId = root.TryGetProperty("requestId", out var reqEl) ? reqEl.GetString() ?? "" : "";
                                                var code = root.TryGetProperty("code", out var codeEl) ? codeEl.GetString() ?? "" : "";
                                                _ = Dispatcher.InvokeAsync(async () =>
                                                {
                                                    try
                                                    {
                                                        // Success is decided only by LicenseSource: any
                                                        // value other than "coupon-error", compared without
                                                        // regard to case, counts as success. Only then is
                                                        // the app-wide state replaced. The reply carries the
                                                        // status fields either way, plus an error text taken
                                                        // from StatusMessage on failure.
                                                        var status = OfflineLicenseService.ApplyActivationCode(code);
                                                        var ok = !string.Equals(status.LicenseSource, "coupon-error", StringComparison.OrdinalIgnoreCase);
                                                        if (ok) App.UpdateSubscriptionState(status);
                                                        var payload = JsonSerializer.Serialize(new
                                                        {
                                                            ok,
                                                            hasToken = status.HasToken,
                                                            isActive = status.IsActive,
                                                            isExpired = status.IsExpired,
                                                            deviceTimeTampered = status.DeviceTimeTampered,
                                                            isTrial = status.IsTrial,
                                                            usesOfflineLicense = status.UsesOfflineLicense,
                                                            daysRemaining = status.DaysRemaining,
                                                            licenseSource = status.LicenseSource,
                                                            expiryDateRaw = status.ExpiryDateRaw,
                                                            renewalUrl = status.RenewalUrl,
                                                            message = status.StatusMessage,
                                                            checkedAtUtc = status.CheckedAtUtc,
                                                            error = ok ? "" : status.StatusMessage
                                                        });
                                                        await Browser.CoreWebView2.ExecuteScriptAsync($"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {payload});");
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Even when applying the code throws, a reply with
                                                        // ok false is still sent, so the page's pending
                                                        // request does not wait forever.
                                                        var payload = JsonSerializer.Serialize(new { ok = false, error = ex.Message });
                                                        await Browser.CoreWebView2.ExecuteScriptAsync($"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {payload});");
                                                    }
                                                });
                                                return;
                                            }

                                            if (action == "get_path")
                                            {
                                                var reqId = root.TryGetProperty("requestId", out var reqEl) ? reqEl.GetString() ?? "" : "";
                                                // The data root is read at once in the message
                                                // handler, not inside the queued reply.
                                                var dataPath = _bridge.GetDataRoot();
                                                _ = Dispatcher.InvokeAsync(async () =>
                                                {
                                                    try
                                                    {
                                                        var escaped = JsonSerializer.Serialize(dataPath);
                                                        await Browser.CoreWebView2.ExecuteScriptAsync(
                                                            $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:true, path:{escaped}}});");
                                                    }
                                                    catch { }
                                                });
                                                return;
                                            }

                                            if (action == "backup_create")
                                            {
                                                var reqId = root.TryGetProperty("requestId", out var reqEl) ? reqEl.GetString() ?? "" : "";
                                                _ = Dispatcher.InvokeAsync(async () =>
                                                {
                                                    try
                                                    {
                                                        // The suggested file name carries the local date and
                                                        // time to the minute, so backups taken at different
                                                        // minutes get different names.
                                                        var dialog = new Microsoft.Win32.SaveFileDialog
                                                        {
                                                            Title = "حفظ النسخة الاحتياطية",
                                                            Filter = "ملف نسخ احتياطي (*.zip)|*.zip",
                                                            FileName = $"SyrotroBackup_{DateTime.Now:yyyy-MM-dd_HH-mm}.zip",
                                                            DefaultExt = ".zip"
                                                        };
                                                        if (dialog.ShowDialog() == true)
                                                        {
                                                            // CreateBackup returns either the written path or
                                                            // text starting with "ERROR:". Substring(6) removes
                                                            // that six-character prefix, so "ERROR:disk full"
                                                            // becomes "disk full".
                                                            var result = _bridge.CreateBackup(dialog.FileName);
                                                            if (result.StartsWith("ERROR:"))
                                                            {
                                                                var errMsg = JsonSerializer.Serialize(result.Substring(6));
                                                                await Browser.CoreWebView2.ExecuteScriptAsync(
                                                                    $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:false, error:{errMsg}}});");
                                                            }
                                                            else
                                                            {
                                                                var escaped = JsonSerializer.Serialize(result);
                                                                await Browser.CoreWebView2.ExecuteScriptAsync(
                                                                    $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:true, path:{escaped}}});");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A cancelled dialog answers ok false with no error
                                                            // field, which lets the page tell a cancel apart
                                                            // from a failure.
                                                            await Browser.CoreWebView2.ExecuteScriptAsync(
                                                                $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:false}});");
                                                        }
                                                    }
                                                    catch { }
                                                });
                                                return;
                                            }

                                            if (action == "backup_restore")
                                            {
                                                var reqId = root.TryGetProperty("requestId", out var reqEl) ? reqEl.GetString() ?? "" : "";
                                                _ = Dispatcher.InvokeAsync(async () =>
                                                {
                                                    try
                                                    {
                                                        var dialog = new Microsoft.Win32.OpenFileDialog
                                                        {
                                                            Title = "اختر ملف النسخة الاحتياطية",
                                                            Filter = "ملف نسخ احتياطي (*.zip)|*.zip",
                                                            DefaultExt = ".zip"
                                                        };
                                                        if (dialog.ShowDialog() == true)
                                                        {
                                                            // Only the exact string "OK" counts as success. Any
                                                            // other result is an error, with the "ERROR:" prefix
                                                            // removed when present.
                                                            var result = _bridge.RestoreBackup(dialog.FileName);
                                                            if (result == "OK")
                                                            {
                                                                await Browser.CoreWebView2.ExecuteScriptAsync(
                                                                    $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:true}});");
                                                            }
                                                            else
                                                            {
                                                                var errMsg = JsonSerializer.Serialize(result.StartsWith("ERROR:") ? result.Substring(6) : result);
                                                                await Browser.CoreWebView2.ExecuteScriptAsync(
                                                                    $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:false, error:{errMsg}}});");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            await Browser.CoreWebView2.ExecuteScriptAsync(
                                                                $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:false}});");
                                                        }
                                                    }
                                                    catch { }
                                                });
                                                return;
                                            }

                                            if (action == "browse_folder")
                                            {
                                                var reqId = root.TryGetProperty("requestId", out var reqEl) ? reqEl.GetString() ?? "" : "";
                                                _ = Dispatcher.InvokeAsync(async () =>
                                                {
                                                    try
                                                    {
                                                        var dialog = new Microsoft.Win32.OpenFolderDialog
                                                        {
                                                            Title = "اختر مجلد حفظ البيانات",
                                                            InitialDirectory = _bridge.GetDataRoot()
                                                        };
                                                        if (dialog.ShowDialog() == true)
                                                        {
                                                            // The chosen folder gets a SyrotroData subfolder
                                                            // added before it becomes the new root. For example,
                                                            // choosing D:\Backup sets D:\Backup\SyrotroData.
                                                            var newRoot = Path.Combine(dialog.FolderName, "SyrotroData");
                                                            _bridge.SetDataRoot(newRoot);
                                                            var escaped = JsonSerializer.Serialize(newRoot);
                                                            await Browser.CoreWebView2.ExecuteScriptAsync(
                                                                $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:true, path:{escaped}}});");
                                                        }
                                                        else
                                                        {
                                                            await Browser.CoreWebView2.ExecuteScriptAsync(
                                                                $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:false}});");
                                                        }
                                                    }
                                                    catch { }
                                                });
                                                return;
                                            }

                                            if (action == "scan_document")
                                            {
                                                var reqId = root.TryGetProperty("requestId", out var reqEl) ? reqEl.GetString() ?? "" : "";

                                                _ = Dispatcher.InvokeAsync(async () =>
                                                {
                                                    try
                                                    {
                                                        // Scan returns a pair. A non-null imageData is sent
                                                        // back as the result, otherwise the error text is
                                                        // used.
                                                        var (imageData, error) = ScannerService.Scan();
                                                        if (imageData != null)
                                                        {
                                                            var escaped = JsonSerializer.Serialize(imageData);
                                                            await Browser.CoreWebView2.ExecuteScriptAsync(
                                                                $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:true, imageData:{escaped}}});");
                                                        }
                                                        else
                                                        {
                                                            // A null error from the scanner is replaced by a
                                                            // built-in failure message, so the page always
                                                            // receives some text.
                                                            var errMsg = JsonSerializer.Serialize(error ?? "فشل المسح الضوئي");
                                                            await Browser.CoreWebView2.ExecuteScriptAsync(
                                                                $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:false, error:{errMsg}}});");
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        var errMsg = JsonSerializer.Serialize(ex.Message);
                                                        await Browser.CoreWebView2.ExecuteScriptAsync(
                                                            $"window.__syrotroBridgeReply && window.__syrotroBridgeReply({JsonSerializer.Serialize(reqId)}, {{ok:false, error:{errMsg}}});");
                                                    }
                                                });
                                                return;
                                            }
                                        }
                                    }
                                    catch { }
                                }
                                // Reached by every message that no action branch returned from.
                                LogWebView("WebMessage: " + msg);
                            }
                            catch
                            {
                                // ignore
                            }
                        };

                        // Registered to run in every new document before the page's own scripts.
                        // It posts plain "tag: value" strings for runtime errors, unhandled
                        // promise rejections and console.error calls. The error listener uses the
                        // capture phase because load errors of script and link elements do not
                        // bubble to window. The wrapped console.error still calls the original.
                        var hookScript =
                        @"(() => {
  try {
    const send = (tag, value) => {
      try {
        if (window.chrome && window.chrome.webview && window.chrome.webview.postMessage) {
          window.chrome.webview.postMessage(tag + ': ' + value);
        }
      } catch (e) {}
    };

    // Capture JS runtime errors + resource load errors (script/link)
    window.addEventListener('error', (e) => {
      try {
        if (e && e.target && (e.target.tagName === 'SCRIPT' || e.target.tagName === 'LINK')) {
          const t = e.target;
          const url = t.src || t.href || '';
          send('resource.error', t.tagName + ' ' + url);
          return;
        }
      } catch (x) {}
      const msg = (e && (e.message || (e.error && e.error.stack))) ? (e.message || e.error.stack) : 'unknown error';
      send('window.error', msg);
    }, true);

    window.addEventListener('unhandledrejection', (e) => {
      const msg = e && e.reason ? (e.reason.stack || String(e.reason)) : 'unknown rejection';
      send('unhandledrejection', msg);
    });

    const origErr = console.error;
    console.error = function() {
      try { send('console.error', Array.from(arguments).map(a => (a && a.stack) ? a.stack : String(a)).join(' | ')); } catch(e) {}
      try { origErr.apply(console, arguments); } catch(e) {}
    };

    send('hook', 'installed');
  } catch (e) {}
})();";

                        // hook على مستوى المستند + كتابة bridge يعكس reply بشكل آمن
                        await Browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(hookScript);
                        // The second document script comes from WebViewBridgeService and is
                        // registered once, together with the error hook, behind _eventsHooked.
                        await Browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(
                            WebViewBridgeService.BuildInitScript());
                    }
                    catch (Exception ex)
                    {
                        LogWebView("HookInstallFailed: " + ex.Message);
                    }

                    // Logs each URI the web view starts loading, including the virtual host
                    // address.
                    Browser.CoreWebView2.NavigationStarting += (_, args) =>
                    {
                        LogWebView("NavigationStarting: " + args.Uri);
                    };

                    // A failed navigation only logs the status and shows a message box. A
                    // successful one runs the one-time localStorage migration and schedules the
                    // DOM checks.
                    Browser.CoreWebView2.NavigationCompleted += (a, args) =>
                    {
                        LogWebView($"NavigationCompleted: Success={args.IsSuccess} Status={args.WebErrorStatus}");
                        if (!args.IsSuccess)
                        {
                            Dispatcher.Invoke(() => MessageBox.Show(
                                "تعذر تحميل الواجهة الحديثة. تم حفظ التفاصيل في ملف webview.log داخل مجلد البرنامج.",
                                "خطأ",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error));
                        }
                        else
                        {
                            try
                            {
                                // Runs after every successful navigation but acts once per
                                // profile. It gathers every localStorage key except its own marker
                                // into a single "migrate" message, then sets the marker even when
                                // there was nothing to send, so later runs return at once.
                                _ = Browser.CoreWebView2.ExecuteScriptAsync(
                                    @"(function(){
  try {
    var marker = '__syrotro_bridge_migrated_v1';
    if (localStorage.getItem(marker)) return;
    var items = {};
    for (var i = 0; i < localStorage.length; i++) {
      var k = localStorage.key(i);
      if (k !== marker) items[k] = localStorage.getItem(k);
    }
    if (Object.keys(items).length > 0 && window.chrome && window.chrome.webview) {
      window.chrome.webview.postMessage(JSON.stringify({ action: 'migrate', data: items }));
    }
    localStorage.setItem(marker, '1');
  } catch(e) {}
})();");
                            }
                            catch { }

                            // بعد الملاحة: سجل حالة الـ DOM بعد لحظة (لمعرفة ما إذا كان React قد ركّب محتواه)
                            try
                            {
                                // Logs the page state now, then at 2 and 6 seconds, since the
                                // delays of 2000 and 4000 ms add up. The delays run on a pool
                                // thread, and each check is sent back to the dispatcher because
                                // CoreWebView2 has to be used from the UI thread.
                                _ = LogDomStateAsync("DOMCheck");
                                // خزّن مرجع لمنع التحذيرات: نعالج المهمة في الخلفية
                                _ = System.Threading.Tasks.Task.Run(async () =>
                                {
                                    try
                                    {
                                        await System.Threading.Tasks.Task.Delay(2000);
                                        await Dispatcher.InvokeAsync(async () =>
                                        {
                                            await LogDomStateAsync("DOMCheck+2s");
                                        });
                                        await System.Threading.Tasks.Task.Delay(4000);
                                        await Dispatcher.InvokeAsync(async () =>
                                        {
                                            await LogDomStateAsync("DOMCheck+6s");
                                        });
                                    }
                                    catch { }
                                });
                            }
                            catch { }
                        }
                    };

                    // Renderer or browser process failures are only logged; nothing reloads the
                    // page here.
                    Browser.CoreWebView2.ProcessFailed += (_, args) =>
                    {
                        LogWebView($"ProcessFailed: {args.Reason}");
                    };

                    // سجّل حالة استجابة الموارد (خاصة ملفات assets) لمساعدتنا في تشخيص الأخطاء
                    try
                    {
                        // Logs status and Content-Type for each response whose URL contains
                        // /assets/, compared without regard to case. A failed header read leaves
                        // the type null instead of skipping the log line.
                        Browser.CoreWebView2.WebResourceResponseReceived += (_, args) =>
                        {
                            try
                            {
                                if (args.Request?.Uri != null && args.Request.Uri.Contains("/assets/", StringComparison.OrdinalIgnoreCase))
                                {
                                    try
                                    {
                                        var resp = args.Response;
                                        string? ct = null;
                                        try { ct = resp?.Headers?.GetHeader("Content-Type"); } catch { }
                                        LogWebView($"AssetResponse: {args.Request.Uri} Status={resp?.StatusCode} Content-Type={ct}");
                                    }
                                    catch
                                    {
                                        LogWebView("AssetResponse: " + args.Request.Uri + " (failed to read status)");
                                    }
                                }
                            }
                            catch { }
                        };
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                // Any initialization failure ends here. The caller carries on, and later
                // CoreWebView2 use in NavigateLocalWebUi or the export and import handlers runs
                // into its own catch.
                MessageBox.Show(
                    "تعذر تهيئة المتصفح الداخلي (WebView2):\n" + ex.Message,
                    "خطأ",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs a script that reports document state and details of the element with id "root",
        /// then logs the result. ExecuteScriptAsync returns the script's value JSON-encoded, so the
        /// logged text is a quoted JSON string that holds the JSON object.
        /// </summary>
        private async Task LogDomStateAsync(string tag)
        {
            try
            {
                if (Browser.CoreWebView2 == null) return;
                // The tag is placed inside a single-quoted JavaScript literal, so apostrophes are
                // removed first; "DOM'Check" becomes "DOMCheck".
                var safeTag = tag.Replace("'", "");
                // Only the first 400 characters of the root markup are captured, plus its full
                // length, so log lines stay short.
                var script = "(function(){try{var r=document.getElementById('root');var s=null,rect=null,sn='';if(r){try{sn=(r.innerHTML||'').slice(0,400);}catch(e){}try{s=window.getComputedStyle(r);}catch(e){}try{rect=r.getBoundingClientRect();}catch(e){}}return JSON.stringify({tag:'" + safeTag + "',href:location.href,title:document.title,ready:document.readyState,root:!!r,rootHtml:(r?(r.innerHTML||'').length:0),rootSnippet:sn,rootRect:(rect?{w:rect.width,h:rect.height,top:rect.top,left:rect.left}:null),rootStyle:(s?{display:s.display,visibility:s.visibility,opacity:s.opacity}:null),bodyText:(document.body?document.body.innerText.length:0)});}catch(e){return JSON.stringify({tag:'" + safeTag + "',__error:String(e)});}})();";
                var result = await Browser.CoreWebView2.ExecuteScriptAsync(script);
                LogWebView(tag + ": " + result);
            }
            catch (Exception ex)
            {
                LogWebView(tag + ": LogDomStateFailed: " + ex.Message);
            }
        }

        /// <summary>
        /// Accepts only absolute URIs. A relative value such as index.html is rejected with a
        /// warning and no navigation happens. Setting Source starts the navigation; the
        /// NavigationStarting and NavigationCompleted handlers log it.
        /// </summary>
        private void Navigate(string url)
        {
            try
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                {
                    MessageBox.Show("الرابط غير صالح.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                Browser.Source = uri;
            }
            catch (Exception ex)
            {
                MessageBox.Show("تعذر فتح الرابط داخل البرنامج:\n" + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Reload errors, such as a web view that never initialized, are swallowed.
            try { Browser.Reload(); } catch { }
        }

        /// <summary>
        /// Copies the page's localStorage to the clipboard as a JSON object of key to value. The
        /// script returns a JSON string, and ExecuteScriptAsync encodes it again, so
        /// Deserialize&lt;string&gt; removes one layer and leaves text like {"a":"1"}. A script
        /// error is copied the same way, as an object with an __error field.
        /// </summary>
        private async void ExportData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await EnsureWebViewReady();
                var script = @"(function(){
  try {
    var obj = {};
    for (var i=0;i<localStorage.length;i++) {
      var k = localStorage.key(i);
      obj[k] = localStorage.getItem(k);
    }
    return JSON.stringify(obj);
  } catch (e) {
    return JSON.stringify({ __error: String(e) });
  }
})();";
                var resultJson = await Browser.CoreWebView2.ExecuteScriptAsync(script);
                var json = JsonSerializer.Deserialize<string>(resultJson) ?? string.Empty;
                Clipboard.SetText(json);
                MessageBox.Show("تم نسخ بيانات الواجهة (localStorage) إلى الحافظة.\n\nالخطوة التالية: افتح نفس الرابط في Chrome وضع البيانات هناك إن رغبت، أو استخدم زر الاستيراد هنا بعد نسخ بيانات Chrome.", "تم", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("تعذر تصدير البيانات:\n" + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes key and value pairs from clipboard JSON into the page's localStorage, then
        /// reloads. Keys that are not in the clipboard are kept, not cleared. localStorage.setItem
        /// turns non-string values into strings, so 5 is stored as "5" and a nested object as
        /// "[object Object]".
        /// </summary>
        private async void ImportData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await EnsureWebViewReady();
                // Two checks: no text on the clipboard at all, or text that is only whitespace.
                // Both show the same warning.
                if (!Clipboard.ContainsText())
                {
                    MessageBox.Show("الحافظة فارغة. انسخ JSON الذي يمثل بيانات localStorage أولاً.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var json = Clipboard.GetText();
                if (string.IsNullOrWhiteSpace(json))
                {
                    MessageBox.Show("الحافظة فارغة. انسخ JSON الذي يمثل بيانات localStorage أولاً.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // نحقن البيانات عبر تنفيذ سكربت يحفظ كل مفتاح في localStorage
                var escaped = JsonSerializer.Serialize(json);
                var script = @"(function(){
  try {
    var raw = " + escaped + @";
    var obj = JSON.parse(raw);
    if (!obj || typeof obj !== 'object') return 'INVALID';
    Object.keys(obj).forEach(function(k){
      try { localStorage.setItem(k, obj[k]); } catch(e) { }
    });
    return 'OK';
  } catch (e) {
    return 'ERROR:' + String(e);
  }
})();";
                var resultJson = await Browser.CoreWebView2.ExecuteScriptAsync(script);
                var result = JsonSerializer.Deserialize<string>(resultJson) ?? string.Empty;
                // "INVALID" is returned for null and for non-object values such as numbers. An
                // array passes the typeof test, and its indexes become keys "0", "1" and so on.
                if (result.StartsWith("OK", StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("تم استيراد البيانات بنجاح. سيتم إعادة تحميل الصفحة.", "تم", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The reload lets the page read the imported values when it starts again.
                    Browser.Reload();
                }
                else
                {
                    MessageBox.Show("تعذر الاستيراد. نتيجة التنفيذ: " + result, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("تعذر استيراد البيانات:\n" + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A double click toggles between full work area and the smaller centred size. A single
        /// press starts a drag, which DragMove allows because the left button is down in this
        /// handler.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
                ToggleWorkArea();
            else
                DragMove();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        /// <summary>
        /// Like the title-bar double click, this toggles between the two custom sizes and never
        /// uses WindowState.Maximized.
        /// </summary>
        private void MaxBtn_Click(object sender, RoutedEventArgs e) => ToggleWorkArea();
        private void CloseBtn_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Treats the window as full when both width and height are within 2 device-independent
        /// pixels of the work area. It then shrinks to 80 percent and centres. For a 1920x1040 work
        /// area at 0,0 that gives 1536x832 with Left 192 and Top 104. Otherwise it fills the work
        /// area again.
        /// </summary>
        private void ToggleWorkArea()
        {
            var wa = SystemParameters.WorkArea;
            var isFull = Math.Abs(Width - wa.Width) < 2 && Math.Abs(Height - wa.Height) < 2;
            if (isFull)
            {
                // 4/5 من شاشة العمل، مع بقاء شريط المهام ظاهر
                Width = wa.Width * 0.8;
                Height = wa.Height * 0.8;
                // Left and Top are computed after Width and Height are set, because the centring
                // uses the new size.
                Left = wa.Left + (wa.Width - Width) / 2;
                Top = wa.Top + (wa.Height - Height) / 2;
            }
            else
            {
                Left = wa.Left;
                Top = wa.Top;
                Width = wa.Width;
                Height = wa.Height;
            }
        }
    }
}
