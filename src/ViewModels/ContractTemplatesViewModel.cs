/*
 * Backs a contract-template editor. The view model loads templates from the database into
 * Templates and lets the user add, edit, delete and save them. It fills a template's {{key}}
 * placeholders either with fixed sample data for a preview or, through the static
 * FillFromContract, with a real contract's values. Save, Preview and InsertVariable are enabled
 * only while a template is selected, and inserting a variable is handed to the window through
 * InsertTextCallback. SelectableMember wraps a group member with a selection flag that starts
 * true, and TemplateVariable describes one placeholder shown in the side list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GaldaTia.Models;

namespace GaldaTia.ViewModels
{
    /// <summary>
    /// أعضاء مجموعة عملاء قابلون للاختيار
    /// </summary>
    public class SelectableMember : INotifyPropertyChanged
    {
        /// <summary>
        /// May be null; DisplayName then gives an empty string.
        /// </summary>
        public ClientGroupMember? Member { get; set; } = null;

        private bool _isSelected = true;
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        /// <summary>
        /// The two name parts are joined and trimmed, so a missing part leaves no stray space. A
        /// positive share adds a suffix: 33.333 formatted with 0.## gives " — 33.33%". A zero,
        /// negative or null share adds nothing, because the lifted comparison with null is false.
        /// </summary>
        public string DisplayName =>
            (Member?.Name + " " + Member?.FamilyName).Trim() +
            (Member?.SharePercentage > 0
                ? $" — {Member.SharePercentage:0.##}%"
                : "");

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
    public class ContractTemplatesViewModel : INotifyPropertyChanged
    {
        // ── قوائم ──────────────────────────────────────────────────────
        public ObservableCollection<ContractTemplate> Templates    { get; }
            = new ObservableCollection<ContractTemplate>();

        /// <summary>
        /// The last entry is the type AddNew gives to every new template.
        /// </summary>
        public ObservableCollection<string> ContractTypes          { get; }
            = new ObservableCollection<string> { "بيع", "إيجار", "تفويض", "وكالة مبيع", "مخصص" };

        /// <summary>
        /// Each Key here is also filled by Preview and FillFromContract. A key listed here without
        /// a value there would stay in the output as literal {{key}} text.
        /// </summary>
        public ObservableCollection<TemplateVariable> SupportedVariables { get; }
            = new ObservableCollection<TemplateVariable>
            {
                new TemplateVariable("اسم_العميل",      "اسم العميل / المستأجر / المشتري"),
                new TemplateVariable("رقم_الهوية",      "رقم هوية العميل"),
                new TemplateVariable("جوال_العميل",     "جوال العميل"),
                new TemplateVariable("اسم_البائع",      "اسم البائع / المؤجر"),
                new TemplateVariable("هوية_البائع",     "رقم هوية البائع"),
                new TemplateVariable("رقم_العقار",      "رقم العقار في النظام"),
                new TemplateVariable("نوع_العقد",       "نوع العقد (بيع / إيجار ...)"),
                new TemplateVariable("رقم_العقد",       "رقم العقد في النظام"),
                new TemplateVariable("تاريخ_البداية",   "تاريخ بداية العقد"),
                new TemplateVariable("تاريخ_الانتهاء",  "تاريخ انتهاء العقد"),
                new TemplateVariable("المبلغ_الإجمالي", "المبلغ الإجمالي للعقد"),
                new TemplateVariable("عدد_الأقساط",     "عدد الأقساط المجدولة"),
                new TemplateVariable("ملاحظات",         "الملاحظات والشروط"),
                new TemplateVariable("اسم_المكتب",      "اسم المكتب العقاري"),
                new TemplateVariable("التاريخ_الحالي",  "تاريخ اليوم"),
            };

        // ── النموذج المحدد ──────────────────────────────────────────────
        private ContractTemplate? _selectedTemplate;
        public ContractTemplate? SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                // HasSelection is notified as well because it is computed from this field and is
                // what the commands' CanExecute checks read.
                _selectedTemplate = value;
                OnPropertyChanged(nameof(SelectedTemplate));
                OnPropertyChanged(nameof(HasSelection));
            }
        }
        public bool HasSelection => SelectedTemplate != null;

        // ── معاينة ──────────────────────────────────────────────────────
        private string _previewText = "";
        public string PreviewText
        {
            get => _previewText;
            set { _previewText = value; OnPropertyChanged(nameof(PreviewText)); }
        }

        // ── أوامر ───────────────────────────────────────────────────────
        public ICommand AddNewCommand      { get; }
        public ICommand SaveCommand        { get; }
        public ICommand DeleteCommand      { get; }
        public ICommand PreviewCommand     { get; }
        public ICommand InsertVariableCommand { get; }

        // مرجع للنافذة لإدراج النص في TextBox
        public Action<string>? InsertTextCallback { get; set; }

        /// <summary>
        /// Each CanExecute lambda reads the current state every time it is evaluated. DeleteCommand
        /// also refuses templates marked IsDefault.
        /// </summary>
        public ContractTemplatesViewModel()
        {
            AddNewCommand        = new RelayCommand(_ => AddNew());
            SaveCommand          = new RelayCommand(_ => Save(),
                                       _ => HasSelection);
            DeleteCommand        = new RelayCommand(_ => Delete(),
                                       _ => HasSelection && !(SelectedTemplate?.IsDefault ?? false));
            PreviewCommand       = new RelayCommand(_ => Preview(),
                                       _ => HasSelection);
            InsertVariableCommand = new RelayCommand(InsertVariable,
                                       _ => HasSelection);

            // LoadData runs last, so the view opens with the first template selected, or with none
            // if the table is empty or loading fails.
            LoadData();
        }

        // ── تحميل ───────────────────────────────────────────────────────
        private void LoadData()
        {
            // Any exception is shown as a warning rather than thrown, so the constructor still
            // finishes.
            try
            {
                using var db = new SyrotroDbContext();
                // This call comes before the query on the same context.
                db.ApplySafeAlterTables();

                // تحميل القوالب من قاعدة البيانات
                var list = db.ContractTemplates.OrderBy(t => t.Id).ToList();
                // The list is refilled in place rather than replaced, so views bound to the same
                // collection instance see the change.
                Templates.Clear();
                foreach (var t in list) Templates.Add(t);
                // A reload always selects the first template; Save restores its own selection
                // afterwards.
                SelectedTemplate = Templates.FirstOrDefault();
            }
            catch (Exception ex)
            {
                MessageBox.Show("تعذّر تحميل القوالب:\n" + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // ── CRUD ─────────────────────────────────────────────────────────
        private void AddNew()
        {
            // The template exists only in memory with Id 0 until Save inserts it. Its body shows
            // the {{...}} placeholder syntax as an example.
            var newT = new ContractTemplate
            {
                Name         = "قالب جديد",
                ContractType = "مخصص",
                TemplateBody = "اكتب نص القالب هنا...\n\nيمكنك إدراج متغيرات من القائمة الجانبية مثل {{اسم_العميل}}",
                IsDefault    = false,
                CreatedAt    = DateTime.Now,
            };
            Templates.Add(newT);
            SelectedTemplate = newT;
        }

        private void Save()
        {
            if (SelectedTemplate == null) return;
            try
            {
                // Every template in the list, not only the selected one, is written in a single
                // SaveChanges call.
                using var db = new SyrotroDbContext();
                // كل القوالب المعروضة: إعادة التحميل بعد الحفظ تمحو ما لم يُحفظ منها
                foreach (var t in Templates)
                {
                    // Id 0 marks a template never stored, so it is added and the database assigns
                    // its key. Others are attached with Update, which in EF Core marks all their
                    // properties as modified.
                    if (t.Id == 0)
                    {
                        db.ContractTemplates.Add(t);
                    }
                    else
                    {
                        db.ContractTemplates.Update(t);
                    }
                }
                db.SaveChanges();

                // The index is taken before LoadData replaces the list with fresh instances, so
                // the selection is restored by position rather than by reference. If the index
                // falls outside the reloaded list, the first template stays selected.
                int idx = Templates.IndexOf(SelectedTemplate);
                LoadData();
                if (idx >= 0 && idx < Templates.Count)
                    SelectedTemplate = Templates[idx];

                MessageBox.Show("تم حفظ القالب بنجاح!", "نجاح",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("تعذّر حفظ القالب:\n" + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Delete()
        {
            if (SelectedTemplate == null) return;
            // This repeats DeleteCommand's CanExecute check for calls that reach Delete directly.
            if (SelectedTemplate.IsDefault)
            {
                MessageBox.Show("لا يمكن حذف القوالب الافتراضية.", "تنبيه",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var result = MessageBox.Show(
                $"هل تريد حذف القالب \"{SelectedTemplate.Name}\"؟",
                "تأكيد الحذف", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;

            try
            {
                using var db = new SyrotroDbContext();
                // A template with Id 0 was never saved, so it is removed from the list without any
                // database call.
                if (SelectedTemplate.Id > 0)
                {
                    var e = db.ContractTemplates.Find(SelectedTemplate.Id);
                    // If the row is already gone, SaveChanges still runs, with nothing to delete.
                    if (e != null) db.ContractTemplates.Remove(e);
                    db.SaveChanges();
                }
                // The template leaves the list only after the database step succeeds; on an
                // exception it stays listed.
                Templates.Remove(SelectedTemplate);
                // Null when the list is now empty, which disables every command that needs a
                // selection.
                SelectedTemplate = Templates.FirstOrDefault();
            }
            catch (Exception ex)
            {
                MessageBox.Show("تعذّر حذف القالب:\n" + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Preview()
        {
            if (SelectedTemplate == null) return;
            // The sample keys match SupportedVariables. The contract type comes from the selected
            // template, and the dates are computed each time the preview runs.
            var sample = new System.Collections.Generic.Dictionary<string, string>
            {
                ["اسم_العميل"]      = "أحمد محمد العمري",
                ["رقم_الهوية"]      = "1234567890",
                ["جوال_العميل"]     = "0512345678",
                ["اسم_البائع"]      = "خالد عبدالله السهلي",
                ["هوية_البائع"]     = "9876543210",
                ["رقم_العقار"]      = "1001",
                ["نوع_العقد"]       = SelectedTemplate.ContractType,
                ["رقم_العقد"]       = "55",
                ["تاريخ_البداية"]   = DateTime.Now.ToString("yyyy-MM-dd"),
                ["تاريخ_الانتهاء"]  = DateTime.Now.AddYears(1).ToString("yyyy-MM-dd"),
                ["المبلغ_الإجمالي"] = "150,000.00",
                ["عدد_الأقساط"]     = "12",
                ["ملاحظات"]         = "لا توجد ملاحظات إضافية",
                ["اسم_المكتب"]      = "مكتب عقار الذهبي",
                ["التاريخ_الحالي"]  = DateTime.Now.ToString("yyyy-MM-dd"),
            };
            // The stored template body itself is left unchanged; only PreviewText receives the
            // filled copy.
            PreviewText = FillTemplate(SelectedTemplate.TemplateBody, sample);
        }

        private void InsertVariable(object? param)
        {
            // Any command parameter that is not a TemplateVariable, including null, is ignored.
            if (param is not TemplateVariable v) return;
            // A variable with Key k is inserted as the text "{{k}}", the same form FillTemplate
            // replaces.
            InsertTextCallback?.Invoke("{{" + v.Key + "}}");
        }

        // ── ملء النموذج بالبيانات ────────────────────────────────────────
        
        public static string FillTemplate(string body, System.Collections.Generic.Dictionary<string, string> values)
        {
            // A null or empty body returns an empty string without reading values.
            if (string.IsNullOrEmpty(body)) return "";
            // Each placeholder is replaced wherever it appears, by exact text match. A placeholder
            // with no entry in values, or written with extra spaces such as "{{ key }}", stays as
            // it is. A null value becomes an empty string.
            foreach (var kv in values)
                body = body.Replace("{{" + kv.Key + "}}", kv.Value ?? "");
            return body;
        }

        /// <summary>بناء قاموس القيم من عقد وعميل وبائع</summary>
        public static string FillFromContract(string body,
            GaldaTia.Models.Contract contract,
            string clientName, string clientIdNo, string clientMobile,
            string sellerName, string sellerIdNo,
            string officeName, int installmentsCount)
        {
            // Numbers are written as plain integers. The total uses N2 with the current culture,
            // so 150000 becomes "150,000.00" under en-US. Null notes become fixed default text,
            // while a null contract type becomes empty. Null string arguments end up empty through
            // FillTemplate.
            var values = new System.Collections.Generic.Dictionary<string, string>
            {
                ["اسم_العميل"]      = clientName,
                ["رقم_الهوية"]      = clientIdNo,
                ["جوال_العميل"]     = clientMobile,
                ["اسم_البائع"]      = sellerName,
                ["هوية_البائع"]     = sellerIdNo,
                ["رقم_العقار"]      = contract.PropertyId.ToString(),
                ["نوع_العقد"]       = contract.ContractType ?? "",
                ["رقم_العقد"]       = contract.Id.ToString(),
                ["تاريخ_البداية"]   = contract.StartDate.ToString("yyyy-MM-dd"),
                ["تاريخ_الانتهاء"]  = contract.EndDate.ToString("yyyy-MM-dd"),
                ["المبلغ_الإجمالي"] = contract.TotalAmount.ToString("N2"),
                ["عدد_الأقساط"]     = installmentsCount.ToString(),
                ["ملاحظات"]         = contract.Notes ?? "لا توجد",
                ["اسم_المكتب"]      = officeName,
                ["التاريخ_الحالي"]  = DateTime.Now.ToString("yyyy-MM-dd"),
            };
            // The same replacement rules as the preview apply, so a template previews and prints
            // through one path.
            return FillTemplate(body, values);
        }

        // ── INotifyPropertyChanged ──────────────────────────────────────
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    // ── نموذج البيانات ──────────────────────────────────────────────────
    public class TemplateVariable
    {
        /// <summary>
        /// Key and Description are set only by the constructor and are read-only afterwards.
        /// </summary>
        public string Key         { get; }
        public string Description { get; }
        /// <summary>
        /// A variable with key K and description D shows as "{{K}}  —  D".
        /// </summary>
        public string Display     => "{{" + Key + "}}  —  " + Description;

        public TemplateVariable(string key, string description)
        {
            Key         = key;
            Description = description;
        }
    }
}
