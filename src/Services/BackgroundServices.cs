/*
 * A static class runs one background loop that performs three checks in a fixed order and then
 * sleeps for 24 hours: rent-installment reminders, power-of-attorney expiry alerts, and overdue
 * post-dated check alerts. The loop is controlled by the shared _isRunning flag and the
 * _generation counter. Each check opens its own database context and catches its own exceptions,
 * so a failure in one does not stop the others. Rent reminders open a shell link for each
 * installment that is due and append a line to a log file. The other two checks add DashboardAlert
 * rows and save them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GaldaTia.Models;

namespace GaldaTia.Services;

/// <summary>
/// Background daemons.
/// </summary>
public static class BackgroundServices
{
    private static bool _isRunning;
    private static int _generation; // حلقة بدأت قبل إيقاف وتشغيل جديدين تنتهي

    /// <summary>Reminder and alert daemon — runs once every 24h.</summary>
    public static void StartWhatsAppService()
    {
        // Calling Start while the flag is set does nothing, so repeated calls cannot create a
        // second loop.
        if (_isRunning) return;
        _isRunning = true;
        // The loop keeps this number. If Stop and then Start run during a sleep, the new loop gets
        // generation 2. When the old loop (generation 1) wakes, it sees the mismatch and exits.
        var generation = ++_generation;
        System.Threading.Tasks.Task.Run(async () =>
        {
            // Both conditions are checked only between cycles, so a Stop takes effect only after
            // the current delay ends.
            while (_isRunning && generation == _generation)
            {
                try
                {
                    CheckAndSendReminders();
                    CheckPoAExpiries();
                    CheckOverdueChecks();
                    await System.Threading.Tasks.Task.Delay(TimeSpan.FromHours(24));
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("[BackgroundServices] Error: " + ex.Message);
                    // The retry wait is one hour instead of 24 hours.
                    await System.Threading.Tasks.Task.Delay(TimeSpan.FromHours(1));
                }
            }
        });
    }

    /// <summary>
    /// This only clears the flag. A loop that is sleeping is not woken.
    /// </summary>
    public static void StopWhatsAppService() => _isRunning = false;

    // ── Rent reminder logic ───────────────────────────────────────────────────

    private static void CheckAndSendReminders()
    {
        try
        {
            using var db = new SyrotroDbContext();
            // Only this check creates the schema. Because it runs first in each cycle, the schema
            // exists before the other two checks query it.
            db.Database.EnsureCreated();

            var today    = DateTime.Today;
            // The window includes both ends, today and three days ahead. Installments that fell
            // due before today are not picked up.
            var alertWindow = today.AddDays(3);

            // There is no ordering, so each run handles at most ten installments and which ten is
            // not fixed. Nothing records that a reminder went out, so an installment is picked
            // again every day until its date passes or its status changes.
            var dueInstallments = db.RentInstallments
                .Where(i => i.DueDate <= alertWindow && i.DueDate >= today && i.PaymentStatus != "مسدد")
                .Take(10) // Limit per daemon run
                .ToList();

            foreach (var inst in dueInstallments)
            {
                var contract = db.Contracts.FirstOrDefault(c => c.Id == inst.ContractId);
                // A missing contract or client, or a blank mobile number, skips the installment
                // without logging anything.
                if (contract == null) continue;

                var client = db.Clients.FirstOrDefault(c => c.Id == contract.ClientId);
                if (client == null || string.IsNullOrWhiteSpace(client.Mobile)) continue;

                var phone   = client.Mobile!;
                // For example, "0501234567" becomes "966501234567". A number written with "+966"
                // does not start with 0, so only the stripping on the next line changes it.
                if (phone.StartsWith("0")) phone = "966" + phone.Substring(1); // normalize KSA mobile
                phone = phone.Replace("+", "").Replace(" ", "");

                var message = $"عزيزي العميل {client.Name}،\nتذكير: دفعة إيجار بمبلغ {inst.Amount} ر.س تستحق بتاريخ {inst.DueDate:yyyy-MM-dd}. يرجى السداد.";
                // The message is percent-escaped so it can go into the query string.
                var url     = $"https://wa.me/{phone}?text={Uri.EscapeDataString(message)}";

                // The log path is relative, so it resolves against the process working directory.
                File.AppendAllText("whatsapp_reminders.log", $"[{DateTime.Now}] Sent reminder to {client.Name} ({phone}) for installment #{inst.Id}\n");
                // With UseShellExecute, the operating system opens the link with its default
                // handler. This starts one process per installment, and delivery is not confirmed.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
        }
        catch (Exception ex)
        {
            // The catch is outside the loop, so one failing installment ends the whole batch for
            // this run.
            File.AppendAllText("whatsapp_reminders.log", $"[{DateTime.Now}] ERROR: {ex.Message}\n");
        }
    }

    // ── PoA Expiry Alert ────────────────────────────────────────────────────

    private static void CheckPoAExpiries()
    {
        try
        {
            using var db = new SyrotroDbContext();
            var today    = DateTime.Today;
            var alertDate = today.AddDays(15);

            // 1. Mark already-expired PoAs
            var justExpired = db.PowersOfAttorney
                .Where(p => !p.IsExpired && !string.IsNullOrEmpty(p.ExpiryDate))
                .ToList()
                .Where(p => DateTime.TryParse(p.ExpiryDate, out var d) && d.Date < today)
                .ToList();

            foreach (var poa in justExpired)
            {
                // Once IsExpired is set, both queries skip this PoA, so it gets exactly one expiry
                // alert.
                poa.IsExpired = true;
                db.DashboardAlerts.Add(new DashboardAlert
                {
                    AlertType        = "poa_expired",
                    Severity         = "critical",
                    Title            = "انتهت الوكالة: " + poa.PoANumber,
                    Body             = $"انتهت صلاحية الوكالة {poa.PoAType} رقم {poa.PoANumber} بتاريخ {poa.ExpiryDate}",
                    RelatedEntityType = "PowerOfAttorney",
                    RelatedEntityId  = poa.Id,
                    TriggerDate      = DateTime.Now,
                    CreatedAt        = DateTime.Now
                });
                Debug.WriteLine($"[PoA Daemon] Expired: {poa.PoANumber}");
            }

            // 2. Alert expiring within 15 days
            var expiringSoon = db.PowersOfAttorney
                .Where(p => !p.IsExpired && !p.AlertSent15Days && !string.IsNullOrEmpty(p.ExpiryDate))
                .ToList()
                .Where(p => DateTime.TryParse(p.ExpiryDate, out var d) && d.Date <= alertDate && d.Date >= today)
                .ToList();

            foreach (var poa in expiringSoon)
            {
                // This flag limits each PoA to one 15-day warning.
                poa.AlertSent15Days = true;
                var client = db.Clients.FirstOrDefault(c => c.Id == poa.ClientId);
                var clientName = client?.Name ?? $"عميل #{poa.ClientId}";

                db.DashboardAlerts.Add(new DashboardAlert
                {
                    AlertType        = "poa_expiry",
                    Severity         = "warning",
                    Title            = "تنبيه: الوكالة " + poa.PoANumber + " تنتهي قريباً",
                    Body             = $"الوكالة {poa.PoAType} ({clientName}) تنتهي في {poa.ExpiryDate} — أي بعد أقل من 15 يوماً",
                    RelatedEntityType = "PowerOfAttorney",
                    RelatedEntityId  = poa.Id,
                    TriggerDate      = DateTime.Now,
                    CreatedAt        = DateTime.Now
                });
                Debug.WriteLine($"[PoA Daemon] 15-day alert: {poa.PoANumber}");
            }

            // A single save commits the flags and alerts together. If the save throws, nothing is
            // kept and the next run tries again.
            if (justExpired.Count > 0 || expiringSoon.Count > 0)
                db.SaveChanges();
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[PoA Daemon] ERROR: {ex.Message}");
        }
    }

    // ── Check Maturity Alert ────────────────────────────────────────────────

    private static void CheckOverdueChecks()
    {
        try
        {
            using var db = new SyrotroDbContext();
            // The ordinal string comparison matches date order only for zero-padded year-month-day
            // values. A check due today is not yet overdue, because the comparison is strict.
            var today = DateTime.Today.ToString("yyyy-MM-dd");

            var overdueChecks = db.PostDatedChecks
                .Where(c => c.Status == "Pending" && string.Compare(c.DueDate, today) < 0)
                .ToList();

            foreach (var check in overdueChecks)
            {
                // Check if we already have a specific alert for this check ID to avoid duplicates
                var hasAlert = db.DashboardAlerts.Any(a => a.AlertType == "check_overdue" && a.RelatedEntityId == check.Id);
                // A check stays Pending and matches this query every day. The only thing that
                // prevents repeats is this lookup against saved alerts.
                if (!hasAlert)
                {
                    db.DashboardAlerts.Add(new DashboardAlert
                    {
                        AlertType         = "check_overdue",
                        Severity          = "warning",
                        Title             = "شيك آجل متأخر: " + check.CheckNumber,
                        Body              = $"الشيك رقم {check.CheckNumber} بمبلغ {check.Amount:N2} {check.Currency} كان مستحقاً في {check.DueDate}",
                        RelatedEntityType = "PostDatedCheck",
                        RelatedEntityId   = check.Id,
                        TriggerDate       = DateTime.Now,
                        CreatedAt         = DateTime.Now
                    });
                    Debug.WriteLine($"[Checks Daemon] Overdue: {check.CheckNumber}");
                }
            }

            // This can also save when every check already had an alert, in which case there is
            // nothing new to write.
            if (overdueChecks.Count > 0)
                db.SaveChanges();
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[Checks Daemon] ERROR: {ex.Message}");
        }
    }
}
