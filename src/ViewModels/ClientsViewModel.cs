/*
 * Keeps an observable list of clients ordered by name and loaded from the database, and checks and
 * stores new clients.
 */
using System.Collections.ObjectModel;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    /// <summary>قائمة العملاء مرتبة بالاسم.</summary>
    public class ClientsViewModel
    {
        public ObservableCollection<Client> Clients { get; } = new();

        public ClientsViewModel() { LoadClients(); }

        public void LoadClients()
        {
            // Clearing first makes a reload replace the list rather than add duplicates. The query
            // sorts by name and is materialized before the context is disposed.
            Clients.Clear();
            using var db = new SyrotroDbContext();
            foreach (var c in db.Clients.OrderBy(c => c.Name).ToList()) Clients.Add(c);
        }

        /// <summary>يحفظ عميلاً جديداً؛ يعيد رسالة المنع أو null عند الحفظ.</summary>
        public static string AddClient(Client client)
        {
            if (string.IsNullOrWhiteSpace(client.Name)) return "اسم العميل إلزامي.";
            using var db = new SyrotroDbContext();
            if (!string.IsNullOrWhiteSpace(client.Mobile))
            {
                // The duplicate check runs only when a mobile number is given and looks for an
                // exact match, so several clients may have a blank number. Exceptions from
                // SaveChanges go back to the caller.
                var existing = db.Clients.FirstOrDefault(c => c.Mobile == client.Mobile);
                if (existing != null) return "رقم الجوال مسجل مسبقاً للعميل '" + existing.Name + "' برقم (" + existing.Id + ").";
            }
            db.Clients.Add(client);
            db.SaveChanges();
            return null;
        }
    }
}
