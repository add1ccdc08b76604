/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace GaldaTia.Views
{
    public partial class PostDatedChecksView : UserControl
    {
        public PostDatedChecksView() => InitializeComponent();
    }
}
