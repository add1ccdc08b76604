using GaldaTia.Models;
using Xunit;

namespace GaldaTia.Tests;

public class FinanceTests
{
    public FinanceTests() => TestDatabase.CreateStarted();

    // السند المحفوظ في الخزينة (كما يحفظه ReceiptViewModel) تقرؤه التقارير من Vouchers بإشارته وتاريخه وفرعه،
    // وعرض Vouchers القديم (بلا فرع) في قاعدة قائمة يُستبدل عند البدء
    [Fact]
    public void TreasuryRowsReadBackFromVouchersWithSignDateAndBranch()
    {
        // This rebuilds Vouchers in an older shape: branch columns are NULL and amounts are
        // unsigned. ApplySafeAlterTables must replace it. The trailing SELECT 0 gives Scalar a
        // result to read.
        TestDatabase.Scalar(@"DROP VIEW Vouchers; CREATE VIEW Vouchers AS SELECT Id, TransactionDate AS CreatedAt, Description, NULL AS Notes, Type, Amount, NULL AS BranchId, NULL AS BranchName FROM Treasury; SELECT 0");
        using (var db = new SyrotroDbContext())
        {
            db.ApplySafeAlterTables();
        }
        using (var db = new SyrotroDbContext())
        {
            db.TreasuryTransactions.Add(new TreasuryTransaction { Type = "إيراد", Amount = 500m, TransactionDate = new DateTime(2024, 3, 5), Description = "سند قبض", BranchId = 7, BranchName = "فرع الشمال" });
            db.TreasuryTransactions.Add(new TreasuryTransaction { Type = "مصروف", Amount = 200m, TransactionDate = new DateTime(2024, 3, 6), Description = "سند صرف" });
            db.SaveChanges();
        }
        Assert.Equal(500, TestDatabase.Scalar("SELECT Amount FROM Vouchers WHERE DATE(CreatedAt) = '2024-03-05'"));
        // An expense saved as 200 reads back as -200; the sign comes from Type.
        Assert.Equal(-200, TestDatabase.Scalar("SELECT Amount FROM Vouchers WHERE DATE(CreatedAt) = '2024-03-06'"));
        Assert.Equal(500, TestDatabase.Scalar("SELECT Amount FROM Vouchers WHERE BranchId = 7 AND BranchName = 'فرع الشمال'"));
    }

    // الأعمدة التي تختارها استعلامات ReportsViewModel الثلاثة موجودة بعد ApplySafeAlterTables
    [Fact]
    public void ReportQueriesFindTheirColumns()
    {
        // These are only run and their counts ignored. A missing column makes SQLite throw, which
        // fails the test.
        TestDatabase.Scalar("SELECT COUNT(*) FROM (SELECT TaxType, BaseRentAmount, TaxAmount, CreatedAt, BranchId FROM Contracts)");
        TestDatabase.Scalar("SELECT COUNT(*) FROM (SELECT CreatedAt, Description, Notes, Type, Amount, BranchId, BranchName FROM Vouchers)");
        TestDatabase.Scalar("SELECT COUNT(*) FROM (SELECT BranchName, FinalCost, EstimatedCost, CreatedAt FROM MaintenanceTickets)");
        TestDatabase.Scalar("SELECT COUNT(*) FROM (SELECT TransactionDate, Description, EntryType, Amount FROM ClientLedger)");
    }
}
