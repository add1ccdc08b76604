/*
 * Window where clicking a language card takes the card's Tag as the language code. It stores the
 * code in the first Settings row and applies it app-wide before closing with DialogResult true.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.Views
{
    /// <summary>
    /// نافذة اختيار لغة واجهة البرنامج.
    /// </summary>
    public partial class LanguageSelectionWindow : Window
    {
        /// <summary>اللغة المختارة: ar / en / fr / tr</summary>
        public string SelectedLanguage { get; private set; } = "ar";

        public LanguageSelectionWindow()
        {
            InitializeComponent();
        }

        private void LangCard_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border fe && fe.Tag is string lang)
            {
                SelectedLanguage = lang;

                // حفظ في قاعدة البيانات
                try
                {
                    using var db = new SyrotroDbContext();
                    var setting  = db.Settings.FirstOrDefault();
                    // An empty Settings table gets a new row, so the first choice is still stored.
                    if (setting == null) db.Settings.Add(setting = new Setting());
                    setting.AppLanguage = lang;
                    db.SaveChanges();
                }
                catch { /* نسمح بالاستمرار حتى لو فشل الحفظ */ }

                // Applied even when saving failed, so the choice still holds for this session.
                App.CurrentLanguage = lang;
                App.ApplyLanguage(lang);

                DialogResult = true;
                Close();
            }
        }
    }
}
