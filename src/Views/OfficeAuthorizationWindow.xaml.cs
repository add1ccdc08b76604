/*
 * Builds a printable marketing-authorization form for one property from the property record, its
 * ownership rows and a list of witnesses, and shows it as a live FlowDocument preview. The
 * constructor fills read-only fields and the client picker, then renders the first preview. Every
 * witness change or form text change rebuilds the whole preview through GeneratePreview. Printing
 * sends that same FlowDocument to a print dialog, while Word export rebuilds the same content
 * separately as an OpenXML document using the static Word* helpers. A signed copy can also be
 * copied into a numbered file under the property's folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GaldaTia.Models;
using GaldaTia.ViewModels;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GaldaTia.Views
{
    public partial class OfficeAuthorizationWindow : Window
    {
        private readonly Property _property;
        /// <summary>
        /// Supplied by the caller and only read here, as the owners' signature rows in both the
        /// preview and the Word export.
        /// </summary>
        private readonly ObservableCollection<OwnershipRow> _ownerships;
        /// <summary>
        /// Bound to the witness grid. The add and remove handlers change it, and both renderers
        /// read it, so the preview and the export always list the same witnesses.
        /// </summary>
        private readonly ObservableCollection<Client> _witnesses;
        /// <summary>
        /// Base folder under which UploadSigned_Click creates the subfolder that receives signed
        /// copies.
        /// </summary>
        private readonly string _propertyDir;
        /// <summary>
        /// Default office name. LoadFormData replaces it with the first settings row's OfficeName
        /// when one exists and the read succeeds.
        /// </summary>
        private string _officeName = "المكتب العقاري";

        public OfficeAuthorizationWindow(Property property,
                                         ObservableCollection<OwnershipRow> ownerships,
                                         string propertyDir)
        {
            InitializeComponent();
            _property = property; _ownerships = ownerships; _propertyDir = propertyDir;
            _witnesses = new ObservableCollection<Client>();
            dgWitnesses.ItemsSource = _witnesses;
            // Order matters: GeneratePreview reads txtPropertyId, txtPropertyType and _officeName,
            // which LoadFormData sets, so the preview must come after it.
            LoadFormData();
            LoadClients();
            GeneratePreview();
        }

        private void LoadFormData()
        {
            // An Id of zero or less marks an unsaved property. The marker text then appears in the
            // preview, the print job title and the export and upload file names.
            txtPropertyId.Text   = _property.Id > 0 ? _property.Id.ToString() : "(جديد)";
            txtCommissioner.Text = _property.CommissionerName ?? "";
            txtOfferType.Text    = _property.OfferType ?? "";
            txtPropertyType.Text = (_property.Type + " " + _property.SubType).Trim();
            // Joins the owners' client names with a connector word. For example, owners A and B
            // give "A و B". With no rows, or only blank names, the property's own OwnerName is
            // used instead.
            string ownerName = string.Join(" و ", _ownerships.Select(o => o.ClientName));
            if (string.IsNullOrWhiteSpace(ownerName)) ownerName = _property.OwnerName ?? "";
            txtOwnerName.Text = ownerName;
            // Any database failure is swallowed and the default office name stays in place.
            try { using var db = new SyrotroDbContext(); _officeName = db.Settings.FirstOrDefault()?.OfficeName ?? "المكتب العقاري"; } catch { }
            txtOfficeName.Text = _officeName;
        }

        private void LoadClients()
        {
            // If loading fails, the combo box is simply left without items.
            try { using var db = new SyrotroDbContext(); cmbClients.ItemsSource = db.Clients.OrderBy(c => c.Name).ToList(); } catch { }
        }

        private void AddWitnessFromList_Click(object sender, RoutedEventArgs e)
        {
            // Duplicates are detected by client Id, so picking a client who is already listed does
            // nothing. The selection is cleared only after a successful add.
            if (cmbClients.SelectedItem is Client c && !_witnesses.Any(w => w.Id == c.Id))
            { _witnesses.Add(c); cmbClients.SelectedItem = null; GeneratePreview(); }
        }

        private void AddWitnessManual_Click(object sender, RoutedEventArgs e)
        {
            // The identity number is optional. Only name and mobile are required by the check
            // below.
            string name = txtWitnessName.Text.Trim(), mobile = txtWitnessMobile.Text.Trim(), id = txtWitnessId.Text.Trim();
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(mobile))
            { MessageBox.Show("يرجى إدخال اسم الشاهد ورقم جواله.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            try
            {
                using var db = new SyrotroDbContext();
                // An existing client with the same mobile is reused as stored, so the typed name
                // and identity are ignored in that case. Otherwise a new client is created.
                var client = db.Clients.FirstOrDefault(c => c.Mobile == mobile)
                             ?? new Client { Name = name, Mobile = mobile, IdentityNumber = id, Address = "", IdentityDocumentPath = "" };
                // A new client still has Id 0, so it is saved first and receives a real Id before
                // it joins the witness list.
                if (client.Id == 0) { db.Clients.Add(client); db.SaveChanges(); }
                // The manual path checks for duplicates by mobile rather than Id. The input boxes
                // are cleared even when the witness was already listed.
                if (!_witnesses.Any(x => x.Mobile == mobile)) { _witnesses.Add(client); GeneratePreview(); }
                txtWitnessName.Clear(); txtWitnessMobile.Clear(); txtWitnessId.Clear();
            }
            catch (Exception ex) { MessageBox.Show("خطأ:\n" + ex.Message); }
        }

        private void RemoveWitness_Click(object sender, RoutedEventArgs e)
        {
            // Each grid row's remove button carries its Client as DataContext, and that instance
            // is the one removed from the list.
            if (sender is Button { DataContext: Client c }) { _witnesses.Remove(c); GeneratePreview(); }
        }

        private void OnFormDataChanged(object sender, TextChangedEventArgs e) => GeneratePreview();

        /// <summary>
        /// Clears and rebuilds the whole document on every call, so it stays consistent with the
        /// current fields no matter how often it is triggered.
        /// </summary>
        private void GeneratePreview()
        {
            fwdDocument.Blocks.Clear();

            // Blank or missing commissioner name, identity, offer type and description each become
            // a dotted line to be filled in by hand.
            string commissionerName     = _property.CommissionerName?.Trim()     is { Length: > 0 } cn ? cn : "..........................";
            string commissionerIdentity = _property.CommissionerIdentity?.Trim() is { Length: > 0 } ci ? ci : "..........................";
            string offerType    = string.IsNullOrWhiteSpace(_property.OfferType) ? ".........................." : _property.OfferType!;
            string desc         = string.IsNullOrWhiteSpace(txtDescription.Text) ? ".........................." : txtDescription.Text.Trim();
            // Only non-blank parts are joined. For example, a city with no district gives just the
            // city, and both blank give an empty string.
            string location     = string.Join(" - ", new[] { _property.City, _property.District }.Where(x => !string.IsNullOrWhiteSpace(x)));
            string propId       = txtPropertyId.Text;

            // Header
            fwdDocument.Blocks.Add(FPara("نموذج تفويض مكتب عقاري بالتسويق", 22, true, TextAlignment.Center));
            fwdDocument.Blocks.Add(FPara($"التاريخ: {DateTime.Now:yyyy/MM/dd}    |    رقم العقار: {propId}", 12, false, TextAlignment.Right, Brushes.Gray));
            fwdDocument.Blocks.Add(new BlockUIContainer(new Separator { Margin = new Thickness(0, 4, 0, 12) }));

            // Body
            string bodyTxt =
                $"نُفوِّض مكتب ({_officeName}) تمثيلنا والتسويق للعقار رقم ({propId})، " +
                $"الواقع في: {location}، نوعه: {txtPropertyType.Text}، ووصفه: {desc}.\n\n" +
                $"العمل المطلوب: [{offerType}]، بواسطة السيد/ة ({commissionerName})، هوية رقم ({commissionerIdentity})، " +
                $"مع صلاحية استقبال العروض وإتمام الإجراءات اللازمة نيابةً عنا.";
            fwdDocument.Blocks.Add(FPara(bodyTxt, 14, false));

            // Owners table
            fwdDocument.Blocks.Add(FPara("توقيعات الملاك:", 15, true, TextAlignment.Right));
            var tTbl = FTable();
            FAddRow(tTbl, new[] { "الاسم", "رقم الهوية", "التوقيع" }, true);
            // With no ownership rows, a single row is made from the property's OwnerName with an
            // empty identity, so the table is never empty.
            var owners = _ownerships.Any()
                ? _ownerships.Select(o => (o.ClientName, o.ClientIdentityNumber ?? "", " ......................... ")).ToList()
                : new List<(string, string, string)> { (_property.OwnerName ?? "", "", " ......................... ") };
            foreach (var (n, id, sign) in owners) FAddRow(tTbl, new[] { n, id, sign });
            fwdDocument.Blocks.Add(tTbl);

            // Commissioner signature
            var pCom = new Paragraph { Margin = new Thickness(0, 12, 0, 12) };
            pCom.Inlines.Add(new Run("المفوض:  "));
            pCom.Inlines.Add(new Run(commissionerName) { FontWeight = FontWeights.Bold });
            pCom.Inlines.Add(new Run($"   هوية: {commissionerIdentity}   توقيعه: ........................"));
            fwdDocument.Blocks.Add(pCom);

            // Witnesses
            if (_witnesses.Any())
            {
                fwdDocument.Blocks.Add(FPara("الشهود:", 15, true, TextAlignment.Right));
                var wTbl = FTable();
                FAddRow(wTbl, new[] { "الاسم", "رقم الهوية", "التوقيع" }, true);
                foreach (var w in _witnesses) FAddRow(wTbl, new[] { w.Name ?? "", w.IdentityNumber ?? "", " ......................... " });
                fwdDocument.Blocks.Add(wTbl);
            }

            // Office stamp line
            fwdDocument.Blocks.Add(FPara("مصادقة المكتب العقاري:", 14, true, TextAlignment.Right, null, new Thickness(0, 20, 0, 4)));
            fwdDocument.Blocks.Add(FPara("الاسم: ......................   التوقيع: ......................   الختم: ......................", 13, false));
        }

        /// <summary>
        /// Size, weight and colour go on the single run, while alignment and the optional margin go
        /// on the paragraph.
        /// </summary>
        private static Paragraph FPara(string text, double fs = 13, bool bold = false,
            TextAlignment align = TextAlignment.Right, Brush? color = null, Thickness? margin = null)
        {
            var run = new Run(text) { FontSize = fs };
            if (bold)  run.FontWeight = FontWeights.Bold;
            if (color != null) run.Foreground = color;
            var para = new Paragraph(run) { TextAlignment = align };
            if (margin.HasValue) para.Margin = margin.Value;
            return para;
        }

        private static Table FTable()
        {
            // Three equal star-width columns match the three values every row passes in: name,
            // identity, signature.
            var t = new Table { CellSpacing = 5, Margin = new Thickness(0, 0, 0, 10) };
            for (int i = 0; i < 3; i++) t.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
            t.RowGroups.Add(new TableRowGroup());
            return t;
        }

        /// <summary>
        /// Rows are added to RowGroups[0], so the table must already have a row group, as FTable
        /// provides. Header rows get a grey background and bold text.
        /// </summary>
        private static void FAddRow(Table t, string[] vals, bool header = false)
        {
            var row = new TableRow();
            if (header) row.Background = Brushes.LightGray;
            foreach (var v in vals)
            {
                var cell = new TableCell(FPara(v, 13, header)) { Padding = new Thickness(4) };
                cell.BorderBrush = Brushes.LightGray; cell.BorderThickness = new Thickness(0.5);
                row.Cells.Add(cell);
            }
            t.RowGroups[0].Rows.Add(row);
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // When access is refused, the method returns before any dialog opens.
            if (!App.EnsureProtectedFeatureAccess("طباعة تفويض المكتب")) return;
            var dlg = new System.Windows.Controls.PrintDialog();
            if (dlg.ShowDialog() == true)
                dlg.PrintDocument(((IDocumentPaginatorSource)fwdDocument).DocumentPaginator, $"تفويض تسويق عقار {txtPropertyId.Text}");
        }

        private void ExportWord_Click(object sender, RoutedEventArgs e)
        {
            // The suggested name combines the property number with the current date in yyyyMMdd
            // form, and the dialog starts on the desktop.
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "حفظ نموذج التفويض كـ Word",
                Filter = "ملف Word|*.docx", FileName = $"تفويض_مكتب_عقار_{txtPropertyId.Text}_{DateTime.Now:yyyyMMdd}",
                DefaultExt = ".docx", InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };
            if (dlg.ShowDialog() != true) return;
            try
            {
                BuildWordDocument(dlg.FileName);
                if (MessageBox.Show("✅ تم الحفظ:\n" + dlg.FileName + "\n\nهل تريد فتحه الآن؟", "تم", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    Process.Start(new ProcessStartInfo { FileName = dlg.FileName, UseShellExecute = true });
            }
            catch (Exception ex) { MessageBox.Show("خطأ أثناء إنشاء الملف:\n" + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        // ── OpenXML helpers ───────────────────────────────────────────────────
        internal static W.Paragraph WordParagraph(string text, bool bold = false, int fs = 24, bool center = false)
        {
            // OpenXML font size is in half-points, so the default 24 gives 12 pt and the title's
            // 36 gives 18 pt. Arabic is set as the bidirectional language.
            var rPr = new W.RunProperties(
                new W.RunFonts { Ascii = "Traditional Arabic", ComplexScript = "Traditional Arabic" },
                new W.FontSize { Val = fs.ToString() },
                new W.Languages { Bidi = "ar-SA" });
            if (bold) rPr.Append(new W.Bold());
            // BiDi makes the paragraph right-to-left. The text is fully justified unless center is
            // requested.
            var pPr = new W.ParagraphProperties(new W.BiDi(), new W.Justification { Val = center ? W.JustificationValues.Center : W.JustificationValues.Both });
            // Preserve keeps leading and trailing spaces, such as those padding the signature
            // placeholders.
            return new W.Paragraph(pPr, new W.Run(rPr, new W.Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }));
        }

        internal static W.TableCell WordCell(string text, bool hdr = false)
        {
            var cellPr = new W.TableCellProperties(new W.TableCellBorders(
                new W.TopBorder    { Val = W.BorderValues.Single },
                new W.BottomBorder { Val = W.BorderValues.Single },
                new W.LeftBorder   { Val = W.BorderValues.Single },
                new W.RightBorder  { Val = W.BorderValues.Single }));
            // Every cell gets single borders on all four sides. For header cells, hdr only
            // switches on bold text.
            return new W.TableCell(cellPr, WordParagraph(text, hdr));
        }

        internal static W.Table WordTable(string[] headers, string[][] rows)
        {
            // The Pct width unit is in fiftieths of a percent, so 5000 makes the table span the
            // full text width.
            var tbl = new W.Table(
                new W.TableProperties(new W.TableWidth { Width = "5000", Type = W.TableWidthUnitValues.Pct }));
            var hRow = new W.TableRow();
            foreach (var h in headers) hRow.Append(WordCell(h, true));
            tbl.Append(hRow);
            // Each row is written with exactly the cells it contains. Rows are not padded to the
            // header's length.
            foreach (var row in rows)
            { var r = new W.TableRow(); foreach (var c in row) r.Append(WordCell(c)); tbl.Append(r); }
            return tbl;
        }

        private void BuildWordDocument(string path)
        {
            // Recomputes the same values and placeholders as GeneratePreview, so a change to one
            // rendering usually needs the same change in the other.
            string commissionerName     = _property.CommissionerName?.Trim()     is { Length: > 0 } cn ? cn : "..........................";
            string commissionerIdentity = _property.CommissionerIdentity?.Trim() is { Length: > 0 } ci ? ci : "..........................";
            string offerType = string.IsNullOrWhiteSpace(_property.OfferType) ? ".........................." : _property.OfferType!;
            string desc      = string.IsNullOrWhiteSpace(txtDescription.Text)  ? ".........................." : txtDescription.Text.Trim();
            string location  = string.Join(" - ", new[] { _property.City, _property.District }.Where(x => !string.IsNullOrWhiteSpace(x)));
            string propId    = txtPropertyId.Text;

            // The using declaration disposes the package when the method ends, closing the file
            // after Save.
            using var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
            var mainPart = doc.AddMainDocumentPart();
            mainPart.Document = new DocumentFormat.OpenXml.Wordprocessing.Document();
            var body     = new W.Body();
            mainPart.Document.Append(body);

            body.Append(WordParagraph("نموذج تفويض مكتب عقاري بالتسويق", bold: true, fs: 36, center: true));
            body.Append(WordParagraph($"التاريخ: {DateTime.Now:yyyy/MM/dd}    |    رقم العقار: {propId}", fs: 20, center: true));
            body.Append(WordParagraph("────────────────────────────────────────", fs: 24, center: true));
            body.Append(WordParagraph($"نُفوِّض مكتب ({_officeName}) تمثيلنا والتسويق للعقار رقم ({propId})، " +
                $"الواقع في: {location}، نوعه: {txtPropertyType.Text}، ووصفه: {desc}.\n\n" +
                $"العمل المطلوب: [{offerType}]، بواسطة السيد/ة ({commissionerName})، هوية رقم ({commissionerIdentity})، " +
                $"مع صلاحية استقبال العروض وإتمام الإجراءات اللازمة."));
            // Empty paragraphs act as vertical spacers between sections.
            body.Append(WordParagraph(""));
            body.Append(WordParagraph("توقيعات الملاك:", bold: true));

            var owners = _ownerships.Any()
                ? _ownerships.Select(o => new[] { o.ClientName, o.ClientIdentityNumber ?? "", " ......................... " }).ToArray()
                : new[] { new[] { _property.OwnerName ?? "", "", " ......................... " } };
            body.Append(WordTable(new[] { "الاسم", "رقم الهوية", "التوقيع" }, owners));
            body.Append(WordParagraph(""));
            body.Append(WordParagraph($"المفوض: {commissionerName}   هوية: {commissionerIdentity}   توقيعه: ........................"));
            body.Append(WordParagraph(""));

            if (_witnesses.Any())
            {
                body.Append(WordParagraph("الشهود:", bold: true));
                var wits = _witnesses.Select(w => new[] { w.Name ?? "", w.IdentityNumber ?? "", " ......................... " }).ToArray();
                body.Append(WordTable(new[] { "الاسم", "رقم الهوية", "التوقيع" }, wits));
                body.Append(WordParagraph(""));
            }

            body.Append(WordParagraph("مصادقة المكتب العقاري:", bold: true));
            body.Append(WordParagraph("الاسم: ......................   التوقيع: ......................   الختم: ......................"));
            // Section properties are appended as the body's last element. A margin of 720 twips is
            // half an inch on each side.
            body.Append(new W.SectionProperties(new W.PageMargin { Top = 720, Right = 720, Bottom = 720, Left = 720 }));
            mainPart.Document.Save();
        }

        private void UploadSigned_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "اختر النموذج الموقع", Filter = "ملفات|*.pdf;*.jpg;*.jpeg;*.png;*.docx;*.doc"
            };
            if (dlg.ShowDialog() != true) return;
            // Signed copies go into a fixed subfolder of the property folder, which is created if
            // missing.
            string dir = Path.Combine(_propertyDir, "وكالات");
            Directory.CreateDirectory(dir);
            string ext = Path.GetExtension(dlg.FileName);
            // Numbering starts after the files already matching the prefix. For example, two
            // existing copies give 3, and the loop keeps incrementing while that name is taken.
            int n = Directory.GetFiles(dir, "تفويض مكتب*").Length + 1;
            string dest = Path.Combine(dir, $"تفويض مكتب{n}_{txtPropertyId.Text}{ext}");
            while (File.Exists(dest)) dest = Path.Combine(dir, $"تفويض مكتب{++n}_{txtPropertyId.Text}{ext}");
            try
            {
                // Because the loop above only ends on a free name, the overwrite flag normally has
                // nothing to overwrite.
                File.Copy(dlg.FileName, dest, true);
                MessageBox.Show($"✅ تم رفع الملف:\n{Path.GetFileName(dest)}\nفي: {dir}", "تم", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex) { MessageBox.Show("خطأ:\n" + ex.Message); }
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
