/*
 * Sets a new ReceiptViewModel as the vouchers page's DataContext and copies the checked radio
 * button's Tag into its ReceiptType. Construction failures are caught and do not propagate. Each
 * one is appended to voucher_error.log beside the executable and shown in a message box.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using GaldaTia.ViewModels;

namespace GaldaTia.Views
{
    public partial class VouchersView : UserControl
    {
        public VouchersView()
        {
            // If the XAML fails to load, the constructor returns early and no view model is
            // created.
            try { InitializeComponent(); }
            catch (Exception ex) { ShowError("InitializeComponent", ex); return; }

            try { DataContext = new ReceiptViewModel(); }
            catch (Exception ex) { ShowError("DataContext/ViewModel", ex); }
        }

        private static void ShowError(string step, Exception ex)
        {
            try
            {
                var log = $"[{DateTime.Now}] VouchersView/{step}: {ex.GetType().Name}: {ex.Message}\n{ex.InnerException?.Message}\n{ex.StackTrace}\n\n";
                // Logging errors are ignored so the message box below still appears.
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "voucher_error.log"), log, System.Text.Encoding.UTF8);
            }
            catch { }
            MessageBox.Show(
                $"خطأ في صفحة السندات [{step}]:\n{ex.GetType().Name}: {ex.Message}\n\n{ex.InnerException?.Message}",
                "خطأ — السندات", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void VoucherType_Checked(object sender, RoutedEventArgs e)
        {
            // A radio button with no Tag falls back to the default receipt-type text.
            if (sender is RadioButton rb && DataContext is ReceiptViewModel vm)
                vm.ReceiptType = rb.Tag?.ToString() ?? "سند قبض";
        }
    }
}
