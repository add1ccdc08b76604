/*
 * Shows a reminder for one client and lets the user edit the text. On send it opens a WhatsApp
 * link through the shell, carrying the phone digits and the URL-encoded message. Message is set
 * only once the link has opened, and DialogResult tells the caller whether sending happened.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace GaldaTia.Views
{
    public partial class WhatsAppReminderDialog : Window
    {
        public string Phone   { get; private set; }
        public string Message { get; private set; }

        public WhatsAppReminderDialog(string clientName, string phone, string message)
        {
            InitializeComponent();
            Phone = phone;
            TxtClientName.Text = clientName;
            TxtPhone.Text      = phone;
            TxtMessage.Text    = message;
        }

        private void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            var text = TxtMessage.Text?.Trim();
            if (string.IsNullOrWhiteSpace(text))
            {
                MessageBox.Show("الرجاء كتابة نص الرسالة.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // حذف الرمز + والمسافات من الرقم
            var digits   = Phone.Replace("+", "").Replace(" ", "").Replace("-", "");
            // EscapeDataString percent-encodes the text, so a space becomes %20 and Arabic letters
            // become escaped UTF-8 bytes, keeping the query string valid.
            var encoded  = Uri.EscapeDataString(text);
            var url      = $"https://wa.me/{digits}?text={encoded}";
            try
            {
                // UseShellExecute must be true for a URL to open in its default handler; on .NET
                // Core and later it defaults to false.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                Message = text;
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // On failure the dialog stays open and Message stays unset, so the user can retry
                // or cancel.
                MessageBox.Show("تعذّر فتح واتساب:\n" + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
