/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace IXVEVO.CSI.InstanceUpdateExtension.Views
{
    /// <summary>
    /// Interaction logic for InstanceUpdateExtensionView.xaml
    /// </summary>
    public partial class InstanceUpdateExtensionView : UserControl
    {
        public InstanceUpdateExtensionView() { InitializeComponent(); }
    }
}
