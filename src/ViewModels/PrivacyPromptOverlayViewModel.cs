/*
 * An overlay asking whether updates may be checked. Each button logs its name and publishes the
 * user's answer, UserAgreedToCheckForUpdates or UserDisagreedToCheckForUpdates, for the tab to
 * handle.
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
    public class PrivacyPromptOverlayViewModel : ExtensionScreenViewModel
    {
        #region Event Handler Actions

        /// <summary>
        /// These method names match UpdateAvailableOverlayViewModel's, but here they answer the
        /// privacy prompt, not the offer to download.
        /// </summary>
        public void UserAgree()
        {
            Log.Info("UserAgree");
            Publish(ExtensionActivity.UserAgreedToCheckForUpdates);
        }

        public void UserDisagree()
        {
            Log.Info("UserDisagree");
            Publish(ExtensionActivity.UserDisagreedToCheckForUpdates);
        }

        #endregion

        #region Fields

        private static readonly Logger Log = LogManager.GetLogger("InstanceUpdate.PrivacyPromptOverlayViewModel");

        #endregion
    }
}
