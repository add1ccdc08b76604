using System.Text.Json;
using GaldaTia.Models;
using GaldaTia.Services;
using Microsoft.Data.Sqlite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GaldaTia.Tests;

/// <summary>
/// ملف SQLite مؤقت يصل إليه البرنامج كما يصل إلى قاعدته: config.json بجانب الملفات التنفيذية،
/// ثم خطوات بدء البرنامج على القاعدة (EnsureCreated ثم ApplySafeAlterTables ثم V2SchemaMigration).
/// </summary>
public static class TestDatabase
{
    public static string CreateStarted()
    {
        var path = Path.Combine(Path.GetTempPath(), $"galdatia_{Guid.NewGuid():N}.sqlite");
        // Every test shares this config.json beside the test binaries, which is why parallel test
        // runs are disabled for the assembly.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "config.json"),
            JsonSerializer.Serialize(new Dictionary<string, string> { ["DatabasePath"] = path }));
        using (var db = new SyrotroDbContext())
        {
            // Same order as program start: create the tables, apply the alterations, then run the
            // migration on a raw connection.
            db.Database.EnsureCreated();
            db.ApplySafeAlterTables();
        }
        using var conn = new SqliteConnection(SyrotroDbContext.GetConnectionString());
        conn.Open();
        V2SchemaMigration.Apply(conn);
        return path;
    }

    public static long Scalar(string sql)
    {
        using var conn = new SqliteConnection(SyrotroDbContext.GetConnectionString());
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        // COUNT(*) comes back as a long; Convert also handles other numeric results.
        return Convert.ToInt64(cmd.ExecuteScalar());
    }
}
