/*
 * A view whose code-behind only loads its XAML; no data context is set here.
 */
using System.Windows;
using System.Windows.Controls;
using GaldaTia.ViewModels;

namespace GaldaTia.Views;

public partial class SocialMediaView : UserControl
{
    public SocialMediaView()
    {
        InitializeComponent();
    }
}
