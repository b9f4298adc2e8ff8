/*
 * Enumerates activities that extension messages signal: update checks, consent, download, install,
 * cancellation, failures.
 */
namespace IXVEVO.CSI.InstanceUpdateExtension.Messages
{
    public enum ExtensionActivity
    {
        /// <summary>
        /// First member, so it has value zero and is the default; reordering members renumbers
        /// them.
        /// </summary>
        LaunchWebsite,
        ExitSuccessful,
        ExitFailure,
        UpdateProgress,
        SetupFailure,
        StartDownload,
        InstallComplete,
        UserAgreedToCheckForUpdates,
        UserDisagreedToCheckForUpdates,
        UserAgreedToDownload,
        UserDisagreedToDownload,
        PromptForApproval,
        InstallSoftware,
        Retry,
        CancelDownload,
        CancelUpdateCheck,
        CancelInstallLaunch,
        Failure,
        FatalFailure,
        UpdateInfo
    }
}
