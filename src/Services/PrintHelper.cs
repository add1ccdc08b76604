using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GaldaTia.Services
{
    public static class PrintHelper
    {
        private const double A4Width = 793.7, A4Height = 1122.5; // A4 بوحدات WPF (1/96 بوصة)

        // مستند طباعة A4 بهوامش الإعدادات، وخلفية الطباعة ممدودة على الصفحة إن وُجد ملفها
        public static FlowDocument BuildDocumentWithBackground(string backgroundImagePath,
            double topMargin, double bottomMargin, double leftMargin, double rightMargin)
        {
            var doc = new FlowDocument
            {
                PageWidth     = A4Width,
                PageHeight    = A4Height,
                ColumnWidth   = A4Width, // عمود واحد بعرض الصفحة
                PagePadding   = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin),
                FlowDirection = FlowDirection.RightToLeft
            };
            try
            {
                if (!string.IsNullOrWhiteSpace(backgroundImagePath) && File.Exists(backgroundImagePath))
                    doc.Background = new ImageBrush(new BitmapImage(new Uri(Path.GetFullPath(backgroundImagePath))))
                    { Stretch = Stretch.Fill };
            }
            catch { }
            return doc;
        }
    }
}
