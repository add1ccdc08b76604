/*
 * Template editor view that gives its view model a callback for inserting text at the editor's
 * caret.
 */
using System.Windows.Controls;
using GaldaTia.ViewModels;

namespace GaldaTia.Views
{
    public partial class ContractTemplatesView : UserControl
    {
        public ContractTemplatesView()
        {
            InitializeComponent();
            if (DataContext is ContractTemplatesViewModel vm) BindInsertCallback(vm);
            // The check above only covers a DataContext present at construction; this handler
            // rebinds whenever it is set or replaced later.
            DataContextChanged += (_, _) =>
            {
                if (DataContext is ContractTemplatesViewModel newVm) BindInsertCallback(newVm);
            };
        }

        /// <summary>يربط دالة الإدراج في TextBox القالب بالـ ViewModel.</summary>
        private void BindInsertCallback(ContractTemplatesViewModel vm)
        {
            vm.InsertTextCallback = text =>
            {
                int pos = TemplateEditor.CaretIndex;
                TemplateEditor.Text = TemplateEditor.Text.Insert(pos, text);
                // The caret moves past the inserted text, e.g. inserting 5 characters at index 3
                // leaves it at 8.
                TemplateEditor.CaretIndex = pos + text.Length;
                TemplateEditor.Focus();
            };
        }
    }
}
