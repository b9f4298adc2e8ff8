/*
 * A main screen shown while the install is launched. Its one button logs and publishes
 * CancelInstallLaunch for the tab to act on, and it handles no messages itself.
 */
using System.ComponentModel.Composition;
using IXVEVO.CSI.Contracts;
using IXVEVO.CSI.InstanceUpdateExtension.Interfaces;
using IXVEVO.CSI.InstanceUpdateExtension.Messages;
using NLog;

namespace IXVEVO.CSI.InstanceUpdateExtension.ViewModels
{
    /// <summary>
    /// Main-screen metadata, so it is offered as a screen rather than as an overlay.
    /// </summary>
    [Export(typeof(IExtensionScreen))]
    [ExportMetadata("TypeofExtension", ScreenType.InstanceUpdateExtensionMain)]
    public class InstallSoftwareViewModel : ExtensionScreenViewModel
    {
        #region Event Handler Actions

        public void CancelInstallLaunch()
        {
            Log.Info("CancelInstallLaunch");
            Publish(ExtensionActivity.CancelInstallLaunch);
        }

        #endregion

        #region Fields

        private static readonly Logger Log = LogManager.GetLogger("InstanceUpdate.InstallSoftwareViewModel");

        #endregion
    }
}
