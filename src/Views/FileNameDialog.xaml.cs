/*
 * Dialog for picking a file name from a fixed list of document types, each followed by an
 * underscore and the property number. When a real property label is passed, the number box is
 * prefilled and hidden. Otherwise, typing a number rebuilds the list through RefreshComboItems and
 * keeps the selected position. A preview shows the name with invalid file-name characters replaced
 * by underscores, plus the extension. Save applies the same replacement, rejects an empty result,
 * and returns the name through ChosenName with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace GaldaTia.Views
{
    public partial class FileNameDialog : Window
    {
        /// <summary>اسم الملف النهائي المختار (بدون الامتداد).</summary>
        public string ChosenName { get; private set; }

        private readonly string   _fileExtension;
        private readonly string   _baseDocNames;
        private List<string>      _docTypes;        // قائمة أنواع الصكوك

        public FileNameDialog(string propertyLabel, string fileExtension, string saveFolder)
        {
            InitializeComponent();
            _fileExtension = fileExtension;
            FolderTextBlock.Text = saveFolder;

            // Combo indices follow this list's order, and index 0 becomes the default selection.
            _docTypes = new List<string>
            {
                "صك",
                "عقد بيع",
                "عقد إفراغ",
                "سند تمليك",
                "قرار محكمة",
            };

            // عند توفر رقم ملك فعلي (ليس فارغاً ولا "جديد") نعبّئه ونخفي لوحة إدخاله.
            bool hasPropertyNumber = !string.IsNullOrWhiteSpace(propertyLabel) && propertyLabel != "جديد";
            if (hasPropertyNumber)
            {
                PropertyNumberBox.Text         = propertyLabel;
                PropertyNumberPanel.Visibility = Visibility.Collapsed;
            }

            // SelectedIndex is still -1 here, so the rebuild falls back to index 0.
            RefreshComboItems();

            // تعيين الخيار الأول كافتراضي
            FileNameCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// يبني عناصر القائمة: كل نوع صك مع اللاحقة الديناميكية.
        /// يحافظ على الخيار المختار حالياً.
        /// </summary>
        private void RefreshComboItems()
        {
            // Example: number 12 turns each type into its name followed by _12, while a blank
            // number leaves the bare type names.
            string propNum = PropertyNumberBox?.Text?.Trim() ?? "";
            // حارس: إذا لم يُحدد رقم الملك، نحذف اللاحقة ليبقى الاسم نظيفاً.
            string suffix  = string.IsNullOrWhiteSpace(propNum) ? "" : "_" + propNum;

            // Index to restore after the rebuild; -1 (nothing selected) is clamped to 0 so
            // items[previousIndex] stays in range.
            int previousIndex = FileNameCombo?.SelectedIndex ?? 0;
            if (previousIndex < 0) previousIndex = 0;

            var items = new List<string>();
            foreach (var doc in _docTypes)
                items.Add(doc + suffix);

            FileNameCombo.ItemsSource   = items;
            FileNameCombo.SelectedIndex = previousIndex;
            // Text is set too, so the editable field and the preview show the rebuilt name.
            FileNameCombo.Text          = items[previousIndex];
            UpdatePreview(FileNameCombo.Text);
        }

        // ── أحداث ──────────────────────────────────────────────────────────

        private void PropertyNumberBox_TextChanged(object sender, TextChangedEventArgs e)
            => RefreshComboItems();

        private void FileNameCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // حارس: SelectedItem قد يكون null عند إعادة بناء القائمة.
            if (FileNameCombo.SelectedItem is string selected)
            {
                FileNameCombo.Text = selected;
                UpdatePreview(selected);
            }
        }

        private void UpdatePreview(string name)
        {
            if (PreviewTextBlock == null) return;
            // Uses the same replacement as SaveBtn_Click so the preview matches the saved name,
            // e.g. "a/b" shows as "a_b" plus the extension.
            string sanitized = name?.Trim() ?? "";
            foreach (char c in Path.GetInvalidFileNameChars())
                sanitized = sanitized.Replace(c, '_');
            PreviewTextBlock.Text = string.IsNullOrWhiteSpace(sanitized)
                ? "—"
                : sanitized + _fileExtension;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // حارس: Combo قد لا يكون مُحمَّلاً بالكامل عند أول عرض.
            var editableTextBoxObj = FileNameCombo.Template?.FindName(
                "PART_EditableTextBox", FileNameCombo);
            if (editableTextBoxObj is TextBox editableTextBox)
            {
                // Typed names, not only list selections, then refresh the preview.
                editableTextBox.TextChanged += (s, _) => UpdatePreview(editableTextBox.Text);
            }
        }

        // ── Actions ──────────────────────────────────────────────────────────

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // A name made only of invalid characters becomes underscores rather than empty, so it
            // passes the check below.
            string name = FileNameCombo.Text?.Trim() ?? "";
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');

            // حارس: رفض الاسم الفارغ بعد التنظيف لمنع حفظ ملف بلا اسم.
            if (string.IsNullOrWhiteSpace(name))
            {
                MessageBox.Show("الرجاء إدخال اسم للملف.", "تنبيه",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // ChosenName is assigned only on this path; after cancel it keeps its default.
            ChosenName   = name;
            DialogResult = true;
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
