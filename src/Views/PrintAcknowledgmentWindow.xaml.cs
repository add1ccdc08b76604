/*
 * Builds a printable acknowledgment as a FlowDocument from a property, its ownership rows and a
 * list of witnesses, then prints it. The constructor stores its inputs and renders the document
 * once. Each witness added through AddWitness_Click is looked up, or saved as a client, by mobile
 * number. It is then appended to the shared _witnesses list and the whole document is rebuilt.
 * GenerateDocumentContent reads only the constructor's fields plus _witnesses, so it can run any
 * number of times. Printing is gated by App.EnsureProtectedFeatureAccess before the print dialog
 * opens.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GaldaTia.Models;
using GaldaTia.ViewModels;

namespace GaldaTia.Views
{
    public partial class PrintAcknowledgmentWindow : Window
    {
        /// <summary>
        /// Inputs from the caller, held for the life of the window so every rebuild of the document
        /// draws on the same property, owners and serial.
        /// </summary>
        private Property _property;
        private System.Collections.ObjectModel.ObservableCollection<OwnershipRow> _ownerships;
        private int _propertySerial;
        private string _propertyDir;
        /// <summary>
        /// Witnesses added in this window. The list is bound to dgWitnesses, so the grid and the
        /// printed witness table show the same entries.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Client> _witnesses;

        /// <summary>
        /// InitializeComponent must run first because ackDoc and dgWitnesses come from the markup
        /// and are used right after. The document is rendered here, so it shows with an empty
        /// witness table before any witness is added.
        /// </summary>
        public PrintAcknowledgmentWindow(Property property, System.Collections.ObjectModel.ObservableCollection<OwnershipRow> ownerships, int propertySerial, string propertyDir)
        {
            InitializeComponent();
            _property = property;
            _ownerships = ownerships;
            _propertySerial = propertySerial;
            _propertyDir = propertyDir;

            _witnesses = new System.Collections.ObjectModel.ObservableCollection<Client>();
            dgWitnesses.ItemsSource = _witnesses;

            GenerateDocumentContent();
        }

        /// <summary>
        /// Name and mobile are required; the identity number may be empty. A client whose mobile
        /// matches is reused, otherwise a new client is saved from the typed values.
        /// </summary>
        private void AddWitness_Click(object sender, RoutedEventArgs e)
        {
            string name = txtWitnessName.Text.Trim();
            string mobile = txtWitnessMobile.Text.Trim();
            string id = txtWitnessId.Text.Trim();

            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(mobile))
            {
                MessageBox.Show("الرجاء إدخال اسم الشاهد ورقم جواله.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                using (var db = new SyrotroDbContext())
                {
                    // Matching is on mobile alone. If the mobile already belongs to a client, a
                    // different typed name or identity is ignored and the stored record is what
                    // gets printed.
                    var existing = db.Clients.FirstOrDefault(c => c.Mobile == mobile);
                    if (existing != null)
                    {
                        // Duplicates are skipped by client id. Entering the same mobile twice
                        // leaves the list unchanged and shows no message, though the document is
                        // still rebuilt below.
                        if (!_witnesses.Any(w => w.Id == existing.Id))
                        {
                            _witnesses.Add(existing);
                            MessageBox.Show($"تم سحب بيانات الشاهد المسجل مسبقاً برقم العميل ({existing.Id}).");
                        }
                    }
                    else
                    {
                        // The witness is stored as an ordinary client, so a later acknowledgment
                        // finds it by mobile instead of creating it again.
                        var newWitness = new Client 
                        { 
                            Name = name, 
                            Mobile = mobile, 
                            IdentityNumber = id,
                            Address = "",
                            IdentityDocumentPath = ""
                        };
                        db.Clients.Add(newWitness);
                        // SaveChanges runs before the add so that newWitness.Id holds the key
                        // assigned on save. That Id is used in the message and in later duplicate
                        // checks.
                        db.SaveChanges();
                        _witnesses.Add(newWitness);
                        MessageBox.Show($"تم حفظ الشاهد كعميل جديد برقم ({newWitness.Id}).");
                    }
                }

                // Inputs are cleared and the document rebuilt only after the database work
                // succeeds. On an exception the typed values stay in place for another try.
                txtWitnessName.Clear();
                txtWitnessMobile.Clear();
                txtWitnessId.Clear();

                GenerateDocumentContent();
            }
            catch (Exception ex)
            {
                MessageBox.Show("حدث خطأ أثناء حفظ الشاهد:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Clears ackDoc first, so repeated calls replace the content instead of appending another
        /// copy. Blocks are added in reading order: title, date and serial, body, owners table,
        /// commissioner line, witnesses table, then office approval.
        /// </summary>
        private void GenerateDocumentContent()
        {
            ackDoc.Blocks.Clear();

            // Title
            var title = new Paragraph(new Run("إقرار تفويض حضور ملاك العقار"))
            {
                FontSize = 24,
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 20)
            };
            ackDoc.Blocks.Add(title);

            // Date and Serial
            var dateTerm = new Paragraph(new Run($"تاريخ الإقرار: {DateTime.Now:yyyy/MM/dd}\nرقم تسلسل العقار: {_propertySerial}"))
            {
                FontSize = 14,
                TextAlignment = TextAlignment.Left,
                Foreground = Brushes.Gray,
                Margin = new Thickness(0, 0, 0, 20)
            };
            // The date comes from DateTime.Now at each rebuild, so it reflects the time of the
            // latest witness addition, not of opening the window.
            ackDoc.Blocks.Add(dateTerm);

            // Body Text
            string commissionerName = _property.CommissionerName ?? ".......................";
            // Only null commissioner fields fall back to dotted placeholders to be filled by hand.
            // An empty string is printed as empty.
            string commissionerId = _property.CommissionerIdentity ?? ".......................";
            // Owner names are joined with the separator string; rows A and B give A, separator, B.
            // With no rows the join gives an empty string. The property's OwnerName is then used,
            // and if that is also null or empty, a dotted placeholder.
            string ownersNames = string.Join(" و ", _ownerships.Select(o => o.ClientName));
            if (string.IsNullOrEmpty(ownersNames)) ownersNames = _property.OwnerName;
            if (string.IsNullOrEmpty(ownersNames)) ownersNames = ".......................";

            // The number in the body is the caller-supplied propertySerial, which PropertiesView
            // passes as the property's Id.
            var pOwners = new Paragraph(new Run($"نقر نحن الملاك المذكورة أسماؤنا أدناه ({ownersNames})، ")) { FontSize = 16 };
            var pRep = new Paragraph(new Run($"بأننا قد حضرنا وفوضنا السيد/ة ({commissionerName})، " +
                                             $"هوية رقم ({commissionerId})، لتمثيلنا ومباشرة كافة الطلبات والإجراءات الخاصة بالعقار رقم ({_propertySerial})، " +
                                             $"بما في ذلك البيع أو التأجير عبر النظام أو التعامل مع المكتب العقاري نيابة عنا."))
            {
                FontSize = 16,
                Margin = new Thickness(0, 0, 0, 20)
            };
            ackDoc.Blocks.Add(pOwners);
            ackDoc.Blocks.Add(pRep);

            // Owners signature table
            var pSigHeader = new Paragraph(new Run("توقيعات الملاك المفوضين:"))
            {
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 10, 0, 10)
            };
            ackDoc.Blocks.Add(pSigHeader);

            // Three fixed columns of 200, 150 and 150 device-independent units hold the name, the
            // labelled identity and a blank signature line.
            var tableOwners = new Table { CellSpacing = 5, Margin = new Thickness(0, 0, 0, 20) };
            tableOwners.Columns.Add(new TableColumn { Width = new GridLength(200) });
            tableOwners.Columns.Add(new TableColumn { Width = new GridLength(150) });
            tableOwners.Columns.Add(new TableColumn { Width = new GridLength(150) });

            var rowGroupOwners = new TableRowGroup();
            tableOwners.RowGroups.Add(rowGroupOwners);

            // One row per ownership. The identity number is appended after a label, so an empty
            // value prints just the label.
            foreach (var o in _ownerships)
            {
                var row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run(o.ClientName))));
                row.Cells.Add(new TableCell(new Paragraph(new Run("هوية: " + o.ClientIdentityNumber))));
                row.Cells.Add(new TableCell(new Paragraph(new Run("التوقيع: .................")))); // Blank space for manual signature
                rowGroupOwners.Rows.Add(row);
            }
            
            // If no owners, add at least the main owner
            if (!rowGroupOwners.Rows.Any())
            {
                // The fallback row uses the property's OwnerName, or a generic label when it is
                // null, with dotted blanks for identity and signature.
                var row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run(_property.OwnerName ?? "المالك"))));
                row.Cells.Add(new TableCell(new Paragraph(new Run("هوية: ............."))));
                row.Cells.Add(new TableCell(new Paragraph(new Run("التوقيع: ................."))));
                rowGroupOwners.Rows.Add(row);
            }

            ackDoc.Blocks.Add(tableOwners);

            // Commissioner signature
            var pComm = new Paragraph()
            {
                Margin = new Thickness(0, 20, 0, 20)
            };
            // The commissioner name is a separate bold run and reuses the same placeholder
            // fallback as the body text.
            pComm.Inlines.Add(new Run("المفوض المستلم للوكالة:  "));
            pComm.Inlines.Add(new Run(commissionerName) { FontWeight = FontWeights.Bold });
            pComm.Inlines.Add(new Run("     توقيع المفوض: ........................."));
            ackDoc.Blocks.Add(pComm);

            // Witnesses signatures
            var pWitHeader = new Paragraph(new Run("بحضور الشهود الموقعين أدناه:"))
            {
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 10, 0, 10)
            };
            ackDoc.Blocks.Add(pWitHeader);

            // The witness table has the owners table's column layout but no fallback row, so with
            // no witnesses it stays empty under its header.
            var tableWit = new Table { CellSpacing = 5, Margin = new Thickness(0, 0, 0, 20) };
            tableWit.Columns.Add(new TableColumn { Width = new GridLength(200) });
            tableWit.Columns.Add(new TableColumn { Width = new GridLength(150) });
            tableWit.Columns.Add(new TableColumn { Width = new GridLength(150) });

            var rowGroupWit = new TableRowGroup();
            tableWit.RowGroups.Add(rowGroupWit);

            foreach (var w in _witnesses)
            {
                var row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run(w.Name))));
                row.Cells.Add(new TableCell(new Paragraph(new Run("هوية: " + w.IdentityNumber))));
                row.Cells.Add(new TableCell(new Paragraph(new Run("التوقيع: ................."))));
                rowGroupWit.Rows.Add(row);
            }
            ackDoc.Blocks.Add(tableWit);

            // Admin stamp
            var pAdmin = new Paragraph(new Run("مصادقة مسؤول المكتب العقاري:"))
            {
                Margin = new Thickness(0, 30, 0, 0),
                FontWeight = FontWeights.Bold
            };
            // The office approval line is static, with blanks for name, signature and stamp to be
            // filled on paper.
            var pAdmin2 = new Paragraph(new Run("الاسم: .........................         التوقيع: .........................         الختم: ........................."));
            ackDoc.Blocks.Add(pAdmin);
            ackDoc.Blocks.Add(pAdmin2);
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // The access check runs before the print dialog opens; if it fails, the handler
            // returns without printing.
            if (!App.EnsureProtectedFeatureAccess("طباعة إقرار التفويض")) return;
            PrintDialog printDialog = new PrintDialog();
            // ShowDialog returns a nullable bool, and only an explicit true prints. Cancelling the
            // print dialog leaves this window open with its witnesses.
            if (printDialog.ShowDialog() == true)
            {
                // The FlowDocument is printed through its paginator, and the job description
                // carries the property serial for the print queue.
                printDialog.PrintDocument(((IDocumentPaginatorSource)ackDoc).DocumentPaginator, "طباعة إقرار تفويض - عقار " + _propertySerial);
                MessageBox.Show("تم إرسال المستند إلى الطابعة المختارة (يمكنك حفظه كـ PDF لو اخترت Microsoft Print to PDF).", "تمت الطباعة", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
