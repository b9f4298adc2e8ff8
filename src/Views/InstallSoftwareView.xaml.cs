using System.Windows.Controls;

namespace IXVEVO.CSI.InstanceUpdateExtension.Views
{
    /// <summary>
    /// Interaction logic for InstallSoftwareView.xaml
    /// </summary>
    public partial class InstallSoftwareView : UserControl
    {
        /// <summary>
        /// The CancelInstallLaunch button name binds to the view-model action of that name.
        /// </summary>
        public InstallSoftwareView() { InitializeComponent(); }
    }
}
