/*
 * Shows the update tab's download screen. Once initialized, it subscribes itself to the shared
 * event aggregator and copies the percentage from each UpdateProgress message into Progress, which
 * notifies the view. Its two buttons publish CancelDownload and CancelUpdateCheck activities back
 * on the same aggregator.
 */
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using IXVEVO.CSI.Contracts;
using IXVEVO.CSI.InstanceUpdateExtension.Interfaces;
using IXVEVO.CSI.InstanceUpdateExtension.Messages;
using NLog;

namespace IXVEVO.CSI.InstanceUpdateExtension.ViewModels
{
    /// <summary>
    /// Exported under the main-screen metadata, like InstallSoftwareViewModel, rather than as an
    /// overlay.
    /// </summary>
    [Export(typeof(IExtensionScreen))]
    [ExportMetadata("TypeofExtension", ScreenType.InstanceUpdateExtensionMain)]
    public class DownloadViewModel : ExtensionScreenViewModel, IHandle<ExtensionActivityMessage>
    {
        #region Extension Lifecycle Events

        protected override Task OnInitializedAsync(CancellationToken cancellationToken)
        {
            // The subscription is made here and not in the constructor because MEF sets the
            // imported m_eventAggregator only after construction. SubscribeOnPublishedThread runs
            // HandleAsync on whatever thread publishes.
            m_eventAggregator.SubscribeOnPublishedThread(this);
            return base.OnInitializedAsync(cancellationToken);
        }

        #endregion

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

        #region Accessors / Getters / Setters / Properties

        /// <summary>The download's progress, taken from the UpdateProgress messages; the view's first bar shows it.</summary>
        public int Progress
        {
            get { return m_progress; }
            set
            {
                m_progress = value;
                NotifyOfPropertyChange(() => Progress);
            }
        }

        #endregion

        #region Event Handler Methods

        public Task HandleAsync(ExtensionActivityMessage message, CancellationToken cancellationToken)
        {
            // This screen also receives its own CancelDownload and CancelUpdateCheck messages
            // through the same subscription. They and every other activity are ignored here.
            if (message.CurrentExtensionActivity == ExtensionActivity.UpdateProgress)
            {
                Progress = message.CurrentActivityData.Progress;
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Stays 0 until the first UpdateProgress message arrives.
        /// </summary>
        private int m_progress;

        private static readonly Logger Log = NLog.LogManager.GetLogger("InstanceUpdate.DownloadViewModel");

        #endregion
    }
}
