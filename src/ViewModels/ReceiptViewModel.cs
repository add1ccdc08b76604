/*
 * Backs a WPF receipt form. Bound properties hold the office details, receipt type, party, amount
 * and purpose, and most setters rebuild the free-text ReceiptBody so the preview keeps up with the
 * inputs. Office details and print margins come from the first settings row, and a client list is
 * loaded once and then filtered as the user types in the search box. The receipt number comes from
 * the count of treasury transactions, so it depends on what earlier saves have written. Printing
 * renders a FlowDocument built from the current properties, and saving writes a UTF-8 text file
 * and then records a treasury transaction; both call RefreshBody first so the body matches the
 * final inputs.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.EntityFrameworkCore;
using GaldaTia.Models;
using MessageBox = System.Windows.MessageBox;

namespace GaldaTia.ViewModels;

/// <summary>
/// Each settable property raises its own change notification. The setters of fields used in the
/// receipt wording also call RefreshBody, so editing those fields never needs a separate refresh.
/// </summary>
public class ReceiptViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// This default stays only when no settings row exists or the stored office name is blank.
    /// Otherwise LoadSettings replaces it before the constructor's first RefreshBody.
    /// </summary>
    public string OfficeName  { get; private set; } = "مكتب SYROTRO العقاري";
    public string OfficePhone { get; private set; } = "";
    /// <summary>
    /// Holds a path only if the file existed at load time; an empty string means no logo.
    /// </summary>
    public string OfficeLogo  { get; private set; } = "";

    // ── إعدادات الطباعة ────────────────────────────────────────
    private string _printBgPath   = "";
    /// <summary>
    /// Margins are in WPF device-independent units (1/96 inch), so 72 is three quarters of an inch.
    /// LoadSettings keeps 72 when the stored value is zero or negative.
    /// </summary>
    private double _printTopMargin = 72;
    private double _printBotMargin = 72;

    // ── نوع الإيصال ────────────────────────────────────────────
    private string _receiptType = "سند قبض";
    /// <summary>
    /// IsPayment, the RefreshBody switch and the treasury Type choice in SaveReceipt compare
    /// against these exact strings, so changing an entry's text changes behaviour.
    /// </summary>
    public ObservableCollection<string> ReceiptTypes { get; } = new()
    {
        "سند قبض", "سند صرف",
        "إيصال دفع إيجار", "إيصال دفع صيانة",
        "إيصال أمانة", "إقرار باستلام مبلغ"
    };
    public string ReceiptType
    {
        get => _receiptType;
        // IsPayment is raised too because it is computed from this value and has no setter. The
        // body is then rebuilt because its wording depends on the type.
        set { _receiptType = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsPayment)); RefreshBody(); }
    }

    /// <summary>
    /// True for the receipt voucher and the two payment receipts. BuildFlowDocument uses it to pick
    /// the party label and to swap the outer signature columns.
    /// </summary>
    public bool IsPayment =>
        ReceiptType == "سند قبض" ||
        ReceiptType == "إيصال دفع إيجار" ||
        ReceiptType == "إيصال دفع صيانة";

    // ── بيانات الإيصال ──────────────────────────────────────────
    private string  _receiptNo   = "";
    /// <summary>
    /// Starts at today's date. ClearAll leaves the date and the receipt type untouched, so both
    /// survive a reset.
    /// </summary>
    private DateTime _receiptDate = DateTime.Today;
    private string  _clientSearch = "";
    private string  _partyName   = "";
    private string  _partyTitle  = "";
    private string  _amountInWords = "";
    private string  _purpose     = "";
    public ObservableCollection<string> PurposeOptions { get; } = new()
    {
        "إيجار شهري", "إيجار سنوي", "دفعة مقدمة", "وديعة تأمين",
        "صيانة", "رسوم إدارية", "عمولة بيع", "ضريبة",
        "دفعة تقسيط", "رسوم تسجيل", "غرامة تأخير", "أخرى"
    };
    private string  _paymentMethod = "نقداً";
    public ObservableCollection<string> PaymentMethods { get; } = new()
    {
        "نقداً", "تحويل بنكي", "شيك", "بطاقة ائتمان", "ماك (Mada)"
    };
    private string  _relatedContract = "";
    private string  _notes          = "";
    private string  _receiptBody    = "";

    public string ReceiptNo
    {
        get => _receiptNo; set { _receiptNo = value; OnPropertyChanged(); }
    }
    public DateTime ReceiptDate
    {
        get => _receiptDate;
        set { _receiptDate = value; OnPropertyChanged(); RefreshBody(); }
    }
    /// <summary>
    /// Used in the body, the printout and the saved file. In a custom format string, '/' is
    /// replaced by the current culture's date separator.
    /// </summary>
    public string ReceiptDateStr => ReceiptDate.ToString("yyyy/MM/dd");

    public string ClientSearch
    {
        get => _clientSearch;
        // Every change re-runs the filter, which also decides whether the suggestion list is
        // shown.
        set { _clientSearch = value; OnPropertyChanged(); FilterClients(); }
    }
    public string PartyName
    {
        get => _partyName;
        set { _partyName = value; OnPropertyChanged(); RefreshBody(); }
    }
    public string PartyTitle
    {
        get => _partyTitle;
        set { _partyTitle = value; OnPropertyChanged(); RefreshBody(); }
    }
    private decimal _amount;
    public decimal Amount
    {
        get => _amount;
        // AmountInWords is set before RefreshBody so the body reads the new words. For zero or
        // negative amounts the words become empty and the body shows a blank placeholder.
        set { _amount = value; OnPropertyChanged(); AmountInWords = ConvertToArabicWords(value); RefreshBody(); }
    }
    public string AmountInWords
    {
        get => _amountInWords; set { _amountInWords = value; OnPropertyChanged(); }
    }
    public string Purpose
    {
        get => _purpose; set { _purpose = value; OnPropertyChanged(); RefreshBody(); }
    }
    public string PaymentMethod
    {
        get => _paymentMethod; set { _paymentMethod = value; OnPropertyChanged(); RefreshBody(); }
    }
    public string RelatedContract
    {
        get => _relatedContract; set { _relatedContract = value; OnPropertyChanged(); RefreshBody(); }
    }
    /// <summary>
    /// Does not rebuild the body, because notes appear only in the printout and the saved file.
    /// </summary>
    public string Notes { get => _notes; set { _notes = value; OnPropertyChanged(); } }
    public string ReceiptBody
    {
        get => _receiptBody; set { _receiptBody = value; OnPropertyChanged(); }
    }

    // قائمة العملاء
    public ObservableCollection<Client> AllClients     { get; } = new();
    /// <summary>
    /// Holds at most eight matches taken from AllClients and is rebuilt on every search change.
    /// </summary>
    public ObservableCollection<Client> FilteredClients { get; } = new();
    private bool _showClientList;
    public bool ShowClientList
    {
        get => _showClientList; set { _showClientList = value; OnPropertyChanged(); }
    }

    // الأوامر
    public ICommand SelectClientCommand { get; }
    public ICommand PrintCommand  { get; }
    public ICommand SaveCommand   { get; }
    public ICommand ClearCommand  { get; }
    public ICommand PreviewCommand { get; }

    public ReceiptViewModel()
    {
        // The select command receives the chosen Client as its parameter; the other commands
        // ignore theirs.
        SelectClientCommand = new RelayCommand(SelectClient);
        PrintCommand        = new RelayCommand(_ => PrintReceipt());
        SaveCommand         = new RelayCommand(_ => SaveReceipt());
        ClearCommand        = new RelayCommand(_ => ClearAll());
        PreviewCommand      = new RelayCommand(_ => RefreshBody());

        // If a database read fails, the field-initializer defaults and an empty client list stay
        // in place instead of stopping the form from opening.
        try { LoadSettings(); } catch {}
        try { LoadClients();  } catch { }
        // Runs after both loads and before RefreshBody. It handles its own failure by falling back
        // to a time-based number.
        GenerateReceiptNumber();
        // Builds the initial body using whatever office name LoadSettings produced.
        RefreshBody();
    }

    private void LoadSettings()
    {
        using var db = new SyrotroDbContext();
        // Only the first settings row is read. With none, every office and print default stays as
        // initialized.
        var s = db.Settings.FirstOrDefault();
        if (s == null) return;
        OfficeName  = string.IsNullOrWhiteSpace(s.OfficeName) ? "مكتب SYROTRO العقاري" : s.OfficeName;
        OfficePhone = s.WhatsAppNumber ?? "";
        // A path is kept only if the file exists now. A moved logo or background therefore falls
        // back to none, and for the background the printout then draws its own header.
        OfficeLogo  = s.LogoPath != null && System.IO.File.Exists(s.LogoPath) ? s.LogoPath : "";
        _printBgPath   = s.PrintBackgroundPath  != null && System.IO.File.Exists(s.PrintBackgroundPath) ? s.PrintBackgroundPath : "";
        _printTopMargin = s.TopMargin    > 0 ? s.TopMargin    : 72;
        _printBotMargin = s.BottomMargin > 0 ? s.BottomMargin : 72;
    }

    private void LoadClients()
    {
        using var db = new SyrotroDbContext();
        // Only the first 200 clients in name order are loaded, so clients beyond that point cannot
        // be found by the search.
        var all = db.Clients.OrderBy(c => c.Name).Take(200).ToList();
        AllClients.Clear();
        foreach (var c in all) AllClients.Add(c);
    }

    private void FilterClients()
    {
        FilteredClients.Clear();
        // A blank search clears and hides the list.
        if (string.IsNullOrWhiteSpace(ClientSearch)) { ShowClientList = false; return; }
        // Names are lowercased on both sides for a case-insensitive match. Mobile numbers are
        // compared as plain text against the same trimmed query.
        var q = ClientSearch.Trim().ToLower();
        foreach (var c in AllClients.Where(c =>
            (c.Name ?? "").ToLower().Contains(q) ||
            (c.Mobile ?? "").Contains(q)).Take(8))
            FilteredClients.Add(c);
        // The list opens only when something matched; a query with no hits keeps it hidden.
        ShowClientList = FilteredClients.Count > 0;
    }

    private void SelectClient(object? param)
    {
        if (param is not Client c) return;
        PartyName    = c.Name ?? "";
        // Setting ClientSearch re-runs FilterClients, which can reopen the list because the chosen
        // name matches itself. That is why hiding it must come after this assignment.
        ClientSearch = c.Name ?? "";
        ShowClientList = false;
    }

    private void GenerateReceiptNumber()
    {
        // If the database cannot be reached, the number falls back to the current date and time to
        // the minute, so two receipts made in the same minute share a number.
        try
        {
            using var db = new SyrotroDbContext();
            // Counts every treasury transaction across all months and adds one; with 41 rows the
            // number ends in 0042. The year-month prefix changes, but the counter does not restart
            // with it.
            int count = db.TreasuryTransactions.Count() + 1;
            ReceiptNo = $"RCP-{DateTime.Now:yyyyMM}-{count:D4}";
        }
        catch { ReceiptNo = $"RCP-{DateTime.Now:yyyyMMdd-HHmm}"; }
    }

    private void RefreshBody()
    {
        // A blank party, amount or words becomes a run of underscores, leaving room to fill in by
        // hand on the printout.
        string pn = string.IsNullOrWhiteSpace(PartyName) ? "___________" : PartyName;
        string pt = string.IsNullOrWhiteSpace(PartyTitle) ? "" : $" بصفته {PartyTitle}";
        // N2 gives two decimals with the culture's group separators; for example, 1250.5 becomes
        // 1,250.50.
        string amt = Amount > 0 ? $"{Amount:N2} ريال سعودي" : "___________ ريال سعودي";
        string aw  = string.IsNullOrWhiteSpace(AmountInWords) ? "___________" : AmountInWords;
        string pm  = PaymentMethod;
        string pu  = Purpose;
        string on  = OfficeName;
        string dt  = ReceiptDateStr;

        // Only the receipt voucher and the disbursement voucher have their own declaration. Every
        // other type, including the two payment receipts, uses the short default sentence. In all
        // three cases a blank purpose is replaced by a generic phrase.
        ReceiptBody = ReceiptType switch
        {
            "سند قبض" =>
                $"أقرّ أنا المُوقِّع أدناه، مسؤول {on}، بأنني قد استلمتُ من " +
                $"السيد/ة: {pn}{pt}،\n" +
                $"مبلغاً وقدره ( {amt} ) — ( {aw} )،\n" +
                $"وذلك عن: {(string.IsNullOrWhiteSpace(pu) ? "المبلغ المذكور" : pu)}، بموجب طريقة الدفع: {pm}.\n" +
                $"حُرِّر في: {dt}  —  ويُعدّ هذا الإيصال سنداً رسمياً.",

            "سند صرف" =>
                $"أقرّ أنا المُوقِّع أدناه، مسؤول {on}، بأنني قد صرفتُ / دفعتُ إلى " +
                $"السيد/ة: {pn}{pt}،\n" +
                $"مبلغاً وقدره ( {amt} ) — ( {aw} )،\n" +
                $"وذلك بموجب: {(string.IsNullOrWhiteSpace(pu) ? "المبلغ المذكور" : pu)}، عبر: {pm}.\n" +
                $"حُرِّر في: {dt}  —  وهذا سند صرف رسمي.",

            _ =>
                $"استُلم من السيد/ة {pn}{pt}، مبلغ ({amt}) — ({aw})، " +
                $"بتاريخ {dt}، كـ {(string.IsNullOrWhiteSpace(pu) ? "المبلغ المذكور" : pu)}، عبر {pm}. — {on}"
        };
    }

    private void PrintReceipt()
    {
        try
        {
            // The subscription check runs before anything is built, so a locked app shows the
            // warning and prints nothing.
            if (!App.HasActiveSubscription) { MessageBox.Show(App.GetSubscriptionLockMessage("طباعة الفواتير"), "حالة الاشتراك", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            // Rebuilds the body so the printed declaration matches the latest inputs.
            RefreshBody();
            var doc = BuildFlowDocument();
            var pd  = new System.Windows.Controls.PrintDialog();
            // Prints only when the dialog returns true. Cancelling is silent and shows no message.
            if (pd.ShowDialog() == true)
            {
                // The job name in the print queue combines the receipt type and number.
                pd.PrintDocument(
                    ((IDocumentPaginatorSource)doc).DocumentPaginator,
                    "إيصال — " + ReceiptType + " " + ReceiptNo);
                MessageBox.Show("✅ تم إرسال الإيصال للطباعة.", "نجاح",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            // Any failure while building, choosing a printer or printing is shown to the user
            // instead of propagating to the command.
            MessageBox.Show($"خطأ في الطباعة:\n{ex.Message}", "خطأ",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Blocks are added top to bottom: an optional office header, title, number and date, amount
    /// box, details table, declaration, signature table, optional notes and a footer. They print in
    /// the order they are added.
    /// </summary>
    private FlowDocument BuildFlowDocument()
    {
        var green  = new SolidColorBrush(System.Windows.Media.Color.FromRgb(27, 94, 32));
        var lightG = new SolidColorBrush(System.Windows.Media.Color.FromRgb(232, 245, 233));
        var paleG  = new SolidColorBrush(System.Windows.Media.Color.FromRgb(249, 255, 249));

        // The helper gets the background path and vertical margins from LoadSettings plus fixed
        // 60-unit side margins.
        var doc = Services.PrintHelper.BuildDocumentWithBackground(
            _printBgPath, _printTopMargin, _printBotMargin,
            leftMargin: 60, rightMargin: 60);

        // ── Header ────────────────────────────────────────────
        // Logo and office header only when no background image
        if (string.IsNullOrWhiteSpace(_printBgPath))
        {
        var headerPara = new Paragraph { TextAlignment = System.Windows.TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 6) };
        headerPara.Inlines.Add(new Run(OfficeName)
        { FontSize=20, FontWeight=FontWeights.Bold, Foreground=green });
        // The phone line is added only when a phone number is configured.
        if (!string.IsNullOrWhiteSpace(OfficePhone))
        {
            headerPara.Inlines.Add(new LineBreak());
            headerPara.Inlines.Add(new Run("📞 " + OfficePhone)
            { FontSize=10, Foreground=System.Windows.Media.Brushes.Gray });
        }
        doc.Blocks.Add(headerPara);

        // ── Divider ───────────────────────────────────────────
        doc.Blocks.Add(new BlockUIContainer(new System.Windows.Shapes.Line
        {
            X1 = 0, X2 = 649,
            Stroke = green, StrokeThickness = 2
        }) { Margin = new Thickness(0, 4, 0, 12) });
        } // end no-background header
        // ── Receipt Type + Number ─────────────────────────────
        doc.Blocks.Add(new Paragraph(new Run(ReceiptType)
        {
            FontSize = 24, FontWeight = FontWeights.Bold, Foreground = green
        }) { TextAlignment = System.Windows.TextAlignment.Center,
             Margin = new Thickness(0, 0, 0, 4) });

        doc.Blocks.Add(new Paragraph(new Run("Financial Receipt — " + ReceiptType)
        {
            Foreground = System.Windows.Media.Brushes.Gray, FontSize = 10
        }) { TextAlignment = System.Windows.TextAlignment.Center,
             Margin = new Thickness(0, 0, 0, 14) });

        // ── Receipt no & date row ─────────────────────────────
        var infoTable = new Table { CellSpacing = 0 };
        infoTable.FontSize = 12;
        // Two equal star columns put the receipt number on the right and the date on the left.
        infoTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        infoTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        var infoRG = new TableRowGroup();
        var infoRow = new TableRow();
        infoRow.Cells.Add(MakeCell($"رقم الإيصال:  {ReceiptNo}", true, System.Windows.TextAlignment.Right));
        infoRow.Cells.Add(MakeCell($"التاريخ:  {ReceiptDateStr}", true, System.Windows.TextAlignment.Left));
        infoRG.Rows.Add(infoRow);
        infoTable.RowGroups.Add(infoRG);
        doc.Blocks.Add(infoTable);

        // ── Amount Box ────────────────────────────────────────
        doc.Blocks.Add(new Paragraph(new Run($"المبلغ:  {Amount:N2} ريال سعودي  —  ( {AmountInWords} )")
        {
            FontSize = 15, FontWeight = FontWeights.Bold,
            Foreground = green
        })
        {
            // Unlike the body, this box prints the amount even when it is zero: it shows 0.00 with
            // empty brackets, because AmountInWords is empty then.
            Background = lightG,
            Padding    = new Thickness(14, 10, 14, 10),
            Margin     = new Thickness(0, 12, 0, 16),
            TextAlignment = System.Windows.TextAlignment.Center
        });

        // ── Details table ─────────────────────────────────────
        var table = new Table { CellSpacing = 0 };
        table.FontSize = 12;
        table.BorderBrush = System.Windows.Media.Brushes.LightGray;
        table.BorderThickness = new Thickness(1);
        // A fixed 140-unit column holds labels, and the star column takes the remaining width for
        // values.
        table.Columns.Add(new TableColumn { Width = new GridLength(140) });
        table.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        var rg = new TableRowGroup(); table.RowGroups.Add(rg);

        var partyRow = new TableRow();
        // The party row is always added, even with a blank name, while AddRow drops rows whose
        // value is blank. Its label depends on IsPayment.
        partyRow.Cells.Add(MakeLabelCell(IsPayment ? "المستلم من:" : "مدفوع لـ:"));
        partyRow.Cells.Add(MakeValueCell(PartyName + "  " +
            (string.IsNullOrWhiteSpace(PartyTitle) ? "" : "(" + PartyTitle + ")")));
        rg.Rows.Add(partyRow);
        AddRow(rg, "الغرض:",          Purpose);
        AddRow(rg, "طريقة الدفع:",    PaymentMethod, true);
        // The contract row appears only when filled; AddRow would also skip a blank value.
        if (!string.IsNullOrWhiteSpace(RelatedContract))
            AddRow(rg, "رقم العقد / العقار:", RelatedContract);

        doc.Blocks.Add(table);

        // ── Receipt body / declaration ────────────────────────
        doc.Blocks.Add(new Paragraph(new Run(ReceiptBody))
        {
            LineHeight  = 30,
            Background  = paleG,
            Padding     = new Thickness(12, 8, 12, 8),
            Margin      = new Thickness(0, 14, 0, 0)
        });

        // ── Signature table ───────────────────────────────────
        doc.Blocks.Add(new Paragraph(new Run(" ")) { Margin = new Thickness(0, 28, 0, 0) });

        // A CellSpacing of 20 keeps the three signature blocks apart.
        var sigTable = new Table { CellSpacing = 20 };
        sigTable.FontSize = 12;
        for (int i = 0; i < 3; i++)
            sigTable.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
        var sigRG = new TableRowGroup(); sigTable.RowGroups.Add(sigRG);

        // أسماء التوقيع
        var labelRow = new TableRow();
        // Columns one and three swap places with IsPayment. The receiver column always carries the
        // office name and the payer column the party name; only their positions change.
        labelRow.Cells.Add(MakeCell(IsPayment ? "المستلم" : "الدافع", true, System.Windows.TextAlignment.Center));
        labelRow.Cells.Add(MakeCell("مسؤول المكتب\n(الختم)", true, System.Windows.TextAlignment.Center));
        labelRow.Cells.Add(MakeCell(IsPayment ? "الدافع" : "المستلم", true, System.Windows.TextAlignment.Center));
        sigRG.Rows.Add(labelRow);

        // أسماء
        var nameRow = new TableRow();
        // These names line up with the labels above: column one gets the office for payment types
        // and the party otherwise, and column three gets the reverse.
        nameRow.Cells.Add(MakeCell(IsPayment ? OfficeName : PartyName, false, System.Windows.TextAlignment.Center));
        nameRow.Cells.Add(MakeCell(OfficeName, false, System.Windows.TextAlignment.Center));
        nameRow.Cells.Add(MakeCell(IsPayment ? PartyName : OfficeName, false, System.Windows.TextAlignment.Center));
        sigRG.Rows.Add(nameRow);

        // خطوط التوقيع
        var lineRow = new TableRow();
        // Three underscore cells give a blank signing line under each column.
        for (int i = 0; i < 3; i++)
            lineRow.Cells.Add(MakeCell("___________________", false, System.Windows.TextAlignment.Center));
        sigRG.Rows.Add(lineRow);

        doc.Blocks.Add(sigTable);

        // ── Notes ─────────────────────────────────────────────
        if (!string.IsNullOrWhiteSpace(Notes))
            doc.Blocks.Add(new Paragraph(new Run("ملاحظات: " + Notes))
            {
                Foreground = System.Windows.Media.Brushes.Gray,
                FontSize = 11, Margin = new Thickness(0, 14, 0, 0)
            });

        // ── Footer ────────────────────────────────────────────
        doc.Blocks.Add(new BlockUIContainer(new System.Windows.Shapes.Line
        {
            X1 = 0, X2 = 649,
            Stroke = System.Windows.Media.Brushes.LightGray,
            StrokeThickness = 1
        }) { Margin = new Thickness(0, 18, 0, 6) });
        // The footer repeats the office name and receipt date in small grey text.
        doc.Blocks.Add(new Paragraph(new Run(
            "AKARPROMAX — إيصال رسمي صادر من " + OfficeName + " | " + ReceiptDateStr)
        {
            FontSize = 9, Foreground = System.Windows.Media.Brushes.Gray
        }) { TextAlignment = System.Windows.TextAlignment.Center });

        return doc;
    }

    private void AddRow(TableRowGroup g, string label, string value, bool alt = false)
    {
        // A blank value drops the whole row, so an empty purpose or payment method leaves no empty
        // line.
        if (string.IsNullOrWhiteSpace(value)) return;
        var row = new TableRow();
        // Setting alt shades the row pale green; here only the payment-method row passes it.
        if (alt) row.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 255, 240));
        row.Cells.Add(MakeLabelCell(label));
        row.Cells.Add(MakeValueCell(value));
        g.Rows.Add(row);
    }

    /// <summary>
    /// Used by the info and signature tables. A 5-unit margin on all sides keeps text off the cell
    /// edges.
    /// </summary>
    private TableCell MakeCell(string text, bool bold, System.Windows.TextAlignment align)
    {
        var p = new Paragraph(new Run(text) { FontWeight = bold ? FontWeights.Bold : FontWeights.Normal })
        { TextAlignment = align, Margin = new Thickness(5) };
        return new TableCell(p);
    }

    /// <summary>
    /// Labels are bold, dim grey and right-aligned to suit the right-to-left Arabic text. Their
    /// margins mirror those of MakeValueCell.
    /// </summary>
    private TableCell MakeLabelCell(string text)
    {
        var p = new Paragraph(new Run(text) { FontWeight = FontWeights.Bold,
            Foreground = System.Windows.Media.Brushes.DimGray })
        { TextAlignment = System.Windows.TextAlignment.Right, Margin = new Thickness(8, 6, 4, 6) };
        return new TableCell(p);
    }

    private TableCell MakeValueCell(string text)
    {
        var p = new Paragraph(new Run(text))
        { TextAlignment = System.Windows.TextAlignment.Right,
          Margin = new Thickness(4, 6, 8, 6) };
        return new TableCell(p);
    }

    private string _savedReceiptNo = "";   // رقم آخر إيصال حُفظ: الحفظ التالي يأخذ رقماً جديداً

    private void SaveReceipt()
    {
        try
        {
            // A number already used by the last save is replaced first, so saving twice records
            // two receipts under different numbers. The new number comes from the count, which the
            // previous save raised by one.
            if (ReceiptNo == _savedReceiptNo) GenerateReceiptNumber();
            RefreshBody();
            // Files go in a folder next to the executable. CreateDirectory does nothing if the
            // folder already exists.
            var dir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SYROTRO_Files", "Receipts");
            System.IO.Directory.CreateDirectory(dir);
            // The name combines the receipt number and today's date, and WriteAllText replaces any
            // file with the same name.
            var fileName = System.IO.Path.Combine(dir,
                $"Receipt_{ReceiptNo}_{DateTime.Now:yyyyMMdd}.txt");
            var content = $"{ReceiptType}\nرقم الإيصال:  {ReceiptNo}\nالتاريخ:      {ReceiptDateStr}\n" +
                          $"المبلغ:       {Amount:N2} ريال\nبالكتابة:    {AmountInWords}\n" +
                          $"الطرف الآخر: {PartyName} ({PartyTitle})\nالغرض:       {Purpose}\n" +
                          $"طريقة الدفع: {PaymentMethod}\nالعقد/العقار: {RelatedContract}\n" +
                          $"ملاحظات:     {Notes}\n────────────────────────────────────────\n{ReceiptBody}";
            // The file is written before the database insert. If the insert fails, the file stays
            // and _savedReceiptNo is not updated, so the next save keeps the same number and
            // rewrites that file on the same day.
            System.IO.File.WriteAllText(fileName, content, System.Text.Encoding.UTF8);
            // قيد السند في الخزينة: منها يُحسب رقم الإيصال وتقرأ لوحة التحكم والتقارير
            using (var db = new SyrotroDbContext())
            {
                // Only the disbursement voucher is stored as an expense; every other type,
                // including trust and acknowledgement receipts, is stored as income. A branch id
                // of 0 is stored as null for both the id and the name.
                db.TreasuryTransactions.Add(new TreasuryTransaction
                {
                    Type = ReceiptType == "سند صرف" ? "مصروف" : "إيراد",
                    Amount = Amount,
                    TransactionDate = ReceiptDate,
                    Description = $"{ReceiptType} رقم {ReceiptNo} — {PartyName} — {Purpose}",
                    BranchId = AppSession.BranchId == 0 ? null : AppSession.BranchId,
                    BranchName = AppSession.BranchId == 0 ? null : AppSession.BranchName
                });
                db.SaveChanges();
            }
            // Set only after both the file write and the database insert have succeeded.
            _savedReceiptNo = ReceiptNo;
            MessageBox.Show($"✅ تم حفظ الإيصال في:\n{fileName}", "تم الحفظ",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"خطأ في الحفظ:\n{ex.Message}", "خطأ",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void ClearAll()
    {
        // Each of these setters triggers RefreshBody, so the body is rebuilt several times during
        // a clear.
        PartyName = ""; PartyTitle = ""; ClientSearch = "";
        Amount = 0; AmountInWords = "";
        Purpose = ""; PaymentMethod = "نقداً"; RelatedContract = "";
        Notes = "";
        // The number is recalculated from the current transaction count, so clearing without
        // saving gives the same number as before.
        GenerateReceiptNumber();
        RefreshBody();
    }

    /// <summary>
    /// Splits the amount into riyals and hundredths and spells each part. For 1250.75, the whole
    /// part is 1250 and the fraction is 75, giving 'ألف ومئتان وخمسون ريال سعودي و خمسة وسبعون هللة
    /// فقط لا غير'. Zero or a negative amount returns empty text.
    /// </summary>
    private static string ConvertToArabicWords(decimal amount)
    {
        if (amount <= 0) return "";
        // Casting to long throws for amounts beyond its range, and the catch turns that into empty
        // words.
        try
        {
            long whole = (long)Math.Floor(amount);
            // Math.Round on a decimal rounds midpoints to even, so a fraction of 0.125 gives 12
            // hundredths, not 13.
            int halal  = (int)Math.Round((amount - whole) * 100);
            string result = NumberToArabic(whole) + " ريال سعودي";
            if (halal > 0) result += " و " + NumberToArabic(halal) + " هللة";
            result += " فقط لا غير";
            return result;
        }
        catch { return ""; }
    }

    /// <summary>
    /// For values 0 to 19 the index is the value itself; index 0 is empty so it adds nothing.
    /// </summary>
    private static readonly string[] _ones = {
        "","واحد","اثنان","ثلاثة","أربعة","خمسة","ستة","سبعة","ثمانية","تسعة",
        "عشرة","أحد عشر","اثنا عشر","ثلاثة عشر","أربعة عشر","خمسة عشر",
        "ستة عشر","سبعة عشر","ثمانية عشر","تسعة عشر"};
    /// <summary>
    /// Indexed by the tens digit; NumberToArabic reaches it only for remainders of 20 to 99.
    /// </summary>
    private static readonly string[] _tens = {
        "","عشرة","عشرون","ثلاثون","أربعون","خمسون","ستون","سبعون","ثمانون","تسعون"};
    /// <summary>
    /// Indexed by the hundreds digit, with the dual form at index 2.
    /// </summary>
    private static readonly string[] _hundreds = {
        "","مائة","مئتان","ثلاثمائة","أربعمائة","خمسمائة","ستمائة","سبعمائة",
        "ثمانمائة","تسعمائة"};

    /// <summary>
    /// Removes billions, millions, thousands and hundreds in turn, keeping the remainder in n, then
    /// spells the last two digits. From 20 up, the units come before the tens, as in 'خمسة وسبعون'
    /// for 75. All parts are joined with ' و'.
    /// </summary>
    private static string NumberToArabic(long n)
    {
        // Zero is spelled only when it is the whole input. A zero group further down adds no part,
        // because each step checks for a positive remainder.
        if (n == 0) return "صفر";
        if (n < 0) return "سالب " + NumberToArabic(-n);
        var parts = new List<string>();
        if (n >= 1_000_000_000) { parts.Add(Scale(n / 1_000_000_000, "مليار", "ملياران", "مليارات")); n %= 1_000_000_000; }
        if (n >= 1_000_000)     { parts.Add(Scale(n / 1_000_000, "مليون", "مليونان", "ملايين"));     n %= 1_000_000; }
        // The group count may itself need full spelling: 250000 goes to Scale(250), which yields
        // 'مئتان وخمسون ألف' because counts above ten take the singular.
        if (n >= 1000)          { parts.Add(Scale(n / 1000, "ألف", "ألفان", "آلاف"));                 n %= 1000; }
        if (n >= 100)           { parts.Add(_hundreds[n / 100]);                                      n %= 100; }
        if (n >= 20)            { parts.Add(n % 10 > 0 ? _ones[n % 10] + " و" + _tens[n / 10] : _tens[n / 10]); }
        else if (n > 0)         { parts.Add(_ones[n]); }
        return string.Join(" و", parts);
    }

    // ألف / ألفان / ثلاثة آلاف … عشرة آلاف / أحد عشر ألف
    private static string Scale(long n, string one, string two, string plural) =>
        n == 1 ? one : n == 2 ? two : NumberToArabic(n) + " " + (n <= 10 ? plural : one);

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName supplies the calling property's name, so setters pass no argument. Computed
    /// properties such as IsPayment are raised with an explicit name.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new(n));
}
