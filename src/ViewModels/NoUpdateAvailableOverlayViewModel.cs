/*
 * An overlay with a single Ok button, which logs and publishes InstallSoftware. Dismissing the
 * no-update notice therefore leads on to installing, as FailureOverlayViewModel's Continue does.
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
    public class NoUpdateAvailableOverlayViewModel : ExtensionScreenViewModel
    {
        #region Event Handler Actions

        public void Ok()
        {
            Log.Info("Ok");
            // Publish sends only the activity, with no ActivityData attached.
            Publish(ExtensionActivity.InstallSoftware);
        }

        #endregion

        #region Fields

        private static readonly Logger Log = LogManager.GetLogger("InstanceUpdate.NoUpdateAvailableOverlayViewModel");

        #endregion
    }
}
