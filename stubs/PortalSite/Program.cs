// PortalSite: بديل صغير لموقع المكتب (portal-site.example) على منفذ محلي، للتجربة على جهاز المطوّر فقط.
// يخدم صفحة الموقع التي تفتحها البوابة، والمسارات الثلاثة التي يطلبها البرنامج من الموقع (تشترط الترويسة X-API-Key = apiKey):
//   GET  /  → index.html: عنصر لكل إجراء من إجراءات البوابة (WebMessageReceived) مع عرض الردود
//   GET  /api/desktop/ads/placement/desktop_portal_bottom_banner  → {"ad": أول إعلان فعّال في ads.json لهذا الموضع} (أو null)
//   POST /api/desktop/ads/{id}/view  و  /api/desktop/ads/{id}/click  → تُعدّ في الذاكرة وتُطبع في الطرفية
//   POST /api/desktop/backups/upload  (multipart: backupFile + createdAtUtc) → يُحفظ الملف في مجلد uploads
// التشغيل: dotnet run --project stubs/PortalSite  [-- --urls http://127.0.0.1:5080 --apiKey dev-key --ads ملف.json --uploads مجلد]

using System.Collections.Concurrent;
using System.Text.Json;

var app = WebApplication.Create(args);
var apiKey = app.Configuration["apiKey"] ?? "dev-key";
var adsFile = app.Configuration["ads"] ?? Path.Combine(AppContext.BaseDirectory, "ads.json");
var uploads = Path.GetFullPath(app.Configuration["uploads"] ?? "PortalSite_uploads");
var counts = new ConcurrentDictionary<string, int>();

bool Authorized(HttpRequest req) => req.Headers["X-API-Key"] == apiKey;

app.MapGet("/", () => Results.File(Path.Combine(AppContext.BaseDirectory, "index.html"), "text/html; charset=utf-8"));

app.MapGet("/api/desktop/ads/placement/{placement}", (HttpRequest req, string placement) =>
{
    if (!Authorized(req)) return Results.Unauthorized();
    using var doc = JsonDocument.Parse(File.ReadAllText(adsFile));
    var ad = doc.RootElement.EnumerateArray().Select(a => a.Clone()).FirstOrDefault(a =>
        a.TryGetProperty("placement", out var p) && p.GetString() == placement &&
        a.TryGetProperty("isActive", out var active) && active.ValueKind == JsonValueKind.True);
    return Results.Json(new { ad = ad.ValueKind == JsonValueKind.Undefined ? (object)null : ad });
});

app.MapPost("/api/desktop/ads/{id:int}/{action:regex(^(view|click)$)}", (HttpRequest req, int id, string action) =>
{
    if (!Authorized(req)) return Results.Unauthorized();
    var count = counts.AddOrUpdate($"{id}/{action}", 1, (_, n) => n + 1);
    Console.WriteLine($"ad {id} {action}: {count}");
    return Results.Json(new { ok = true, count });
});

app.MapPost("/api/desktop/backups/upload", async (HttpRequest req) =>
{
    if (!Authorized(req)) return Results.Unauthorized();
    var form = await req.ReadFormAsync();
    var file = form.Files["backupFile"];
    if (file == null) return Results.BadRequest(new { error = "backupFile missing" });
    Directory.CreateDirectory(uploads);
    var path = Path.Combine(uploads, Path.GetFileName(file.FileName));
    await using (var stream = File.Create(path)) await file.CopyToAsync(stream);
    Console.WriteLine($"backup {file.FileName} ({file.Length} bytes, createdAtUtc={form["createdAtUtc"]}) → {path}");
    return Results.Json(new { ok = true });
});

Console.WriteLine($"PortalSite: apiKey={apiKey} ads={adsFile} uploads={uploads}");
app.Run(app.Configuration["urls"] ?? "http://127.0.0.1:5080");
