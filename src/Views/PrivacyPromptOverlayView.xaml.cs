using System.Windows.Controls;

namespace IXVEVO.CSI.InstanceUpdateExtension.Views
{
    /// <summary>
    /// Interaction logic for PrivacyPromptOverlayView.xaml
    /// </summary>
    public partial class PrivacyPromptOverlayView : UserControl
    {
        /// <summary>
        /// The UserAgree and UserDisagree names are bound to consent actions by convention.
        /// </summary>
        public PrivacyPromptOverlayView() { InitializeComponent(); }
    }
}
