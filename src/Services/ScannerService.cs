namespace GaldaTia.Services;

/// <summary>
/// المسح الضوئي عبر WIA بالربط المتأخر (COM): الصورة الممسوحة كرابط بيانات base64.
/// بلا ماسح (ودائماً خارج Windows) أو عند الإلغاء: (null, رسالة الخطأ).
/// </summary>
public static class ScannerService
{
    private const string WiaFormatJpeg = "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}";

    public static (string imageData, string error) Scan()
    {
        var wiaType = OperatingSystem.IsWindows() ? Type.GetTypeFromProgID("WIA.CommonDialog") : null;
        if (wiaType == null)
            return (null, "خدمة المسح الضوئي (WIA) غير متوفرة على هذا الجهاز.");

        try
        {
            dynamic dialog = Activator.CreateInstance(wiaType);
            // جهاز ماسح، صورة ملوّنة، أعلى جودة، JPEG، بواجهة WIA، الإلغاء يعيد null
            dynamic image = dialog.ShowAcquireImage(1, 1, 131072, WiaFormatJpeg, false, true, false);
            if (image == null)
                return (null, "تم إلغاء المسح الضوئي.");

            byte[] bytes = (byte[])image.FileData.BinaryData;
            return ("data:image/jpeg;base64," + Convert.ToBase64String(bytes), null);
        }
        catch (Exception ex)
        {
            return (null, "لا يوجد ماسح ضوئي متصل أو تعذر المسح:\n" + ex.Message);
        }
    }
}
