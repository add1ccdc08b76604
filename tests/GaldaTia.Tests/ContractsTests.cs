using GaldaTia.Models;
using GaldaTia.Services;
using Xunit;

namespace GaldaTia.Tests;

public class ContractsTests
{
    public ContractsTests() => TestDatabase.CreateStarted();

    /// <summary>
    /// The caller owns the returned context and must dispose it. The entities are already saved, so
    /// their Ids are set.
    /// </summary>
    private static (SyrotroDbContext db, Client a, Client b, Property p) Seed()
    {
        var db = new SyrotroDbContext();
        var a = new Client { Name = "سالم", Mobile = "0501000001" };
        var b = new Client { Name = "ناصر", Mobile = "0501000002" };
        var p = new Property { Type = "سكني", City = "الرياض" };
        db.AddRange(a, b, p);
        db.SaveChanges();
        return (db, a, b, p);
    }

    [Fact]
    public void DefaultTemplatesAreSeededOnce()
    {
        // Calling ApplySafeAlterTables again adds no templates, so the total stays at the three
        // defaults.
        Assert.Equal(3, TestDatabase.Scalar("SELECT COUNT(*) FROM ContractTemplates WHERE IsDefault = 1"));
        using (var db = new SyrotroDbContext()) db.ApplySafeAlterTables();
        Assert.Equal(3, TestDatabase.Scalar("SELECT COUNT(*) FROM ContractTemplates"));
    }

    [Fact]
    public void RentAndSaleContractsWriteTheirFilesUnderDocumentsBasePath()
    {
        // Unique temp names keep repeated or parallel runs from sharing files.
        var root = Path.Combine(Path.GetTempPath(), $"galdatia_docs_{Guid.NewGuid():N}");
        var image = Path.Combine(Path.GetTempPath(), $"galdatia_{Guid.NewGuid():N}.png");
        File.WriteAllText(image, "صورة");
        var (db, landlord, tenant, p) = Seed();
        using var _ = db;
        // This Setting is saved with the contracts below, before the link services read
        // DocumentsBasePath.
        db.Settings.Add(new Setting { DocumentsBasePath = root });
        var rent = new Contract { PropertyId = p.Id, ClientId = tenant.Id, LandlordClientId = landlord.Id,
            ContractImagePath = image, Witness1Name = "شاهد أول" };
        var sale = new SaleContract { PropertyId = p.Id, SellerClientId = landlord.Id, BuyerClientId = tenant.Id,
            OfficeSignatoryName = "مدير" };
        db.AddRange(rent, sale);
        db.SaveChanges();

        ContractFileLinkService.LinkRentContract(db, rent);
        ContractFileLinkService.LinkSaleContract(db, sale);

        // Files go per property, per client as Client_<name>, per witness with spaces turned into
        // underscores, and per office signatory. The contract image is copied as
        // signed-contract.png under <name>_files.
        var r = $"RentContract_{rent.Id}";
        Assert.True(File.Exists(Path.Combine(root, $"Property_{p.Id}", "ملفات", "Contracts", r + ".txt")));
        Assert.True(File.Exists(Path.Combine(root, "Client_سالم", "Contracts", r + "_files", "signed-contract.png")));
        Assert.Contains("Tenant: ناصر", File.ReadAllText(Path.Combine(root, "Client_ناصر", "Contracts", r + ".txt")));
        Assert.True(File.Exists(Path.Combine(root, "Witnesses", "Witness_شاهد_أول", "Contracts", r + "_files", "signed-contract.png")));
        var s = $"SaleContract_{sale.Id}";
        Assert.Contains("Seller: سالم", File.ReadAllText(Path.Combine(root, "Client_ناصر", "Contracts", s + ".txt")));
        Assert.True(File.Exists(Path.Combine(root, "OfficeSignatories", "Office_مدير", "Contracts", s + ".txt")));
    }

    [Fact]
    public void RentIsSplitByOwnershipSharesWithCommissionToAgency()
    {
        var (db, a, b, p) = Seed();
        using var _ = db;
        // Worked numbers: rent 1000 at 10% commission gives 100 to the agency. The net 900 splits
        // 60/40 into 540 and 360.
        db.Ownerships.AddRange(new Ownership { PropertyId = p.Id, ClientId = a.Id, Percentage = 60 },
                               new Ownership { PropertyId = p.Id, ClientId = b.Id, Percentage = 40 });
        var c = new Contract { PropertyId = p.Id, ClientId = a.Id, CommissionRate = 10 };
        db.Contracts.Add(c);
        db.SaveChanges();

        var result = LedgerService.ProcessRentPayment(db, c.Id, 1, 1000);

        Assert.True(result.Success, result.Message);
        // EntriesWritten counts the two owner entries; the agency entry is not included.
        Assert.Equal(2, result.EntriesWritten);
        Assert.Equal(540m, db.ClientLedger.Single(e => e.ClientId == a.Id).Amount);
        Assert.Equal(360m, db.ClientLedger.Single(e => e.ClientId == b.Id).Amount);
        Assert.Equal(100m, db.AgencyLedger.Single(e => e.RelatedContractId == c.Id).Amount);
    }

    [Fact]
    public void SingleOwnerGetsEachInstallmentOnceAndARepeatIsRefused()
    {
        var (db, a, _, p) = Seed();
        using var _db = db;
        // With no Ownership rows and zero commission, the contract's client receives the whole
        // 500.
        var c = new Contract { PropertyId = p.Id, ClientId = a.Id, CommissionRate = 0 };
        db.Contracts.Add(c);
        db.SaveChanges();

        Assert.True(LedgerService.ProcessRentPayment(db, c.Id, 1, 500).Success);
        Assert.True(LedgerService.ProcessRentPayment(db, c.Id, 2, 500).Success);
        // A repeated installment number is refused and writes nothing. That leaves two rows, with
        // a final balance of 500 + 500 = 1000.
        Assert.False(LedgerService.ProcessRentPayment(db, c.Id, 1, 500).Success);

        Assert.Equal(1000m, db.ClientLedger.Where(e => e.ClientId == a.Id).OrderBy(e => e.Id).ToList().Last().BalanceAfter);
        Assert.Equal(2, db.ClientLedger.Count());
    }

    [Fact]
    public void SalePaymentCreditsSellerNetAndAgencyCommission()
    {
        var (db, seller, buyer, p) = Seed();
        using var _ = db;
        // Worked numbers: 2.5% of 100000 is 2500 for the agency, and the seller is credited 97500
        // as sale_split.
        var sc = new SaleContract { PropertyId = p.Id, SellerClientId = seller.Id, BuyerClientId = buyer.Id, CommissionRate = 2.5m };
        db.SaleContracts.Add(sc);
        db.SaveChanges();

        var result = LedgerService.ProcessSalePayment(db, sc.Id, 100000);

        Assert.True(result.Success, result.Message);
        Assert.Equal(2500m, result.CommissionAmount);
        Assert.Equal(97500m, db.ClientLedger.Single(e => e.ClientId == seller.Id && e.ReferenceType == "sale_split").Amount);
        Assert.Equal(2500m, db.AgencyLedger.Single().Amount);
    }

    [Fact]
    public void MissingContractIsRefused()
    {
        using var db = new SyrotroDbContext();
        // Unknown contract Ids return a message instead of throwing, and no ledger row is written.
        Assert.Equal("العقد غير موجود.", LedgerService.ProcessRentPayment(db, 999, 1, 100).Message);
        Assert.Equal("عقد البيع غير موجود.", LedgerService.ProcessSalePayment(db, 999, 100).Message);
        Assert.Empty(db.ClientLedger);
    }
}
