/*
 * An overlay offering three choices after a failure. Each button logs its name and publishes one
 * activity for the tab: Retry as Retry, Continue as InstallSoftware and Cancel as ExitFailure.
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
    public class FailureOverlayViewModel : ExtensionScreenViewModel
    {
        #region Event Handler Actions

        public void Retry()
        {
            Log.Info("Retry");
            Publish(ExtensionActivity.Retry);
        }

        public void Continue()
        {
            Log.Info("Continue");
            // Continue leads on to installing rather than retrying, with the same activity that
            // NoUpdateAvailableOverlayViewModel's Ok publishes.
            Publish(ExtensionActivity.InstallSoftware);
        }

        public void Cancel()
        {
            Log.Info("Cancel");
            Publish(ExtensionActivity.ExitFailure);
        }

        #endregion

        #region Fields

        private static readonly Logger Log = LogManager.GetLogger("InstanceUpdate.FailureOverlayViewModel");

        #endregion
    }
}
