/*
 * Copies a saved rent or sale contract into a folder tree on disk so that every party to it gets
 * its own copy. Each public method loads the property and client rows, builds a plain-text
 * summary, and collects the signed contract image and both witness ID images as shared
 * attachments. The same bundle is then written under the property folder, each party's client
 * folder, and each agent, office signatory and named witness folder. All folders sit under a root
 * read from the first settings row, or under a folder beside the application when that value is
 * empty or cannot be read. A bundle is a summary .txt file plus a sibling "_files" folder holding
 * copies of the attachments that exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GaldaTia.Models;

namespace GaldaTia.Services;

public static class ContractFileLinkService
{
    /// <summary>
    /// A null db or contract makes this a no-op. An id of zero or below skips the lookup, so that
    /// party stays null and its client and agent folders are not written.
    /// </summary>
    public static void LinkRentContract(SyrotroDbContext db, Contract contract)
    {
        if (db == null || contract == null) return;

        var property = contract.PropertyId > 0 ? db.Properties.Find(contract.PropertyId) : null;
        var tenant = contract.ClientId > 0 ? db.Clients.Find(contract.ClientId) : null;
        var landlord = contract.LandlordClientId > 0 ? db.Clients.Find(contract.LandlordClientId) : null;
        // The title names both the summary file and its "_files" folder, so linking the same
        // contract again overwrites the earlier bundle rather than adding a second one.
        var title = $"RentContract_{contract.Id}";
        var summary = BuildRentSummary(contract, property, landlord, tenant);
        // Any of these paths may be null or point to a missing file. WriteBundle drops those at
        // copy time, so no check is needed here.
        var files = new List<FileAttachment>
        {
            new(contract.ContractImagePath, "signed-contract"),
            new(contract.Witness1ImagePath, "witness1-id"),
            new(contract.Witness2ImagePath, "witness2-id")
        };

        WritePropertyBundle(db, contract.PropertyId, title, summary, files);
        WriteClientBundle(db, landlord, title, summary, files);
        WriteClientBundle(db, tenant, title, summary, files);
        // Each agent folder gets the shared files plus that agent's own attachments. The side
        // label keeps file names apart, for example landlord-poa and tenant-poa.
        foreach (var agent in GetAgentRecords(db, landlord, "landlord")) WritePersonBundle(db, "Agents", agent.FolderName, title, summary, files.Concat(agent.Attachments));
        foreach (var agent in GetAgentRecords(db, tenant, "tenant")) WritePersonBundle(db, "Agents", agent.FolderName, title, summary, files.Concat(agent.Attachments));
        foreach (var witness in GetWitnessRecords(
                     (contract.Witness1Name, contract.Witness1Identity, contract.Witness1ImagePath, "witness1"),
                     (contract.Witness2Name, contract.Witness2Identity, contract.Witness2ImagePath, "witness2")))
        {
            WritePersonBundle(db, "Witnesses", witness.FolderName, title, summary, files.Concat(witness.Attachments));
        }
    }

    /// <summary>
    /// Follows the same flow as LinkRentContract with seller and buyer in place of landlord and
    /// tenant. It also writes an office signatory folder when a signatory name is set.
    /// </summary>
    public static void LinkSaleContract(SyrotroDbContext db, SaleContract contract)
    {
        if (db == null || contract == null) return;

        var property = contract.PropertyId > 0 ? db.Properties.Find(contract.PropertyId) : null;
        var seller = contract.SellerClientId > 0 ? db.Clients.Find(contract.SellerClientId) : null;
        var buyer = contract.BuyerClientId > 0 ? db.Clients.Find(contract.BuyerClientId) : null;
        var title = $"SaleContract_{contract.Id}";
        var summary = BuildSaleSummary(contract, property, seller, buyer);
        var files = new List<FileAttachment>
        {
            new(contract.ContractImagePath, "signed-contract"),
            new(contract.Witness1ImagePath, "witness1-id"),
            new(contract.Witness2ImagePath, "witness2-id")
        };

        WritePropertyBundle(db, contract.PropertyId, title, summary, files);
        WriteClientBundle(db, seller, title, summary, files);
        WriteClientBundle(db, buyer, title, summary, files);
        foreach (var agent in GetAgentRecords(db, seller, "seller")) WritePersonBundle(db, "Agents", agent.FolderName, title, summary, files.Concat(agent.Attachments));
        foreach (var agent in GetAgentRecords(db, buyer, "buyer")) WritePersonBundle(db, "Agents", agent.FolderName, title, summary, files.Concat(agent.Attachments));
        if (!string.IsNullOrWhiteSpace(contract.OfficeSignatoryName))
        {
            // The office signatory has no attachments of its own, so its folder receives only the
            // shared contract and witness files.
            var officeRecord = new
            {
                FolderName = "Office_" + SanitizePathSegment(contract.OfficeSignatoryName),
                Attachments = new List<FileAttachment>()
            };
            WritePersonBundle(db, "OfficeSignatories", officeRecord.FolderName, title, summary, files.Concat(officeRecord.Attachments));
        }
        foreach (var witness in GetWitnessRecords(
                     (contract.Witness1Name, contract.Witness1Identity, contract.Witness1ImagePath, "witness1"),
                     (contract.Witness2Name, contract.Witness2Identity, contract.Witness2ImagePath, "witness2")))
        {
            WritePersonBundle(db, "Witnesses", witness.FolderName, title, summary, files.Concat(witness.Attachments));
        }
    }

    private static string BuildRentSummary(Contract contract, Property property, Client landlord, Client tenant)
    {
        var sb = new StringBuilder();
        sb.AppendLine("Contract Type: Rent");
        sb.AppendLine($"Contract Id: {contract.Id}");
        // The timestamp comes from the local clock at link time, so every relink rewrites this
        // line even when nothing else changed.
        sb.AppendLine($"Saved At: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine($"Property Id: {contract.PropertyId}");
        // When the property is missing, both values are null and the line reads "Property:  - ".
        sb.AppendLine($"Property: {property?.Type} - {property?.City}");
        sb.AppendLine($"Landlord: {FormatClient(landlord)}");
        sb.AppendLine($"Tenant: {FormatClient(tenant)}");
        sb.AppendLine($"Start Date: {contract.StartDate:yyyy-MM-dd}");
        sb.AppendLine($"End Date: {contract.EndDate:yyyy-MM-dd}");
        sb.AppendLine($"Periodic Rent: {contract.PeriodicRentAmount:N2} {contract.RentCurrency}");
        sb.AppendLine($"Total Amount: {contract.TotalAmount:N2}");
        sb.AppendLine($"Commission: {contract.CommissionAmount:N2}");
        sb.AppendLine($"Witness 1: {contract.Witness1Name} | {contract.Witness1Identity}");
        sb.AppendLine($"Witness 2: {contract.Witness2Name} | {contract.Witness2Identity}");
        sb.AppendLine($"Notes: {contract.Notes}");
        return sb.ToString();
    }

    private static string BuildSaleSummary(SaleContract contract, Property property, Client seller, Client buyer)
    {
        var sb = new StringBuilder();
        sb.AppendLine("Contract Type: Sale");
        sb.AppendLine($"Contract Id: {contract.Id}");
        sb.AppendLine($"Saved At: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine($"Property Id: {contract.PropertyId}");
        sb.AppendLine($"Property: {property?.Type} - {property?.City}");
        sb.AppendLine($"Seller: {FormatClient(seller)}");
        sb.AppendLine($"Buyer: {FormatClient(buyer)}");
        sb.AppendLine($"Contract Date: {contract.ContractDate:yyyy-MM-dd}");
        sb.AppendLine($"Total Price: {contract.TotalPrice:N2} {contract.PriceCurrency}");
        sb.AppendLine($"Commission: {contract.CommissionAmount:N2} {contract.CommissionCurrency}");
        sb.AppendLine($"Office Signatory: {contract.OfficeSignatoryName} | {contract.OfficeSignatoryIdentity}");
        sb.AppendLine($"Witness 1: {contract.Witness1Name} | {contract.Witness1Identity}");
        sb.AppendLine($"Witness 2: {contract.Witness2Name} | {contract.Witness2Identity}");
        sb.AppendLine($"Notes: {contract.Notes}");
        return sb.ToString();
    }

    /// <summary>
    /// A non-blank group name takes precedence over the person's name. Trim removes only the outer
    /// whitespace, so empty fields keep their separators: Name "A", IdentityNumber "123" and a null
    /// Mobile give "A | 123 |".
    /// </summary>
    private static string FormatClient(Client client)
    {
        if (client == null) return "";
        var name = string.IsNullOrWhiteSpace(client.GroupName) ? client.Name : client.GroupName;
        return $"{name} | {client.IdentityNumber} | {client.Mobile}".Trim();
    }

    /// <summary>
    /// The label becomes the stem of the copied file's name, so attachments in one bundle need
    /// distinct labels or they overwrite each other.
    /// </summary>
    private readonly record struct FileAttachment(string SourcePath, string Label);
    private readonly record struct PersonRecord(string FolderName, IEnumerable<FileAttachment> Attachments);

    private static void WritePropertyBundle(SyrotroDbContext db, int propertyId, string title, string summary, IEnumerable<FileAttachment> attachments)
    {
        if (propertyId <= 0) return;
        var root = ResolveRoot(db);
        // A fixed folder name sits between the property folder and Contracts. Keep it unchanged so
        // existing property folders are still used.
        var targetDir = Path.Combine(root, $"Property_{propertyId}", "ملفات", "Contracts");
        WriteBundle(targetDir, title, summary, attachments);
    }

    private static void WriteClientBundle(SyrotroDbContext db, Client client, string title, string summary, IEnumerable<FileAttachment> attachments)
    {
        if (client == null) return;
        var root = ResolveRoot(db);
        // The folder is keyed on the client's name and falls back to the id only when Name is
        // null. For example, Name null with Id 7 gives "Client_7", while a blank name becomes
        // "Client_Unknown" through the sanitizer.
        var targetDir = Path.Combine(root, $"Client_{SanitizePathSegment(client.Name ?? client.Id.ToString())}", "Contracts");
        WriteBundle(targetDir, title, summary, attachments);
    }

    /// <summary>
    /// There is no null check here, so callers must pass a folder name that is already sanitized
    /// and a known category.
    /// </summary>
    private static void WritePersonBundle(SyrotroDbContext db, string category, string folderName, string title, string summary, IEnumerable<FileAttachment> attachments)
    {
        var root = ResolveRoot(db);
        var targetDir = Path.Combine(root, category, folderName, "Contracts");
        WriteBundle(targetDir, title, summary, attachments);
    }

    private static void WriteBundle(string targetDir, string title, string summary, IEnumerable<FileAttachment> attachments)
    {
        // CreateDirectory does nothing if the folder already exists, so repeated links reuse it.
        Directory.CreateDirectory(targetDir);
        var summaryPath = Path.Combine(targetDir, title + ".txt");
        // The text is written as UTF-8 without a byte-order mark and replaces any earlier summary
        // of the same title.
        File.WriteAllText(summaryPath, summary, new UTF8Encoding(false));

        var filesDir = Path.Combine(targetDir, title + "_files");
        Directory.CreateDirectory(filesDir);
        // Blank or missing source paths are skipped without error. The "_files" folder is still
        // created, even when it ends up empty.
        foreach (var attachment in attachments.Where(a => !string.IsNullOrWhiteSpace(a.SourcePath) && File.Exists(a.SourcePath)))
        {
            var ext = Path.GetExtension(attachment.SourcePath);
            // The source extension is kept as-is. A source at scan\x.JPG with label
            // "signed-contract" becomes signed-contract.JPG, and a later copy with a different
            // extension leaves the old file in place.
            var targetFile = Path.Combine(filesDir, attachment.Label + ext);
            File.Copy(attachment.SourcePath!, targetFile, overwrite: true);
        }
    }

    /// <summary>
    /// Returns at most one record for the client's own agent, plus one per group member flagged as
    /// an agent. Those member agents carry no attachments of their own.
    /// </summary>
    private static IEnumerable<PersonRecord> GetAgentRecords(SyrotroDbContext db, Client client, string sideLabel)
    {
        var records = new List<PersonRecord>();
        if (client == null) return records;

        if (!string.IsNullOrWhiteSpace(client.AgentName))
        {
            records.Add(new PersonRecord(
                "Agent_" + SanitizePathSegment(client.AgentName),
                new[]
                {
                    new FileAttachment(client.AgentPOAImagePath, sideLabel + "-poa"),
                    new FileAttachment(client.AgentIdentityImagePath, sideLabel + "-agent-id")
                }));
        }

        if (client.IsGroup)
        {
            // The member query runs only for group clients, which avoids a database round trip for
            // individuals.
            var members = db.ClientGroupMembers
                .Where(member => member.ClientId == client.Id && member.IsAgent)
                .ToList();
            foreach (var member in members)
            {
                records.Add(new PersonRecord(
                    "Agent_" + SanitizePathSegment(member.Name),
                    Array.Empty<FileAttachment>()));
            }
        }

        return records;
    }

    /// <summary>
    /// Runs lazily as an iterator. A witness with a blank name gets no folder, but that witness's
    /// image still travels in the shared attachment list.
    /// </summary>
    private static IEnumerable<PersonRecord> GetWitnessRecords(params (string Name, string Identity, string? File, string Label)[] records)
    {
        foreach (var record in records)
        {
            if (string.IsNullOrWhiteSpace(record.Name))
            {
                continue;
            }

            yield return new PersonRecord(
                "Witness_" + SanitizePathSegment(record.Name),
                new[] { new FileAttachment(record.File, record.Label + "-id") });
        }
    }

    /// <summary>
    /// Called once per bundle, so the settings row is read again for every folder written. Any
    /// exception while reading it is swallowed and the fallback root is used instead.
    /// </summary>
    private static string ResolveRoot(SyrotroDbContext db)
    {
        string root = "";
        try
        {
            root = db.Settings.FirstOrDefault()?.DocumentsBasePath ?? "";
        }
        catch
        {
        }
        if (string.IsNullOrWhiteSpace(root)) root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SYROTRO_Files");
        Directory.CreateDirectory(root);
        return root;
    }

    /// <summary>
    /// Invalid file-name characters become underscores, the result is trimmed, and inner spaces
    /// become underscores. For example, "A/B  C " becomes "A_B__C", and a null or blank value
    /// becomes "Unknown".
    /// </summary>
    private static string SanitizePathSegment(string value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var cleaned = new string((value ?? "").Select(ch => invalid.Contains(ch) ? '_' : ch).ToArray()).Trim();
        return string.IsNullOrWhiteSpace(cleaned) ? "Unknown" : cleaned.Replace(' ', '_');
    }
}
