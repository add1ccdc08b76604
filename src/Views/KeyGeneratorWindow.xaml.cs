using System;
using System.Windows;
using System.Windows.Controls;
using GaldaTia.Services;

namespace GaldaTia.Views
{
    /// <summary>
    /// نافذة مولّد مفاتيح الترخيص — مخصّصة للمطوّر فقط.
    /// تعرض البصمة والمفتاح الحاليين للجهاز، وتُتيح توليد مفتاح لأي بصمة مدخلة يدوياً.
    /// </summary>
    public partial class KeyGeneratorWindow : Window
    {
        public KeyGeneratorWindow()
        {
            InitializeComponent();
            // Filled on Loaded. The current machine's key comes from the same generator used for
            // manual input.
            Loaded += (_, _) =>
            {
                string currentHwid = LicenseService.GetCurrentHwid();
                TxtCurrentHwid.Text = currentHwid;
                TxtCurrentKey.Text = LicenseService.GenerateKeyForHwid(currentHwid);
            };
        }

        private void Generate_Click(object sender, RoutedEventArgs e)
        {
            string input = TxtInputHwid.Text.Trim();
            // Blank input leaves the output box as it is.
            if (string.IsNullOrWhiteSpace(input)) return;
            TxtGeneratedKey.Text = LicenseService.GenerateKeyForHwid(input);
        }

        /// <summary>معاينة حيّة للمفتاح عند تغيّر البصمة المدخلة (صالحة أو غير مكتملة).</summary>
        private void TxtInputHwid_TextChanged(object sender, TextChangedEventArgs e)
        {
            string input = TxtInputHwid.Text.Trim();
            // A dash marks empty input; CopyGenerated_Click maps it back to empty so the dash is
            // never copied.
            TxtGeneratedKey.Text = string.IsNullOrWhiteSpace(input)
                ? "—"
                : LicenseService.GenerateKeyForHwid(input);
        }

        private void CopyCurrentHwid_Click(object sender, RoutedEventArgs e) => SafeCopy(TxtCurrentHwid.Text);
        private void CopyCurrentKey_Click(object sender, RoutedEventArgs e) => SafeCopy(TxtCurrentKey.Text);
        private void CopyGenerated_Click(object sender, RoutedEventArgs e) => SafeCopy(TxtGeneratedKey.Text == "—" ? "" : TxtGeneratedKey.Text);

        /// <summary>نسخ آمن للحافظة — يتجاهل الفشل الزمني العابر (قفل الحافظة من تطبيق آخر).</summary>
        private static void SafeCopy(string text)
        {
            // Blank text is skipped, which leaves the clipboard untouched.
            if (string.IsNullOrWhiteSpace(text)) return;
            try { Clipboard.SetText(text); }
            catch { /* الحافظة مشغولة — تجاهل آمن */ }
        }
    }
}
