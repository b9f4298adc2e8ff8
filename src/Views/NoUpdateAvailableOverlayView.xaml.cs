/*
 * WPF user control code-behind; its constructor loads the XAML layout and adds no other behaviour.
 */
using System.Windows.Controls;

namespace IXVEVO.CSI.InstanceUpdateExtension.Views
{
    /// <summary>
    /// Interaction logic for NoUpdateAvailableOverlayView.xaml
    /// </summary>
    public partial class NoUpdateAvailableOverlayView : UserControl
    {
        public NoUpdateAvailableOverlayView() { InitializeComponent(); }
    }
}
