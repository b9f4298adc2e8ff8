/*
 * An overlay offering a newer version: agreeing publishes StartDownload and declining publishes
 * UserDisagreedToDownload, each logged first. The progress of the download is then shown by
 * DownloadViewModel.
 */
using System.ComponentModel.Composition;
using IXVEVO.CSI.Contracts;
using IXVEVO.CSI.InstanceUpdateExtension.Interfaces;
using IXVEVO.CSI.InstanceUpdateExtension.Messages;
using NLog;

namespace IXVEVO.CSI.InstanceUpdateExtension.ViewModels
{
    [Export(typeof(IExtensionScreen))]
    [ExportMetadata("TypeofExtension", ScreenType.InstanceUpdateExtensionOverlay)]
    public class UpdateAvailableOverlayViewModel : ExtensionScreenViewModel
    {
        #region Event Handler Actions

        public void UserAgree()
        {
            Log.Info("UserAgree");
            // Agreeing maps straight to StartDownload, with no separate agreed activity as the
            // privacy prompt has.
            Publish(ExtensionActivity.StartDownload);
        }

        public void UserDisagree()
        {
            Log.Info("UserDisagree");
            Publish(ExtensionActivity.UserDisagreedToDownload);
        }

        #endregion

        #region Fields

        private static readonly Logger Log = LogManager.GetLogger("InstanceUpdate.UpdateAvailableOverlayViewModel");

        #endregion
    }
}
