using GaldaTia.Models;
using GaldaTia.ViewModels;
using Xunit;

namespace GaldaTia.Tests;

public class ClientsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so CreateStarted runs before every test.
    /// </summary>
    public ClientsTests() => TestDatabase.CreateStarted();

    [Fact]
    public void AddedClientsAppearInListByName()
    {
        // AddClient returns null on success and a message when it refuses.
        Assert.Null(ClientsViewModel.AddClient(new Client { Name = "ورثة سالم", Mobile = "0511111111", IsGroup = true, GroupName = "ورثة سالم", GroupRole = "ورثة" }));
        Assert.Null(ClientsViewModel.AddClient(new Client { Name = "أحمد", Mobile = "0522222222", Role = "مشتري" }));

        var clients = new ClientsViewModel().Clients;
        // The group was added first but comes second, so the list is ordered by name, not by
        // insertion.
        Assert.Equal(new[] { "أحمد", "ورثة سالم" }, clients.Select(c => c.Name));
        Assert.True(clients[1].IsGroup);
        Assert.Equal("ورثة", clients[1].GroupRole);
    }

    [Fact]
    public void AddClientRefusesNoNameAndDuplicateMobileButNotTwoWithoutMobile()
    {
        // A blank name is refused, and the refused client does not take its mobile, which سعيد
        // then gets.
        Assert.NotNull(ClientsViewModel.AddClient(new Client { Name = " ", Mobile = "0533333333" }));
        Assert.Null(ClientsViewModel.AddClient(new Client { Name = "سعيد", Mobile = "0533333333" }));
        Assert.NotNull(ClientsViewModel.AddClient(new Client { Name = "سعيد آخر", Mobile = "0533333333" }));
        // Empty mobiles are not treated as duplicates. The count of 3 is سعيد plus the two clients
        // without a mobile.
        Assert.Null(ClientsViewModel.AddClient(new Client { Name = "بلا جوال 1", Mobile = "" }));
        Assert.Null(ClientsViewModel.AddClient(new Client { Name = "بلا جوال 2", Mobile = "" }));
        Assert.Equal(3, TestDatabase.Scalar("SELECT COUNT(*) FROM Clients"));
    }

    [Fact]
    public void RequestDistrictsReadBackAndBadJsonMeansNoConstraint()
    {
        using (var db = new SyrotroDbContext())
        {
            var client = new Client { Name = "طالب", Mobile = "0544444444" };
            db.Clients.Add(client);
            db.SaveChanges();
            db.ClientRequests.Add(new ClientRequest { ClientId = client.Id, City = "الرياض", DistrictsJson = System.Text.Json.JsonSerializer.Serialize(new[] { "النخيل", "الملقا" }) });
            // Plain text that is not JSON gives no district constraint instead of throwing.
            db.ClientRequests.Add(new ClientRequest { ClientId = client.Id, City = "الرياض", DistrictsJson = "النخيل" });
            db.SaveChanges();
        }
        using var check = new SyrotroDbContext();
        var requests = check.ClientRequests.OrderBy(r => r.Id).ToList();
        Assert.Equal(new[] { "النخيل", "الملقا" }, requests[0].Districts);
        Assert.False(requests[1].HasDistrictConstraint);
    }
}
