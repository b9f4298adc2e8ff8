using System.Windows.Controls;

namespace IXVEVO.CSI.InstanceUpdateExtension.Views
{
    /// <summary>
    /// Interaction logic for DownloadView.xaml
    /// </summary>
    public partial class DownloadView : UserControl
    {
        /// <summary>
        /// Each Cancel button's x:Name is the view-model action it triggers.
        /// </summary>
        public DownloadView() { InitializeComponent(); }
    }
}
