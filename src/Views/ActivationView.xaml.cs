using System.Windows;

namespace GaldaTia.Views
{
    /// <summary>
    /// نافذة تفعيل الترخيص: تظهر عند بدء البرنامج إن لم يكن مفعّلاً.
    /// </summary>
    public partial class ActivationView : Window
    {
        public ActivationView()
        {
            InitializeComponent();
        }
    }
}
