/*
 * Builds a text preview of a contract from the form. It fills in the party fields, adds the
 * clauses whose checkboxes are ticked under fixed section headings with continuous numbering, and
 * appends any free extra terms. Reset restores the placeholder texts. The export button only shows
 * an information message.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GaldaTia.Views;

public partial class SmartContractBuilderView : UserControl
{
    public SmartContractBuilderView() => InitializeComponent();

    private void PreviewContract_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Falls back to a generic label when nothing is selected or the selected item is not a
            // ComboBoxItem.
            string contractType = (ContractTypeCombo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "عقد";
            string tenant = TenantName.Text.Trim();
            string owner = OwnerName.Text.Trim();
            string prop = PropertyDescription.Text.Trim();
            string startDate = ContractStartDate.Text.Trim();

            // Build parties section
            PreviewContractTitle.Text = contractType;
            // Each blank field is replaced by an underline placeholder so the printed form can be
            // filled in by hand.
            PreviewParties.Text =
                $"الطرف الأول (المالك / المؤجر): {(string.IsNullOrEmpty(owner) ? "_______________" : owner)}\n" +
                $"الطرف الثاني ({GetPartyLabel(contractType)}): {(string.IsNullOrEmpty(tenant) ? "_______________" : tenant)}\n" +
                $"العقار: {(string.IsNullOrEmpty(prop) ? "_______________" : prop)}\n" +
                $"تاريخ البداية: {(string.IsNullOrEmpty(startDate) ? "_______________" : startDate)}";

            // Build clauses
            var clauses = new StringBuilder();
            // One counter is shared across all three sections, so numbering carries on. For
            // example, with two maintenance boxes ticked, the first checked rule becomes clause 3.
            int clauseNo = 1;

            // This local function captures clauses and clauseNo. An unchecked or indeterminate
            // (null) box adds no line and uses no number.
            void AddChecked(CheckBox cb, string text)
            {
                if (cb.IsChecked == true)
                    clauses.AppendLine($"  {clauseNo++}. {text}");
            }

            // Maintenance section
            clauses.AppendLine("أولاً — قواعد الصيانة:");
            AddChecked(MaintMinorTenant, "الصيانة البسيطة (أقل من 500 ريال) على المستأجر.");
            AddChecked(MaintMajorOwner, "الصيانة الكبرى والهيكلية تقع على عاتق المالك.");
            AddChecked(MaintACFilter, "المستأجر مسؤول عن تنظيف فلاتر التكييف دورياً.");
            AddChecked(MaintReportMax48, "الإبلاغ عن الأعطال خلال 48 ساعة من الاكتشاف.");
            AddChecked(MaintApproveFirst, "لا يُجرى إصلاح بتكلفة فوق 1000 ريال دون موافقة مالك.");
            AddChecked(MaintTechOffice, "يُعتمد فنيو الوكالة العقارية للصيانة.");

            // Rules section
            clauses.AppendLine("\nثانياً — قواعد المبنى والحي:");
            AddChecked(RuleNoPets, "ممنوع إيواء الحيوانات الأليفة.");
            AddChecked(RuleNoSublet, "ممنوع التأجير من الباطن بدون إذن كتابي.");
            AddChecked(RuleNoCommercial, "الاستخدام سكني حصراً ولا يُسمح بأي نشاط تجاري.");
            AddChecked(RuleNoModification, "ممنوع أي تعديل هيكلي بدون إذن مسبق.");
            AddChecked(RuleQuietHours, "الالتزام بساعات الهدوء بعد الساعة 11 مساءً.");
            AddChecked(RuleCleanCommon, "المحافظة على نظافة المساحات المشتركة.");
            AddChecked(RuleParking, "الالتزام بالمواقف المخصصة.");
            AddChecked(RuleReturnCondition, "تسليم الوحدة بنفس الحالة عند انتهاء العقد.");

            // Bills section
            clauses.AppendLine("\nثالثاً — مسؤوليات الفواتير:");
            // Sub-headings are written even when none of their boxes are ticked, so a heading can
            // appear with no items under it.
            clauses.AppendLine("  على المستأجر:");
            AddChecked(BillElecTenant, "  • فاتورة الكهرباء.");
            AddChecked(BillWaterTenant, "  • فاتورة المياه.");
            AddChecked(BillGasTenant, "  • فاتورة الغاز.");
            AddChecked(BillInternetTenant, "  • فاتورة الإنترنت والهاتف.");
            AddChecked(BillMuniTenant, "  • الرسوم البلدية.");
            clauses.AppendLine("  على المالك:");
            AddChecked(BillInsureOwner, "  • التأمين على العقار.");
            AddChecked(BillElevOwner, "  • صيانة المصعد.");
            AddChecked(BillMuniOwner, "  • رسوم البلدية السنوية.");
            AddChecked(BillGuardOwner, "  • خدمة الحراسة.");
            AddChecked(BillParkOwner, "  • صيانة مواقف السيارات.");

            // TrimEnd drops the trailing newline left by the last AppendLine.
            PreviewClauses.Text = clauses.ToString().TrimEnd();
            PreviewExtra.Text = ExtraTerms.Text.Trim();

            MessageBox.Show("تمت المعاينة بنجاح. يمكنك الآن تصدير العقد PDF.",
                "جاهز للتصدير", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Any type other than the two matched strings, including the generic fallback title, labels
    /// the second party as the tenant.
    /// </summary>
    private static string GetPartyLabel(string contractType) => contractType switch
    {
        "بيع" => "المشتري",
        "تفويض قانوني" => "المُفوَّض إليه",
        _ => "المستأجر"
    };

    private void ExportPdf_Click(object sender, RoutedEventArgs e)
    {
        // No file is produced; the user only sees an information message.
        MessageBox.Show("ميزة تصدير PDF ستُدمج مع مكتبة PDF في المرحلة القادمة.\n\nيمكن حفظ نص العقد الآن وطباعته.",
            "قيد التطوير", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void ResetForm_Click(object sender, RoutedEventArgs e)
    {
        // Only the text inputs are cleared. Checkboxes, the contract type selection and the
        // preview title are left as they are.
        ContractStartDate.Text = ""; TenantName.Text = ""; OwnerName.Text = ""; PropertyDescription.Text = ""; ExtraTerms.Text = "";
        PreviewClauses.Text = "[ستظهر البنود هنا بعد الضغط على «معاينة العقد»]";
        PreviewExtra.Text = "";
        // This placeholder has no start-date line, while the preview built above includes one.
        PreviewParties.Text = "الطرف الأول (المؤجر): _______________\nالطرف الثاني (المستأجر): _______________\nالعقار: _______________";
    }
}
