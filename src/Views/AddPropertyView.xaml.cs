using System.Windows;
using System.Windows.Controls;
using GaldaTia.ViewModels;

namespace GaldaTia.Views
{
    /// <summary>
    /// شاشة إضافة عقار: الملاك والحدود والوحدات والدفعات والمرفقات.
    /// </summary>
    public partial class AddPropertyView : UserControl
    {
        public AddPropertyView()
        {
            InitializeComponent();
            var vm = new AddPropertyViewModel();
            // نافذة تسمية المرفق: تعيد الاسم المختار أو null عند الإلغاء
            vm.ShowFileNameDialog = (id, ext, folder) =>
            {
                var d = new FileNameDialog(id, ext, folder) { Owner = Window.GetWindow(this) };
                return d.ShowDialog() == true ? d.ChosenName : null;
            };
            DataContext = vm;
        }
    }
}
