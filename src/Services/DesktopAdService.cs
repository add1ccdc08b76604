/*
 * Fetches one bottom-banner ad for the desktop portal from the website API, keeps it only if it
 * matches this placement, is active and is within its dates, and caches its image on local disk.
 * It also posts view and click tracking and opens ad links in the system browser.
 * GetBottomBannerAsync goes through TryFetchRemoteBannerAsync, which needs an auth token from
 * OfflineLicenseService and a base URL from ResolveWebsiteBaseUrl. ParseBottomBanner and
 * ParseCandidate then turn the JSON into a DesktopAdBanner, and EnsureLocalImageAsync fills its
 * ImagePath. Network and parse errors in the fetch, download and tracking paths are caught and
 * turned into null, an empty string or a silent return. Each request builds its own HttpClient,
 * and the only state kept between calls is the image cache folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GaldaTia.Services;

public static class DesktopAdService
{
    /// <summary>
    /// Placement key used twice: it is sent as the last segment of the endpoint path, and the
    /// returned ad must carry it too. An ad with no placement field is taken to be this one.
    /// </summary>
    private const string PlacementName = "desktop_portal_bottom_banner";
    /// <summary>
    /// Maximum age of a cached image file, measured by its last write time. It is only checked when
    /// the image URL path already has a known extension.
    /// </summary>
    private static readonly TimeSpan CacheFreshness = TimeSpan.FromHours(12);

    /// <summary>
    /// Returns null when there is no token, the response is not 2xx, there is no ad, the ad is
    /// rejected or a placeholder, or anything throws inside the fetch.
    /// </summary>
    public static async Task<DesktopAdBanner?> GetBottomBannerAsync(CancellationToken cancellationToken = default)
    {
        return await TryFetchRemoteBannerAsync(cancellationToken);
    }

    public static async Task RecordAdViewAsync(int adId, CancellationToken cancellationToken = default)
    {
        // An id of zero or below is never tracked. GetInt returns 0 when the ad JSON has no usable
        // id.
        if (adId <= 0) return;
        await PostTrackingAsync(adId, "view", cancellationToken);
    }

    public static async Task RecordAdClickAsync(int adId, CancellationToken cancellationToken = default)
    {
        if (adId <= 0) return;
        await PostTrackingAsync(adId, "click", cancellationToken);
    }

    /// <summary>
    /// The link is made absolute first, so relative links from the API still open against the
    /// website base. Only http and https URLs reach the shell; file or custom-protocol schemes are
    /// dropped.
    /// </summary>
    public static void OpenTargetUrl(string? targetUrl)
    {
        var resolved = ResolveAbsoluteUrl(targetUrl);
        if (string.IsNullOrWhiteSpace(resolved)) return;
        if (!Uri.TryCreate(resolved, UriKind.Absolute, out var targetUri)) return;
        if (targetUri.Scheme != Uri.UriSchemeHttp && targetUri.Scheme != Uri.UriSchemeHttps) return;

        try
        {
            // UseShellExecute makes the OS open the URL with the default browser instead of
            // treating it as an executable path.
            Process.Start(new ProcessStartInfo
            {
                FileName = resolved,
                UseShellExecute = true
            });
        }
        catch
        {
            // Best-effort shell navigation.
        }
    }

    /// <summary>
    /// Steps run in this order: token, endpoint, a GET carrying the X-API-Key header, parse, drop
    /// placeholders, make URLs absolute, then download the image. Any non-2xx status returns null,
    /// including 401 and 400.
    /// </summary>
    private static async Task<DesktopAdBanner?> TryFetchRemoteBannerAsync(CancellationToken cancellationToken)
    {
        var apiKey = OfflineLicenseService.ResolveWebsiteAuthToken();
        if (string.IsNullOrWhiteSpace(apiKey)) return null;

        var endpoint = ResolvePlacementEndpoint();
        if (string.IsNullOrWhiteSpace(endpoint)) return null;

        try
        {
            using var client = BuildClient();
            using var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
            request.Headers.Add("X-API-Key", apiKey);

            using var response = await client.SendAsync(request, cancellationToken);
            if (response.StatusCode == HttpStatusCode.Unauthorized) return null;
            if (response.StatusCode == HttpStatusCode.BadRequest) return null;
            if (!response.IsSuccessStatusCode) return null;

            var json = await response.Content.ReadAsStringAsync(cancellationToken);
            var banner = ParseBottomBanner(json);
            if (banner == null) return null;
            if (banner.IsPlaceholder) return null;

            banner.ImageUrl = ResolveAbsoluteUrl(banner.ImageUrl);
            banner.TargetUrl = ResolveAbsoluteUrl(banner.TargetUrl);

            // If the download fails, ImagePath is the empty string but the banner is still
            // returned.
            banner.ImagePath = await EnsureLocalImageAsync(banner.ImageUrl, cancellationToken);
            return banner;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Expects a root object with an "ad" property, matched case-insensitively. A missing or null
    /// "ad", or malformed JSON, gives null.
    /// </summary>
    private static DesktopAdBanner? ParseBottomBanner(string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            var ad = TryGetProperty(root, "ad");
            if (ad == null || ad.Value.ValueKind == JsonValueKind.Null) return null;

            return ParseCandidate(ad.Value);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Each field accepts several alternative key spellings. The first listed name that is present
    /// with the right JSON kind wins. Checks are applied in this order: placement, active flag,
    /// schedule, and then the need for a title or an image.
    /// </summary>
    private static DesktopAdBanner? ParseCandidate(JsonElement item)
    {
        if (item.ValueKind != JsonValueKind.Object) return null;

        // GetString returns "" rather than null, so calling Trim here cannot fail on a missing
        // key.
        var placement = GetString(item, "placement", "zone", "Position", "Zone").Trim();
        if (string.IsNullOrWhiteSpace(placement)) placement = PlacementName;
        if (!string.Equals(placement, PlacementName, StringComparison.OrdinalIgnoreCase)) return null;

        // A missing or unreadable active flag counts as active.
        var isActive = GetBool(item, "isActive", "active", "enabled") ?? true;
        if (!isActive) return null;

        var startDate = GetString(item, "startDate", "start_date");
        var endDate = GetString(item, "endDate", "end_date", "expiresAt", "expires_at");
        // Dates that are missing or fail to parse impose no limit.
        if (!IsWithinSchedule(startDate, endDate)) return null;

        var title = GetString(item, "title", "name", "headline");
        var subtitle = GetString(item, "subtitle", "description", "body", "text");
        var imageUrl = GetString(item, "imageUrl", "image", "image_url", "bannerUrl", "banner_url");
        var targetUrl = GetString(item, "linkUrl", "targetUrl", "url", "target_url", "link");
        var ctaText = GetString(item, "ctaText", "buttonText", "cta", "button_text");
        // An ad needs at least a title or an image URL. Subtitle, CTA and title get fixed Arabic
        // default texts below when they are blank.
        if (string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(imageUrl)) return null;

        return new DesktopAdBanner
        {
            Id = GetInt(item, "id", "adId"),
            Title = string.IsNullOrWhiteSpace(title) ? "إعلان خاص" : title,
            Subtitle = string.IsNullOrWhiteSpace(subtitle) ? "اضغط لعرض تفاصيل الإعلان من الموقع." : subtitle,
            CtaText = string.IsNullOrWhiteSpace(ctaText) ? "اعرف المزيد" : ctaText,
            ImageUrl = imageUrl,
            TargetUrl = targetUrl,
            Placement = PlacementName,
            Priority = GetInt(item, "priority", "sortOrder", "sort_order")
        };
    }

    /// <summary>
    /// POSTs an empty JSON object to {base}/api/desktop/ads/{id}/view or /click. The response
    /// status is ignored, and the response is only disposed.
    /// </summary>
    private static async Task PostTrackingAsync(int adId, string action, CancellationToken cancellationToken)
    {
        var apiKey = OfflineLicenseService.ResolveWebsiteAuthToken();
        if (string.IsNullOrWhiteSpace(apiKey)) return;

        var baseUrl = ResolveDesktopApiBaseUrl();
        if (string.IsNullOrWhiteSpace(baseUrl)) return;

        var endpoint = $"{baseUrl}/ads/{adId}/{action}";
        try
        {
            using var client = BuildClient();
            using var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
            request.Headers.Add("X-API-Key", apiKey);
            request.Content = new StringContent("{}", Encoding.UTF8, "application/json");
            using var _ = await client.SendAsync(request, cancellationToken);
        }
        catch
        {
            // Non-blocking tracking only.
        }
    }

    /// <summary>
    /// The cache file name is the SHA-256 hex of the full image URL plus the extension, so one URL
    /// always maps to one file. When the URL path has no recognised extension, the freshness check
    /// is skipped, the image is downloaded every time, and the extension comes from the
    /// Content-Type header. Only png, jpg, jpeg, webp and bmp are stored; anything else returns "".
    /// </summary>
    private static async Task<string> EnsureLocalImageAsync(string? imageUrl, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(imageUrl)) return "";
        if (!Uri.TryCreate(imageUrl, UriKind.Absolute, out var uri)) return "";

        var cacheDir = GetCacheDirectory();
        Directory.CreateDirectory(cacheDir);

        var extension = NormalizeStaticImageExtension(Path.GetExtension(uri.AbsolutePath));
        var hashedName = ComputeHash(imageUrl);
        if (!string.IsNullOrWhiteSpace(extension))
        {
            var candidatePath = Path.Combine(cacheDir, hashedName + extension);
            // Example: a file last written 11 hours ago is returned as is. One written 13 hours
            // ago is downloaded again and overwritten.
            if (File.Exists(candidatePath) && File.GetLastWriteTimeUtc(candidatePath) >= DateTime.UtcNow - CacheFreshness)
            {
                return candidatePath;
            }
        }

        try
        {
            using var client = BuildClient();
            // ResponseHeadersRead lets the Content-Type be checked before the body is read.
            using var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            if (!response.IsSuccessStatusCode) return "";

            if (string.IsNullOrWhiteSpace(extension))
            {
                extension = NormalizeStaticImageExtension(GetExtensionFromContentType(response.Content.Headers.ContentType?.MediaType));
            }
            // A type outside the whitelist, such as image/gif, yields "" and nothing is written.
            if (string.IsNullOrWhiteSpace(extension)) return "";

            var finalPath = Path.Combine(cacheDir, hashedName + extension);
            var bytes = await response.Content.ReadAsByteArrayAsync(cancellationToken);
            await File.WriteAllBytesAsync(finalPath, bytes, cancellationToken);
            return finalPath;
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// A new client with a 15-second timeout is built for each request, and callers dispose it with
    /// using.
    /// </summary>
    private static HttpClient BuildClient()
    {
        return new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(15)
        };
    }

    /// <summary>
    /// The cache lives in an AdCache subfolder of the same LocalApplicationData\GaldaTia folder
    /// that holds the license record file.
    /// </summary>
    private static string GetCacheDirectory()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "GaldaTia",
            "AdCache");
    }

    private static string ResolvePlacementEndpoint()
    {
        var baseUrl = ResolveDesktopApiBaseUrl();
        if (string.IsNullOrWhiteSpace(baseUrl)) return "";
        return baseUrl + "/ads/placement/" + PlacementName;
    }

    private static string ResolveDesktopApiBaseUrl()
    {
        var baseUrl = ResolveWebsiteBaseUrl();
        if (string.IsNullOrWhiteSpace(baseUrl)) return "";
        // TrimEnd drops a trailing slash from the base so the joined path has no double slash.
        return baseUrl.TrimEnd('/') + "/api/desktop";
    }

    /// <summary>
    /// Absolute inputs pass through after Uri normalisation. Relative inputs are combined with the
    /// website base using Uri rules. The result is "" for blank input or when combining fails.
    /// </summary>
    private static string ResolveAbsoluteUrl(string? input)
    {
        if (string.IsNullOrWhiteSpace(input)) return "";
        var value = input.Trim();
        if (Uri.TryCreate(value, UriKind.Absolute, out var absolute)) return absolute.ToString();

        var websiteBase = ResolveWebsiteBaseUrl();
        if (string.IsNullOrWhiteSpace(websiteBase)) return "";
        if (!Uri.TryCreate(websiteBase, UriKind.Absolute, out var root)) return "";
        if (Uri.TryCreate(root, value, out var composed)) return composed.ToString();
        return "";
    }

    /// <summary>
    /// Reads the "baseUrl" property from the "syrotro_website_api_settings" JSON read through
    /// WebViewBridgeService. If the value is missing, blank or unparseable, it falls back to the
    /// built-in default URL.
    /// </summary>
    internal static string ResolveWebsiteBaseUrl()
    {
        try
        {
            var bridge = new WebViewBridgeService();
            var raw = bridge.Read("syrotro_website_api_settings");
            if (!string.IsNullOrWhiteSpace(raw))
            {
                using var doc = JsonDocument.Parse(raw);
                if (doc.RootElement.TryGetProperty("baseUrl", out var baseUrlProp))
                {
                    var baseUrl = baseUrlProp.GetString()?.Trim() ?? "";
                    if (!string.IsNullOrWhiteSpace(baseUrl)) return baseUrl;
                }
            }
        }
        catch
        {
            // fallback below
        }

        return "https://portal-site.example";
    }

    private static string ComputeHash(string value)
    {
        // The result is 64 lowercase hex characters, which is safe to use as a file name.
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(value));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    private static string NormalizeStaticImageExtension(string? extension)
    {
        // This is a whitelist that also normalises case, so ".JPG" becomes ".jpg". ".gif", null or
        // "" give "".
        var value = (extension ?? "").Trim().ToLowerInvariant();
        return value switch
        {
            ".png" => ".png",
            ".jpg" => ".jpg",
            ".jpeg" => ".jpeg",
            ".webp" => ".webp",
            ".bmp" => ".bmp",
            _ => ""
        };
    }

    private static string GetExtensionFromContentType(string? contentType)
    {
        // Note that image/jpeg maps to ".jpeg" while image/jpg maps to ".jpg".
        var value = (contentType ?? "").Trim().ToLowerInvariant();
        return value switch
        {
            "image/png" => ".png",
            "image/jpg" => ".jpg",
            "image/jpeg" => ".jpeg",
            "image/webp" => ".webp",
            "image/bmp" => ".bmp",
            _ => ""
        };
    }

    private static bool IsWithinSchedule(string? startDate, string? endDate)
    {
        // Only calendar dates are compared against the UTC date. An ad whose end date is today is
        // still shown, and one starting tomorrow is hidden.
        var today = DateTime.UtcNow.Date;
        if (DateTime.TryParse(startDate, out var start) && start.Date > today) return false;
        if (DateTime.TryParse(endDate, out var end) && end.Date < today) return false;
        return true;
    }

    // ── JSON helpers ────────────────────────────────────────────
    private static JsonElement? TryGetProperty(JsonElement element, string propertyName)
    {
        // Names match case-insensitively, and the first matching property wins. A non-object
        // element gives null.
        if (element.ValueKind != JsonValueKind.Object) return null;
        foreach (var prop in element.EnumerateObject())
        {
            if (string.Equals(prop.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                return prop.Value;
        }
        return null;
    }

    private static string GetString(JsonElement element, params string[] names)
    {
        // A key that is present with the wrong kind is skipped. For example, "title": 5 falls
        // through to "name".
        foreach (var name in names)
        {
            var prop = TryGetProperty(element, name);
            if (prop == null) continue;
            if (prop.Value.ValueKind == JsonValueKind.String)
                return prop.Value.GetString() ?? "";
        }
        return "";
    }

    private static int GetInt(JsonElement element, params string[] names)
    {
        foreach (var name in names)
        {
            var prop = TryGetProperty(element, name);
            if (prop == null) continue;
            // Fractional or out-of-range numbers fail TryGetInt32 and fall through. Numeric
            // strings such as "7" are parsed. The default is 0.
            if (prop.Value.ValueKind == JsonValueKind.Number && prop.Value.TryGetInt32(out var intValue))
                return intValue;
            if (prop.Value.ValueKind == JsonValueKind.String && int.TryParse(prop.Value.GetString(), out var parsed))
                return parsed;
        }
        return 0;
    }

    private static bool? GetBool(JsonElement element, params string[] names)
    {
        foreach (var name in names)
        {
            var prop = TryGetProperty(element, name);
            if (prop == null) continue;
            // Accepts JSON true or false, numbers (non-zero means true), and the strings
            // "true"/"false" in any case as well as "1"/"0". Returns null when no listed key gives
            // a value.
            if (prop.Value.ValueKind == JsonValueKind.True) return true;
            if (prop.Value.ValueKind == JsonValueKind.False) return false;
            if (prop.Value.ValueKind == JsonValueKind.Number && prop.Value.TryGetInt32(out var intValue))
                return intValue != 0;
            if (prop.Value.ValueKind == JsonValueKind.String)
            {
                var value = prop.Value.GetString() ?? "";
                if (bool.TryParse(value, out var boolValue)) return boolValue;
                if (value == "1") return true;
                if (value == "0") return false;
            }
        }
        return null;
    }
}
