/*
 * Runs three kinds of financial report (tax summary, branch profitability, general ledger) against
 * the application's SQLite database, shows the results as five-column text rows, and exports them
 * to CSV or sends them to a printer. Each run starts in RunReport, which clears Rows and TotalLine
 * and then dispatches on SelectedReport.Code to one report method. That method reads the date
 * range and branch filter, runs parameterised SQL, formats each value as a string, and appends a
 * final row marked IsTotal. The export and print paths only read what is already in Rows,
 * ColumnHeaders, TotalLine and the filter properties, so a report has to be run before anything
 * can be exported. Permission flags from AppSession gate both running and exporting.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using GaldaTia.Models;
using GaldaTia.Services;

namespace GaldaTia.ViewModels
{
    /// <summary>
    /// View model for the reports screen; every settable property raises PropertyChanged so bound
    /// controls refresh, and some setters also raise change notices for the properties derived from
    /// them.
    /// </summary>
    public class ReportsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Both flags are read live from AppSession on every access, so a change in the session is
        /// seen the next time a command's can-execute check runs.
        /// </summary>
        public bool CanExport => AppSession.CanExportReports;
        public bool CanView   => AppSession.CanViewReports;

        /// <summary>
        /// Defaults to January 1 of the current year, so the first run covers year-to-date up to
        /// today.
        /// </summary>
        private DateTime _fromDate = new DateTime(DateTime.Today.Year, 1, 1);
        public DateTime FromDate { get => _fromDate; set { _fromDate = value; OnPropertyChanged(nameof(FromDate)); } }

        private DateTime _toDate = DateTime.Today;
        public DateTime ToDate { get => _toDate; set { _toDate = value; OnPropertyChanged(nameof(ToDate)); } }

        /// <summary>
        /// The first entry, with Id 0, means "all branches", and every report treats an Id of 0 as
        /// no branch filter.
        /// </summary>
        public ObservableCollection<BranchItem> Branches { get; } = new();
        private BranchItem? _selectedBranch;
        public BranchItem? SelectedBranch
        {
            get => _selectedBranch;
            set { _selectedBranch = value; OnPropertyChanged(nameof(SelectedBranch)); }
        }

        /// <summary>
        /// Code is the key that RunReport, ColumnHeaders and the export file name switch on; Label
        /// is only shown as text.
        /// </summary>
        public ObservableCollection<ReportDef> ReportTypes { get; } = new()
        {
            new ReportDef { Code = "tax",       Label = "ملخص الضرائب والرسوم" },
            new ReportDef { Code = "branch_pl", Label = "ربحية الفروع" },
            new ReportDef { Code = "ledger",    Label = "كشف حساب — الدفتر العام" },
        };

        private ReportDef? _selectedReport;
        public ReportDef? SelectedReport
        {
            get => _selectedReport;
            set
            {
                _selectedReport = value;
                OnPropertyChanged(nameof(SelectedReport));
                // ReportTitle and ColumnHeaders are computed from SelectedReport, so their change
                // notices must be raised here or the title and grid headers would keep showing the
                // previous report.
                OnPropertyChanged(nameof(ReportTitle));
                OnPropertyChanged(nameof(ColumnHeaders));
            }
        }

        public string ReportTitle => SelectedReport?.Label ?? "التقارير المالية";

        private string _status = "اختر نوع التقرير ثم اضغط «تشغيل»";
        public string Status
        {
            get => _status;
            set { _status = value; OnPropertyChanged(nameof(Status)); OnPropertyChanged(nameof(HasError)); }
        }
        /// <summary>
        /// Error state is inferred from the status text itself: any message that starts with the
        /// cross-mark prefix counts as an error, and the Status setter re-raises HasError so it
        /// stays in step.
        /// </summary>
        public bool HasError => Status.StartsWith("❌");

        private bool _isRunning;
        public bool IsRunning
        {
            get => _isRunning;
            set { _isRunning = value; OnPropertyChanged(nameof(IsRunning)); }
        }

        public ObservableCollection<ReportRow> Rows { get; } = new();
        public ObservableCollection<string>    Headers { get; } = new();
        /// <summary>
        /// Returns a new five-element array on each read, matched by position to Col1–Col5 of
        /// ReportRow; an unknown or null code gives five placeholder dashes.
        /// </summary>
        public string[] ColumnHeaders => SelectedReport?.Code switch
        {
            "tax"       => new[] { "نوع الضريبة / الرسم", "عدد العقود", "إجمالي الأساسي", "إجمالي الضريبة", "المجموع" },
            "branch_pl" => new[] { "الفرع", "إيجارات محصّلة", "عمولات", "مصاريف صيانة", "صافي الربح" },
            "ledger"    => new[] { "التاريخ", "البيان", "مدين", "دائن", "الرصيد" },
            _           => new[] { "─", "─", "─", "─", "─" }
        };

        private string _totalLine = "";
        public string TotalLine
        {
            get => _totalLine;
            set { _totalLine = value; OnPropertyChanged(nameof(TotalLine)); }
        }

        public ICommand RunCommand         { get; }
        public ICommand ExportExcelCommand { get; }
        public ICommand ExportPdfCommand   { get; }
        public ICommand ClearCommand       { get; }

        public ReportsViewModel()
        {
            // Run needs view permission and a chosen report; both exports need export permission
            // and at least one row, which includes the total row that every successful run
            // appends.
            RunCommand         = new RelayCommand(_ => RunReport(),   _ => CanView  && SelectedReport != null);
            ExportExcelCommand = new RelayCommand(_ => ExportExcel(), _ => CanExport && Rows.Count > 0);
            ExportPdfCommand   = new RelayCommand(_ => ExportPdf(),   _ => CanExport && Rows.Count > 0);
            ClearCommand       = new RelayCommand(_ => { Rows.Clear(); TotalLine = ""; Status = "تم المسح."; }, null);
            // Assigned to the field rather than the property, so no change notices are raised
            // while the object is still being constructed.
            _selectedReport    = ReportTypes[0];
            LoadBranches();
        }

        /// <summary>
        /// Fills Branches with the "all branches" entry followed by the active lookup items whose
        /// category is Branch, sorted by name. If the database read fails, the error is ignored and
        /// the list keeps only that first entry.
        /// </summary>
        private void LoadBranches()
        {
            Branches.Clear();
            Branches.Add(new BranchItem { Id = 0, Name = "جميع الفروع" });
            try
            {
                using var db = new SyrotroDbContext();
                foreach (var l in db.LookupItems
                    .Where(l => l.CategoryId == "Branch" && l.IsActive)
                    .OrderBy(l => l.Name))
                    Branches.Add(new BranchItem { Id = l.Id, Name = l.Name! });
            }
            catch { }
            // Selection always ends on the all-branches entry, so a later reload also resets any
            // previous choice.
            SelectedBranch = Branches[0];
        }

        // ====================================================================
        // RUN REPORT
        // ====================================================================
        private void RunReport()
        {
            // The permission is checked again here, not only in the command's can-execute, so a
            // direct call still cannot run a report without view rights.
            if (!CanView) { Status = "❌ ليس لديك صلاحية عرض التقارير."; return; }
            IsRunning = true;
            Rows.Clear();
            TotalLine = "";

            // An exception thrown by any report method lands here as an error status. Rows may
            // still hold whatever was added before the failure, because they were cleared before
            // the call.
            try
            {
                switch (SelectedReport?.Code)
                {
                    case "tax":       RunTaxReport(); break;
                    case "branch_pl": RunBranchPL(); break;
                    case "ledger":    RunLedger(); break;
                }
            }
            catch (Exception ex)
            {
                Status = $"❌ {ex.Message}";
            }
            finally
            {
                // In finally so the busy flag is reset even when a report throws.
                IsRunning = false;
            }
        }

        // ---- تقرير الضرائب ----
        private void RunTaxReport()
        {
            // Dates are formatted as invariant yyyy-MM-dd so that they compare as text against
            // SQLite's DATE(CreatedAt). BETWEEN includes both ends, so a range from 2024-01-01 to
            // 2024-01-31 keeps rows created on the 31st.
            var from   = FromDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var to     = ToDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var branch = AppSession.EffectiveBranchId;
            // The session's effective branch is the default. The picked branch replaces it only
            // when a real branch (Id > 0) is selected and the user may view all branches. A branch
            // value of 0 drops the filter clause entirely.
            if (SelectedBranch?.Id > 0 && AppSession.CanViewAllBranches) branch = SelectedBranch!.Id;

            using var conn = GetConnection();
            conn.Open();

            // The interpolation only adds or leaves out a fixed filter clause; the dates and
            // branch id are always bound as parameters. Null tax types are grouped under a default
            // label.
            var sql = $@"SELECT
    COALESCE(TaxType,'ضريبة القيمة المضافة') AS TaxType,
    COUNT(*) AS ContractCount,
    ROUND(SUM(COALESCE(BaseRentAmount,0)),2) AS BaseTotal,
    ROUND(SUM(COALESCE(TaxAmount,0)),2) AS TaxTotal,
    ROUND(SUM(COALESCE(BaseRentAmount,0)+COALESCE(TaxAmount,0)),2) AS GrandTotal
FROM Contracts
WHERE DATE(CreatedAt) BETWEEN @from AND @to
{(branch > 0 ? "AND BranchId=@branch" : "")}
GROUP BY TaxType
ORDER BY GrandTotal DESC";

            decimal grand = 0, totalTax = 0, totalBase = 0;
            int totalCount = 0;

            using var cmd = new SqliteCommand(sql, conn);
            cmd.Parameters.AddWithValue("@from", from);
            cmd.Parameters.AddWithValue("@to", to);
            // The @branch parameter is added only when the clause that uses it was added to the
            // SQL.
            if (branch > 0) cmd.Parameters.AddWithValue("@branch", branch);
            using var r   = cmd.ExecuteReader();
            while (r.Read())
            {
                // ROUND and SUM come back from SQLite as floating-point values, so each one is
                // read as a double and converted to decimal before formatting and summing.
                var base_  = r.IsDBNull(2) ? 0m : (decimal)r.GetDouble(2);
                var tax_   = r.IsDBNull(3) ? 0m : (decimal)r.GetDouble(3);
                var total_ = r.IsDBNull(4) ? 0m : (decimal)r.GetDouble(4);
                var cnt    = r.IsDBNull(1) ? 0  : r.GetInt32(1);

                Rows.Add(new ReportRow
                {
                    Col1 = r.IsDBNull(0) ? "—" : r.GetString(0),
                    Col2 = cnt.ToString(),
                    Col3 = base_.ToString("N2"),
                    Col4 = tax_.ToString("N2"),
                    Col5 = total_.ToString("N2"),
                });
                // Running totals are kept as decimals from the values read, not parsed back from
                // the N2 strings, so rounding in the display does not build up.
                totalBase  += base_;
                totalTax   += tax_;
                grand      += total_;
                totalCount += cnt;
            }

            // سطر الإجمالي
            Rows.Add(new ReportRow
            {
                Col1 = "المجموع الكلي", Col2 = totalCount.ToString(),
                Col3 = totalBase.ToString("N2"), Col4 = totalTax.ToString("N2"),
                Col5 = grand.ToString("N2"), IsTotal = true
            });

            TotalLine = $"إجمالي الضريبة: {totalTax:N2} | الإجمالي الكلي: {grand:N2}";
            // Rows.Count - 1 leaves out the total row just added: three tax-type groups give four
            // rows and a status count of 3.
            Status    = $"✅ تم تشغيل تقرير الضرائب — {Rows.Count - 1} سجل.";
        }

        // ---- تقرير ربحية الفروع ----
        private void RunBranchPL()
        {
            var from = FromDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var to   = ToDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            // Same branch rule as the tax report. Vouchers are filtered by BranchId, while
            // maintenance tickets are filtered by branch name below.
            var branch = AppSession.EffectiveBranchId;
            if (SelectedBranch?.Id > 0 && AppSession.CanViewAllBranches) branch = SelectedBranch!.Id;

            using var conn = GetConnection();
            conn.Open();

            // إيرادات الإيجارات
            var sqlRent = $@"SELECT
    COALESCE(BranchName,'غير محدد') AS Branch,
    ROUND(SUM(CASE WHEN Type='إيراد' OR Type='income' THEN Amount ELSE 0 END),2) AS Rents,
    ROUND(SUM(CASE WHEN Type='عمولة' OR Type='commission' THEN Amount ELSE 0 END),2) AS Commissions,
    0.0 AS Maintenance,
    0.0 AS Net
FROM Vouchers
WHERE DATE(CreatedAt) BETWEEN @from AND @to
{(branch > 0 ? "AND BranchId=@branch" : "")}
GROUP BY BranchName";

            // Keys are compared case-insensitively, so names that differ only in case share one
            // entry; because of the indexer assignment, the later row read replaces the earlier
            // one rather than being added to it.
            var dict = new Dictionary<string, (decimal rent, decimal comm)>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using var cmd = new SqliteCommand(sqlRent, conn);
                cmd.Parameters.AddWithValue("@from", from);
                cmd.Parameters.AddWithValue("@to", to);
                if (branch > 0) cmd.Parameters.AddWithValue("@branch", branch);
                using var r   = cmd.ExecuteReader();
                while (r.Read())
                {
                    var key = r.IsDBNull(0) ? "غير محدد" : r.GetString(0);
                    dict[key] = (
                        r.IsDBNull(1) ? 0 : (decimal)r.GetDouble(1),
                        r.IsDBNull(2) ? 0 : (decimal)r.GetDouble(2)
                    );
                }
            }
            catch (Exception ex) { Status = $"❌ {ex.Message}"; return; }

            // مصاريف الصيانة
            var sqlMaint = $@"SELECT
    COALESCE(BranchName,'غير محدد') AS Branch,
    ROUND(SUM(COALESCE(FinalCost,EstimatedCost,0)),2) AS MaintCost
FROM MaintenanceTickets
WHERE DATE(CreatedAt) BETWEEN @from AND @to
{(branch > 0 ? "AND BranchName=(SELECT Name FROM LookupItems WHERE Id=@branch)" : "")}
GROUP BY BranchName";

            var maintDict = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using var cmd2 = new SqliteCommand(sqlMaint, conn);
                cmd2.Parameters.AddWithValue("@from", from);
                cmd2.Parameters.AddWithValue("@to", to);
                if (branch > 0) cmd2.Parameters.AddWithValue("@branch", branch);
                using var r2   = cmd2.ExecuteReader();
                while (r2.Read())
                {
                    var key = r2.IsDBNull(0) ? "غير محدد" : r2.GetString(0);
                    maintDict[key] = r2.IsDBNull(1) ? 0 : (decimal)r2.GetDouble(1);
                }
            }
            catch (Exception ex) { Status = $"❌ {ex.Message}"; return; }

            // دمج الفروع
            var allBranches = dict.Keys.Union(maintDict.Keys).Distinct().ToList();
            // With no data at all, one placeholder branch is added, so the report shows a zero row
            // plus the total and reports 1 branch.
            if (!allBranches.Any()) allBranches.Add("غير محدد");

            decimal totalRent = 0, totalComm = 0, totalMaint = 0, totalNet = 0;

            foreach (var b in allBranches)
            {
                var (rent, comm) = dict.TryGetValue(b, out var v) ? v : (0m, 0m);
                var maint        = maintDict.TryGetValue(b, out var m) ? m : 0m;
                // Net is income minus maintenance. For example, rent 1000 plus commission 200
                // minus maintenance 300 gives 900, shown as "+900.00"; a loss of 50 shows as
                // "-50.00" because N2 already includes the minus sign.
                var net          = rent + comm - maint;

                Rows.Add(new ReportRow
                {
                    Col1 = b,
                    Col2 = rent.ToString("N2"),
                    Col3 = comm.ToString("N2"),
                    Col4 = maint.ToString("N2"),
                    Col5 = (net >= 0 ? "+" : "") + net.ToString("N2"),
                });
                totalRent  += rent;
                totalComm  += comm;
                totalMaint += maint;
                totalNet   += net;
            }

            // The total row repeats the sign prefix rule on the summed net. Rows are added in the
            // order the names came out of the union, not sorted.
            Rows.Add(new ReportRow
            {
                Col1 = "المجموع", Col2 = totalRent.ToString("N2"),
                Col3 = totalComm.ToString("N2"), Col4 = totalMaint.ToString("N2"),
                Col5 = (totalNet >= 0 ? "+" : "") + totalNet.ToString("N2"), IsTotal = true
            });

            TotalLine = $"صافي الربح: {totalNet:N2}";
            Status    = $"✅ تقرير ربحية الفروع — {allBranches.Count} فرع.";
        }

        // ---- كشف حساب / دفتر عام ----
        private void RunLedger()
        {
            var from   = FromDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var to     = ToDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var branch = AppSession.EffectiveBranchId;
            if (SelectedBranch?.Id > 0 && AppSession.CanViewAllBranches) branch = SelectedBranch!.Id;

            using var conn = GetConnection();
            conn.Open();

            // Positive voucher amounts become debits and negative ones become credits as absolute
            // values; rows are ordered by creation time so the running balance builds in time
            // order.
            var sql = $@"SELECT
    DATE(CreatedAt)       AS TxDate,
    COALESCE(Description, Notes, Type, '—') AS Desc,
    CASE WHEN Amount > 0 THEN Amount ELSE 0 END AS Debit,
    CASE WHEN Amount < 0 THEN ABS(Amount) ELSE 0 END AS Credit
FROM Vouchers
WHERE DATE(CreatedAt) BETWEEN @from AND @to
{(branch > 0 ? "AND BranchId=@branch" : "")}
ORDER BY CreatedAt ASC";

            decimal running = 0, totalDebit = 0, totalCredit = 0;

            try
            {
                using var cmd = new SqliteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@from", from);
                cmd.Parameters.AddWithValue("@to", to);
                if (branch > 0) cmd.Parameters.AddWithValue("@branch", branch);
                using var r   = cmd.ExecuteReader();
                while (r.Read())
                {
                    var debit  = r.IsDBNull(2) ? 0m : (decimal)r.GetDouble(2);
                    var credit = r.IsDBNull(3) ? 0m : (decimal)r.GetDouble(3);
                    // Running balance is debit minus credit so far: amounts 500 then -200 give
                    // balances of 500.00 and then 300.00.
                    running   += debit - credit;
                    totalDebit  += debit;
                    totalCredit += credit;

                    Rows.Add(new ReportRow
                    {
                        Col1 = r.IsDBNull(0) ? "—" : r.GetString(0),
                        Col2 = r.IsDBNull(1) ? "—" : r.GetString(1),
                        Col3 = debit  > 0 ? debit.ToString("N2")  : "",
                        Col4 = credit > 0 ? credit.ToString("N2") : "",
                        Col5 = running.ToString("N2"),
                    });
                }
            }
            catch
            {
                // لو جدول Vouchers غير موجود جرّب ClientLedger
                Rows.Clear();
                // Passes on the already open connection, which is still inside this method's using
                // scope while the fallback runs.
                RunLedgerFallback(conn, from, to, branch);
                return;
            }

            Rows.Add(new ReportRow
            {
                Col1 = "المجموع", Col2 = "", Col3 = totalDebit.ToString("N2"),
                Col4 = totalCredit.ToString("N2"), Col5 = running.ToString("N2"), IsTotal = true
            });
            TotalLine = $"مجموع المدين: {totalDebit:N2} | مجموع الدائن: {totalCredit:N2} | الرصيد: {running:N2}";
            Status    = $"✅ كشف الدفتر العام — {Rows.Count - 1} حركة.";
        }

        /// <summary>
        /// Builds the same ledger layout from ClientLedger. Entries typed 'credit' fill the Debit
        /// column and entries typed 'debit' fill the Credit column, and the branch filter goes
        /// through the contracts that belong to that branch. Its own exceptions become an error
        /// status.
        /// </summary>
        private void RunLedgerFallback(SqliteConnection conn, string from, string to, int bid)
        {
            // بديل من ClientLedger
            var sql = $@"SELECT
    DATE(TransactionDate) AS TxDate,
    COALESCE(Description,'—') AS Desc,
    CASE WHEN EntryType='credit' THEN ABS(Amount) ELSE 0 END AS Debit,
    CASE WHEN EntryType='debit'  THEN ABS(Amount) ELSE 0 END AS Credit
FROM ClientLedger
WHERE DATE(TransactionDate) BETWEEN @from AND @to
{(bid > 0 ? "AND ContractId IN (SELECT Id FROM Contracts WHERE BranchId=@branch)" : "")}
ORDER BY TransactionDate ASC";

            try
            {
                using var cmd = new SqliteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@from", from);
                cmd.Parameters.AddWithValue("@to", to);
                if (bid > 0) cmd.Parameters.AddWithValue("@branch", bid);
                using var r   = cmd.ExecuteReader();
                decimal running = 0, td = 0, tc = 0;
                while (r.Read())
                {
                    var debit  = r.IsDBNull(2) ? 0m : (decimal)r.GetDouble(2);
                    var credit = r.IsDBNull(3) ? 0m : (decimal)r.GetDouble(3);
                    running += debit - credit;
                    td += debit; tc += credit;
                    Rows.Add(new ReportRow
                    {
                        Col1 = r.IsDBNull(0) ? "—" : r.GetString(0),
                        Col2 = r.IsDBNull(1) ? "—" : r.GetString(1),
                        Col3 = debit  > 0 ? debit.ToString("N2")  : "",
                        Col4 = credit > 0 ? credit.ToString("N2") : "",
                        Col5 = running.ToString("N2"),
                    });
                }
                // The total row here leaves Col2 at its empty default, and TotalLine shows only
                // the closing balance, not the debit and credit sums.
                Rows.Add(new ReportRow { Col1 = "المجموع", Col3 = td.ToString("N2"),
                    Col4 = tc.ToString("N2"), Col5 = running.ToString("N2"), IsTotal = true });
                TotalLine = $"الرصيد: {running:N2}";
                Status    = $"✅ دفتر الحسابات — {Rows.Count - 1} حركة.";
            }
            catch (Exception ex) { Status = $"❌ {ex.Message}"; }
        }

        // ====================================================================
        // EXPORT EXCEL (CSV — متوافق مع Excel بدون مكتبات خارجية)
        // ====================================================================
        private void ExportExcel()
        {
            // Writes the current rows to a timestamped CSV file in a Reports folder under the
            // application directory and then opens that file with the shell's default handler.
            if (!CanExport) { Status = "❌ ليس لديك صلاحية التصدير."; return; }
            try
            {
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SYROTRO_Files", "Reports");
                // CreateDirectory does nothing if the folder already exists, so it is safe to call
                // on every export.
                Directory.CreateDirectory(dir);
                // The name uses the report code and the time to the minute, so two exports of the
                // same report within one minute write to the same file.
                var file = Path.Combine(dir, $"{SelectedReport?.Code}_{DateTime.Now:yyyyMMdd_HHmm}.csv");

                var sb = new System.Text.StringBuilder();
                // Header names are joined without quotes, while data values go through CsvLine.
                // The total row is exported too, as the last line.
                sb.AppendLine(string.Join(",", ColumnHeaders));
                foreach (var row in Rows)
                    sb.AppendLine(CsvLine(row.Col1, row.Col2, row.Col3, row.Col4, row.Col5));
                // Encoding.UTF8 writes a byte-order mark, which lets Excel detect UTF-8 and show
                // the Arabic text correctly.
                File.WriteAllText(file, sb.ToString(), System.Text.Encoding.UTF8);

                Status = $"✅ تم التصدير: {file}";
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
            }
            catch (Exception ex) { Status = $"❌ {ex.Message}"; }
        }

        /// <summary>
        /// Wraps every value in double quotes and turns any embedded double quote into a single
        /// quote, so a value like a"b is written as "a'b" and embedded commas do not split cells.
        /// </summary>
        private static string CsvLine(params string[] vals) =>
            string.Join(",", vals.Select(v => $"\"{v.Replace("\"", "'")}\""));

        // ====================================================================
        // EXPORT PDF — XPS معالجة (بديل عملي بدون مكتبة PDF خارجية)
        // ====================================================================
        private void ExportPdf()
        {
            // Checks export permission first, then the protected-feature gate, and only then opens
            // a print dialog; cancelling the dialog leaves the status unchanged.
            if (!CanExport) { Status = "❌ ليس لديك صلاحية التصدير."; return; }
            try
            {
                if (!App.EnsureProtectedFeatureAccess("طباعة التقارير"))
                {
                    Status = "❌ الطباعة مقفلة بسبب حالة الاشتراك.";
                    return;
                }
                var dir  = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SYROTRO_Files", "Reports");
                Directory.CreateDirectory(dir);
                var file = Path.Combine(dir, $"{SelectedReport?.Code}_{DateTime.Now:yyyyMMdd_HHmm}.xps");

                var doc  = BuildFlowDocument();
                var dlg  = new System.Windows.Controls.PrintDialog();
                if (dlg.ShowDialog() == true)
                {
                    // Page size and column width are set to the printer's printable area, which
                    // replaces the very wide column width set in BuildFlowDocument, so the content
                    // lays out as one full-width column per page.
                    doc.PageHeight  = dlg.PrintableAreaHeight;
                    doc.PageWidth   = dlg.PrintableAreaWidth;
                    doc.ColumnWidth = dlg.PrintableAreaWidth;
                    var paginator = ((System.Windows.Documents.IDocumentPaginatorSource)doc).DocumentPaginator;
                    dlg.PrintDocument(paginator, ReportTitle);
                    Status = "✅ تم إرسال التقرير للطباعة.";
                }
            }
            catch (Exception ex) { Status = $"❌ {ex.Message}"; }
        }

        /// <summary>
        /// Builds a right-to-left document with a title, a line showing the date range and branch
        /// name, a five-column table of Rows under a header row, the TotalLine if there is one, and
        /// a footer with the print time.
        /// </summary>
        private System.Windows.Documents.FlowDocument BuildFlowDocument()
        {
            var doc = new System.Windows.Documents.FlowDocument
            {
                FlowDirection        = System.Windows.FlowDirection.RightToLeft,
                FontFamily           = new System.Windows.Media.FontFamily("Segoe UI"),
                FontSize             = 11,
                PagePadding          = new System.Windows.Thickness(40),
                ColumnWidth          = double.MaxValue
            };

            // عنوان
            var title = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(ReportTitle))
            {
                FontSize  = 18, FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin    = new System.Windows.Thickness(0, 0, 0, 6)
            };
            doc.Blocks.Add(title);

            // نطاق التاريخ
            var sub = new System.Windows.Documents.Paragraph(
                new System.Windows.Documents.Run($"من {FromDate:yyyy/MM/dd} إلى {ToDate:yyyy/MM/dd}  |  {SelectedBranch?.Name}"))
            {
                TextAlignment = System.Windows.TextAlignment.Center,
                Foreground    = System.Windows.Media.Brushes.Gray,
                FontSize      = 10
            };
            doc.Blocks.Add(sub);

            // جدول
            var table = new System.Windows.Documents.Table { CellSpacing = 0, FontSize = 10 };
            // Five equal star-width columns, matching the five ColumnHeaders entries and the
            // Col1–Col5 fields.
            for (int c = 0; c < 5; c++)
                table.Columns.Add(new System.Windows.Documents.TableColumn
                    { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            // A single row group holds the header row and all data rows; it is reached later as
            // RowGroups[0].
            table.RowGroups.Add(new System.Windows.Documents.TableRowGroup());

            // صف الرؤوس
            var hdrRow = new System.Windows.Documents.TableRow { Background = System.Windows.Media.Brushes.DarkGreen };
            foreach (var h in ColumnHeaders)
            {
                var cell = new System.Windows.Documents.TableCell(
                    new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(h))
                    { TextAlignment = System.Windows.TextAlignment.Center })
                {
                    Foreground  = System.Windows.Media.Brushes.White,
                    FontWeight  = System.Windows.FontWeights.Bold,
                    BorderBrush = System.Windows.Media.Brushes.White,
                    BorderThickness = new System.Windows.Thickness(0.5),
                    Padding     = new System.Windows.Thickness(4, 3, 4, 3)
                };
                hdrRow.Cells.Add(cell);
            }
            table.RowGroups[0].Rows.Add(hdrRow);

            // صفوف البيانات
            bool alt = false;
            foreach (var row in Rows)
            {
                var tr = new System.Windows.Documents.TableRow
                {
                    Background = row.IsTotal
                        ? System.Windows.Media.Brushes.LightGreen
                        : alt ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 255, 250))
                              : System.Windows.Media.Brushes.White
                };
                foreach (var val in new[] { row.Col1, row.Col2, row.Col3, row.Col4, row.Col5 })
                {
                    var cell = new System.Windows.Documents.TableCell(
                        new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(val))
                        { TextAlignment = System.Windows.TextAlignment.Center })
                    {
                        BorderBrush     = System.Windows.Media.Brushes.LightGray,
                        BorderThickness = new System.Windows.Thickness(0.5),
                        Padding         = new System.Windows.Thickness(4, 2, 4, 2),
                        FontWeight      = row.IsTotal ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal
                    };
                    tr.Cells.Add(cell);
                }
                table.RowGroups[0].Rows.Add(tr);
                alt = !alt;
            }

            doc.Blocks.Add(table);

            // سطر الإجمالي
            if (!string.IsNullOrEmpty(TotalLine))
            {
                doc.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(TotalLine))
                {
                    FontWeight    = System.Windows.FontWeights.Bold,
                    TextAlignment = System.Windows.TextAlignment.Left,
                    Margin        = new System.Windows.Thickness(0, 8, 0, 0)
                });
            }

            // تذييل
            doc.Blocks.Add(new System.Windows.Documents.Paragraph(
                new System.Windows.Documents.Run($"AKARPROMAX — {DateTime.Now:yyyy/MM/dd HH:mm}"))
            {
                TextAlignment = System.Windows.TextAlignment.Center,
                Foreground    = System.Windows.Media.Brushes.Gray,
                FontSize      = 9
            });

            return doc;
        }

        // ====================================================================
        private static SqliteConnection GetConnection()
            => new(SyrotroDbContext.GetConnectionString());

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// With CallerMemberName, a call with no argument reports the name of the calling property.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));
    }

    /// <summary>
    /// One selectable report: Code picks the query and the column set, and Label is the display
    /// title.
    /// </summary>
    public class ReportDef
    {
        public string Code  { get; set; } = "";
        public string Label { get; set; } = "";
    }

    /// <summary>
    /// One display row with five pre-formatted text cells; IsTotal marks the summary row, which the
    /// print layout highlights and shows in bold.
    /// </summary>
    public class ReportRow
    {
        public string Col1 { get; set; } = "";
        public string Col2 { get; set; } = "";
        public string Col3 { get; set; } = "";
        public string Col4 { get; set; } = "";
        public string Col5 { get; set; } = "";
        public bool IsTotal { get; set; }
    }
}
