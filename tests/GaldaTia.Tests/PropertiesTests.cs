/*
 * Checks that deleting a property saved with its full graph of owners, coordinates, units, bounds,
 * attachments and instalments leaves no child rows while its client owners remain.
 */
using GaldaTia.Models;
using Xunit;

namespace GaldaTia.Tests;

public class PropertiesTests
{
    /// <summary>
    /// Each test starts on a new database file.
    /// </summary>
    public PropertiesTests() => TestDatabase.CreateStarted();

    [Fact]
    public void DeletingASavedPropertyRemovesItsOwnershipsUnitsBoundsAndAttachments()
    {
        // الرسم الكامل كما يحفظه AddPropertyViewModel.SaveProperty: ملاك بمجموع 100 % وحدود ووحدات ومرفق ودفعات
        int id;
        using (var db = new SyrotroDbContext())
        {
            var a = new Client { Name = "مالك أ", Mobile = "0500000011" };
            var b = new Client { Name = "مالك ب", Mobile = "0500000012" };
            db.Clients.AddRange(a, b);
            // The clients are saved first so that their generated Ids can be used in the ownership
            // rows.
            db.SaveChanges();
            var property = new Property
            {
                Type = "سكني", OfferType = "بيع", City = "الرياض", OwnerClientId = a.Id, IsInstallmentPayment = true,
                Ownerships = new List<Ownership> { new() { ClientId = a.Id, Percentage = 60 }, new() { ClientId = b.Id, Percentage = 40 } },
                Coordinates = new List<Coordinate> { new() { PointNumber = 1 } },
                Units = new List<Unit> { new() { UnitNumber = "1" } },
                Bounds = new List<PropertyBound> { new() { Direction = "شمال" }, new() { Direction = "جنوب" } },
                Attachments = new List<PropertyAttachment> { new() { FileName = "صك_1.pdf", FilePath = "/tmp/صك_1.pdf", UploadDate = DateTime.Now, Description = "صك_1" } },
                PropertyInstallments = new List<PropertyInstallment> { new() { Name = "الدفعة 1", Amount = 1000, Notes = "" } },
            };
            db.Properties.Add(property);
            db.SaveChanges();
            id = property.Id;
        }
        Assert.Equal(2, TestDatabase.Scalar($"SELECT COUNT(*) FROM Ownerships WHERE PropertyId={id}"));

        // كما يحذف PropertiesViewModel.DeleteProperty
        using (var db = new SyrotroDbContext())
        {
            // Only the property row is loaded here, and its child rows are not tracked by this
            // context. The counts below pass only if the database removes those rows along with
            // the property.
            db.Properties.Remove(db.Properties.Find(id));
            db.SaveChanges();
        }

        foreach (var table in new[] { "Ownerships", "Coordinates", "Units", "PropertyBounds", "PropertyAttachments", "PropertyInstallments" })
            Assert.True(TestDatabase.Scalar($"SELECT COUNT(*) FROM {table}") == 0, table);
        // Deleting the property must not delete the clients that owned it.
        Assert.Equal(2, TestDatabase.Scalar("SELECT COUNT(*) FROM Clients"));
    }
}
