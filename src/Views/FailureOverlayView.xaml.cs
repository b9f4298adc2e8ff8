using System.Windows.Controls;

namespace IXVEVO.CSI.InstanceUpdateExtension.Views
{
    /// <summary>
    /// Interaction logic for FailureOverlayView.xaml
    /// </summary>
    public partial class FailureOverlayView : UserControl
    {
        /// <summary>
        /// The Retry, Cancel and Continue button names map to view-model actions by convention.
        /// </summary>
        public FailureOverlayView() { InitializeComponent(); }
    }
}
