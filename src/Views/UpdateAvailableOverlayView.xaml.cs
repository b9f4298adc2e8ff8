/*
 * Code-behind for a WPF user control; building it runs InitializeComponent to load its XAML
 * layout.
 */
using System.Windows.Controls;

namespace IXVEVO.CSI.InstanceUpdateExtension.Views
{
    /// <summary>
    /// Interaction logic for UpdateAvailableOverlayView.xaml
    /// </summary>
    public partial class UpdateAvailableOverlayView : UserControl
    {
        public UpdateAvailableOverlayView() { InitializeComponent(); }
    }
}
