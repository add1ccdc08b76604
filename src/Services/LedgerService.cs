/*
 * Posts rent and sale payments into the client and agency ledgers through the EF Core context. The
 * commission is taken from the contract rate and the net amount goes to the owners. A rent payment
 * is split across positive-percentage ownerships of the property, or goes wholly to the contract
 * client when there are none. A sale payment's net goes to the seller. Each write helper calls
 * SaveChanges by itself, so one payment triggers several separate saves. Results and errors come
 * back as LedgerResult rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GaldaTia.Models;
using Microsoft.EntityFrameworkCore;

namespace GaldaTia.Services;

/// <summary>
/// خدمة قيود التوزيع المالي — تعالج دفعة الإيجار وتُوزّعها آلياً:
///   مالك مفرد  → client_ledger
///   أملاك بالنسب → client_ledger لكل مالك
///   عمولة وكالة → agency_ledger
/// كل عملية تعالج الدفعة مرّة واحدة — ledger_processed يمنع التكرار.
/// </summary>
public static class LedgerService
{
    // ── توزيع دفعة إيجار ────────────────────────────────────────

    /// <summary>
    /// يعالج قسط الإيجار ويُوزّع المبلغ (أو الملكيات).
    /// <param name="paidAmount">المبلغ المسدّد</param>
    /// <param name="receivedByUserId">مستخدم الاستلام</param>
    /// </summary>
    public static LedgerResult ProcessRentPayment(
        SyrotroDbContext context,
        int contractId,
        int installmentId,
        decimal paidAmount,
        string currency = "ر.س",
        int? receivedByUserId = null)
    {
        try
        {
            var contract = context.Contracts.FirstOrDefault(c => c.Id == contractId);
            if (contract == null) return LedgerResult.Fail("العقد غير موجود.");
            // Duplicates are detected by existing client ledger rows with reference
            // "rent_installment" and this installment id, not by the contract's LedgerProcessed
            // flag.
            if (context.ClientLedger.Any(e => e.ReferenceType == "rent_installment" && e.ReferenceId == installmentId))
                return LedgerResult.Fail("تم معالجة هذا القسط مسبقاً — لا يمكن التكرار.");

            int propertyId = contract.PropertyId;
            // A zero or negative rate means no commission. Example: 1000 paid at a 5% rate gives
            // 50 commission and 950 net.
            decimal commissionRate = contract.CommissionRate > 0 ? contract.CommissionRate : 0;

            // حساب العمولة
            decimal commissionAmount = Math.Round(paidAmount * commissionRate / 100, 2);
            decimal netAmount = paidAmount - commissionAmount;

            // ── توزيع على ملاك النسب ──
            var ownerships = context.Ownerships
                .Where(o => o.PropertyId == propertyId && o.Percentage > 0)
                .ToList();

            // Only ownerships with a positive percentage are counted, so zero-percent rows never
            // receive a share.
            decimal totalPct = ownerships.Sum(o => o.Percentage);

            // With no ownership rows, the whole net goes to the contract client and the result
            // reports one entry.
            if (totalPct <= 0)
            {
                // لا توجد سجلات ملكية → المالك مفرد
                WriteClientLedger(context, contract.ClientId, propertyId, contractId,
                    netAmount, currency, "credit",
                    $"دفعة إيجار — عقد #{contractId}، قسط #{installmentId}",
                    "rent_installment", installmentId, receivedByUserId);

                WriteAgencyLedger(context, commissionAmount, currency, "credit",
                    "commission", $"عمولة إيجار — عقد #{contractId}",
                    contract.ClientId, propertyId, contractId, contract.BranchId, receivedByUserId);

                MarkContractProcessed(context, contract);
                return LedgerResult.Ok(1, commissionAmount);
            }

            // توزيع بالنسب
            if (Math.Abs(totalPct - 100) > 0.01m)
            {
                // مجموع النسب لا يساوي 100% — تحذير لا يمنع التشغيل
                CreateAlert(context, "ledger_warning", "warning",
                    $"مجموع نسب الملكية للعقار #{propertyId} = {totalPct:0.##}% (ليست 100%)",
                    "التوزيع سيتم بنسب نسبية. راجع سجل الملكيات.",
                    "Property", propertyId);
            }

            // Each owner gets net × pct / total, rounded to 2 places, and the last owner takes the
            // remainder so the shares add up exactly to the net. Example: 950 net and three owners
            // at 33.33% each (total 99.99, within the 0.01 tolerance, so no alert). The first two
            // get 316.67 each and the last gets 950 − 633.34 = 316.66.
            var ownerSplits = new List<(int clientId, decimal share)>();
            foreach (var own in ownerships)
            {
                // آخر مالك يأخذ الباقي: مجموع الحصص المقرّبة = الصافي
                decimal share = own == ownerships[^1] ? netAmount - ownerSplits.Sum(s => s.share)
                    : totalPct > 0 ? Math.Round(netAmount * (own.Percentage / totalPct), 2) : 0;
                // Every owner row carries the same reference type and installment id, so any one
                // of them blocks reprocessing through the check above.
                WriteClientLedger(context, own.ClientId, propertyId, contractId,
                    share, currency, "credit",
                    $"حصة إيجار ({own.Percentage:0.##}%) — عقد #{contractId}، قسط #{installmentId}",
                    "rent_installment", installmentId, receivedByUserId);
                ownerSplits.Add((own.ClientId, share));
            }

            // In the split case, the commission entry is still linked to the contract's client,
            // not to the individual owners.
            WriteAgencyLedger(context, commissionAmount, currency, "credit",
                "commission", $"عمولة إيجار ({commissionRate}%) — عقد #{contractId}",
                contract.ClientId, propertyId, contractId, contract.BranchId, receivedByUserId);

            MarkContractProcessed(context, contract);

            Debug.WriteLine($"[LedgerService] قسط #{installmentId}: صافي={netAmount:N2}، عمولة={commissionAmount:N2}، ورثة={ownerSplits.Count}");
            // EntriesWritten counts owner entries only; the agency entry is not included.
            return LedgerResult.Ok(ownerSplits.Count, commissionAmount);
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[LedgerService] ERROR: {ex.Message}");
            return LedgerResult.Fail($"خطأ غير متوقع: {ex.Message}");
        }
    }

    /// <summary>معالجة دفعة عقد بيع وتسجيل صافي البائع وعمولة الوكالة</summary>
    public static LedgerResult ProcessSalePayment(
        SyrotroDbContext context,
        int saleContractId,
        decimal paidAmount,
        string currency = "ر.س",
        int? receivedByUserId = null)
    {
        try
        {
            var sc = context.SaleContracts.FirstOrDefault(s => s.Id == saleContractId);
            if (sc == null) return LedgerResult.Fail("عقد البيع غير موجود.");
            // Sale payments are guarded by the contract's LedgerProcessed flag, so a sale contract
            // is posted only once however many payments arrive.
            if (sc.LedgerProcessed == 1) return LedgerResult.Fail("تم التسجيل مسبقاً.");

            decimal commissionRate = sc.CommissionRate > 0 ? sc.CommissionRate : 0;
            decimal commissionAmount = Math.Round(paidAmount * commissionRate / 100, 2);
            decimal netAmount = paidAmount - commissionAmount;

            // البائع يستلم الصافي
            WriteClientLedger(context, sc.SellerClientId, sc.PropertyId, null,
                netAmount, currency, "credit",
                $"صافي البيع — عقد #{saleContractId}",
                "sale_split", saleContractId, receivedByUserId);

            WriteAgencyLedger(context, commissionAmount, currency, "credit",
                "commission", $"عمولة بيع — عقد #{saleContractId}",
                sc.SellerClientId, sc.PropertyId, null, sc.BranchId, receivedByUserId);

            // The flag is set only after both ledger writes have succeeded.
            sc.LedgerProcessed = 1;
            context.SaveChanges();

            return LedgerResult.Ok(1, commissionAmount);
        }
        catch (Exception ex)
        {
            return LedgerResult.Fail(ex.Message);
        }
    }

    // ── كتابة داخلية ─────────────────────────────────────────────

    private static void WriteClientLedger(SyrotroDbContext ctx,
        int clientId, int? propertyId, int? contractId,
        decimal amount, string currency, string entryType,
        string description, string referenceType, int referenceId,
        int? createdByUserId)
    {
        // حساب الرصيد الحالي للعميل
        var lastBalance = ctx.ClientLedger
            .Where(e => e.ClientId == clientId)
            .OrderByDescending(e => e.Id)
            .Select(e => e.BalanceAfter)
            .FirstOrDefault();

        // The running balance starts from the client's latest entry by highest Id, or 0 if there
        // is none. "credit" adds to it and any other type subtracts. Example: previous balance 200
        // plus a 950 credit gives 1150.
        decimal newBalance = entryType == "credit" ? lastBalance + amount : lastBalance - amount;

        ctx.ClientLedger.Add(new ClientLedgerEntry
        {
            ClientId = clientId,
            PropertyId = propertyId,
            ContractId = contractId,
            TransactionDate = DateTime.Now,
            EntryType = entryType,
            Amount = amount,
            BaseAmount = amount,
            Currency = currency,
            Description = description,
            ReferenceType = referenceType,
            ReferenceId = referenceId,
            BalanceAfter = newBalance,
            CreatedByUserId = createdByUserId,
            CreatedAt = DateTime.Now
        });

        // Saving each entry immediately lets the next balance lookup for the same client see this
        // row.
        ctx.SaveChanges();
    }

    private static void WriteAgencyLedger(SyrotroDbContext ctx,
        decimal amount, string currency, string entryType,
        string category, string description,
        int? relatedClientId, int? relatedPropertyId, int? relatedContractId,
        int? branchId, int? createdByUserId)
    {
        // Agency entries keep no running balance; each row stands alone.
        ctx.AgencyLedger.Add(new AgencyLedgerEntry
        {
            TransactionDate = DateTime.Now,
            EntryType = entryType,
            Amount = amount,
            BaseAmount = amount,
            Currency = currency,
            Category = category,
            Description = description,
            RelatedClientId = relatedClientId,
            RelatedPropertyId = relatedPropertyId,
            RelatedContractId = relatedContractId,
            BranchId = branchId,
            CreatedByUserId = createdByUserId,
            CreatedAt = DateTime.Now
        });

        ctx.SaveChanges();
    }

    private static void MarkContractProcessed(SyrotroDbContext ctx, Contract contract)
    {
        // Sets the contract flag and saves it right away.
        contract.LedgerProcessed = 1;
        ctx.SaveChanges();
    }

    private static void CreateAlert(SyrotroDbContext ctx,
        string alertType, string severity, string title, string body,
        string entityType, int entityId)
    {
        ctx.DashboardAlerts.Add(new DashboardAlert
        {
            AlertType = alertType,
            Severity = severity,
            Title = title,
            Body = body,
            RelatedEntityType = entityType,
            RelatedEntityId = entityId,
            TriggerDate = DateTime.Now,
            CreatedAt = DateTime.Now
        });
        // A failed alert save is swallowed, so a warning alone never fails the payment from here.
        try { ctx.SaveChanges(); } catch { /* تنبيه غير حرج */ }
    }
}

/// <summary>نتيجة عملية القيود المالية</summary>
public class LedgerResult
{
    public bool Success { get; private set; }
    public string Message { get; private set; } = "";
    public int EntriesWritten { get; private set; }
    public decimal CommissionAmount { get; private set; }

    /// <summary>
    /// Builds a success result with a fixed Arabic message.
    /// </summary>
    public static LedgerResult Ok(int entries, decimal commission) => new()
    {
        Success = true,
        EntriesWritten = entries,
        CommissionAmount = commission,
        Message = "تم التسجيل بنجاح."
    };

    /// <summary>
    /// Fail leaves EntriesWritten and CommissionAmount at 0.
    /// </summary>
    public static LedgerResult Fail(string msg) => new() { Success = false, Message = msg };
}
