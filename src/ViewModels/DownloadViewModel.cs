using System.ComponentModel.Composition;
using IXVEVO.CSI.Contracts;
using IXVEVO.CSI.InstanceUpdateExtension.Interfaces;
using IXVEVO.CSI.InstanceUpdateExtension.Messages;
using NLog;

namespace IXVEVO.CSI.InstanceUpdateExtension.ViewModels
{
    [Export(typeof(IExtensionScreen))]
    [ExportMetadata("TypeofExtension", ScreenType.InstanceUpdateExtensionMain)]
    public class DownloadViewModel : ExtensionScreenViewModel
    {
        #region Event Handler Actions

        public void CancelDownload()
        {
            Log.Info("CancelDownload");
            Publish(ExtensionActivity.CancelDownload);
        }

        public void CancelUpdateCheck()
        {
            Log.Info("CancelUpdateCheck");
            Publish(ExtensionActivity.CancelUpdateCheck);
        }

        #endregion

        #region Fields

        private static readonly Logger Log = LogManager.GetLogger("InstanceUpdate.DownloadViewModel");

        #endregion
    }
}
