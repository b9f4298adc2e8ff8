/*
 * Runs a shell tab that takes the user through checking for, downloading and installing a software
 * update. It conducts a set of MEF-imported screens and picks a main view and an overlay view from
 * them by DisplayName. Control flows two ways. ExtensionActivityMessage commands from the event
 * aggregator drive calls into the catalog manager. The catalog manager's completion, failure and
 * status events then switch overlays and publish activity and state messages back. OnActivateAsync
 * must fill Items before OnViewLoaded picks views and attaches the catalog handlers. A cancel or
 * exit detaches most handlers, and m_subscribedToEvents tells a later approval, retry or install
 * request to reattach them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using IXVEVO.CSI.Contracts;
using IXVEVO.CSI.Contracts.Messages;
using IXVEVO.CSI.InstanceUpdateExtension.Interfaces;
using NLog;
using Caliburn.Micro;
using IXVEVO.CSI.Localization;
using IXVEVO.CSI.InstanceUpdateCore;
using IXVEVO.CSI.InstanceUpdateExtension.Messages;
using IXVEVO.CSI.InstanceUpdateExtension.Resources.Languages;
using IXVEVO.CSI.Shell;

namespace IXVEVO.CSI.InstanceUpdateExtension.ViewModels
{
    /// <summary>
    /// The attribute registers this as an enabled tab extension. The two Export attributes publish
    /// the same class as both metadata and extension, and IHandle routes aggregator messages to
    /// HandleAsync.
    /// </summary>
    [UIShellExtension(TypeofExtension = ExtensionType.Tab, IsEnabled = true, Priority = 0, Order = 0)]
    [Export(typeof(IExtensionMetadata))]
    [Export(typeof(IExtension))]
    public class InstanceUpdateExtensionViewModel : Conductor<IExtensionScreen>.Collection.OneActive, IExtension, IHandle<ExtensionActivityMessage>
    {

        #region Constructor
        public InstanceUpdateExtensionViewModel()
        {
            // DisplayName is also sent as Sender in every state message published by IsBusy.
            DisplayName = "InstanceUpdateExtension";
        }
        #endregion

        #region Extension Lifecycle Events

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            Log.Info("Activating InstanceUpdate Extension");
            // Subscribing comes before the screens check, so HandleAsync receives messages even
            // when no screens were imported.
            m_eventAggregator.Subscribe(this);

            ResourceManagerService.RegisterManager("InstanceUpdateExtensionStrings", InstanceUpdateExtensionStrings.ResourceManager, true);

            // With no imported screens, Items keeps whatever it held, and OnViewLoaded later finds
            // no views to pick.
            if (m_InstanceUpdateExtensionScreens == null)
            {
                return;
            }

            // Clearing first keeps a repeated activation from adding the same screens a second
            // time.
            Items.Clear();

            foreach (var s in m_InstanceUpdateExtensionScreens)
            {
                // Reading s.Value creates the lazy screen. Screens refers to the Items collection
                // itself, so it reflects any later change to Items.
                Items.Add(s.Value);
                Screens = Items;
            }
        }

        protected override void OnViewLoaded(object view)
        {
            Log.Trace("View loaded");
            Log.Info("InstanceUpdate Extension view is loaded, setting its views and initial state");

            base.OnViewLoaded(view);

            if (Items == null)
            {
                return;
            }

            // Default the App's current view to the downloading view.
            if (Items.Count() > 0)
            {
                // Views are found by DisplayName string. If no screen matches, FirstOrDefault
                // gives null, which the CurrentView setter ignores, so the previous view stays.
                CurrentView = Items.FirstOrDefault(s => s.DisplayName.Equals("DownloadViewModel"));
            }
            
            // Since we'll be displaying an overlay view which contains buttons for the user to agree/disagree with,
            // disable the current screen view for the time being.
            IsCurrentViewEnabled = false;

            // Set the Overlay View to the Privacy Prompt
            OverlayView = Items.FirstOrDefault(s => s.DisplayName.Equals("PrivacyPromptOverlayViewModel"));
            // No catalog work starts here. The privacy overlay waits for an agree or disagree
            // message handled in HandleAsync.
            IsOverlayViewVisible = true;

            // Handlers are attached before any catalog call, so the outcome of the first check
            // reaches this class.
            SubscribeToEvents();
        }

        #endregion

        #region Event Handler Actions

        private void CheckForUpdates()
        {
            Log.Trace("CheckForUpdates");
            
            Log.Info("CheckForUpdates");

            // InitializeCompleteEvent reads this flag. On a local catalog result, true shows the
            // up-to-date overlay, while false goes straight to installing. Initialize(false)
            // reports back only through the Initialize handlers.
            IsCheckingForUpdates = true;

            // Initialize, and check if any updates are available
            m_catalogManager.Initialize(false);
            CurrentView = Items.FirstOrDefault(s => s.DisplayName.Equals("DownloadViewModel"));
        }

        private void StartLocalInstaller()
        {
            Log.Info("StartLocalInstaller");

            // IsCheckingForUpdates is left as it was. If it is false, a LocalCatalog result makes
            // InitializeCompleteEvent call InstallSoftware instead of UpToDate.
            CurrentView = Items.FirstOrDefault(s => s.DisplayName.Equals("InstallSoftwareViewModel"));

            // This passes true where CheckForUpdates passes false, but the result arrives through
            // the same Initialize handlers.
            m_catalogManager.Initialize(true);
        }

        private void StartDownload()
        {
            Log.Trace("StartDownload");

            Log.Info("StartDownload");

            // IsDownloadingUpdate is a plain auto-property, so setting it raises no change
            // notification.
            IsDownloadingUpdate = true;

            CurrentView = Items.FirstOrDefault(s => s.DisplayName.Equals("DownloadViewModel"));

            // Progress arrives through DownloadPackageStatusEvent, and success arrives through
            // DownloadPackageCompleteEvent, which calls InstallSoftware.
            m_catalogManager.DownloadPackage();
        }

        private void InstallSoftware()
        {
            Log.Info("InstallSoftware");
            
            IsDownloadingUpdate = false;

            CurrentView = Items.FirstOrDefault(s => s.DisplayName.Equals("InstallSoftwareViewModel"));

            // The raw application arguments, with flags appended, are handed to StartInstall. Its
            // outcome comes back through StartInstallCompleteEvent or StartInstallFailedEvent.
            var args = SetupAppRunOnce();
            m_catalogManager.StartInstall(false, args);
        }

        private string SetupAppRunOnce()
        {
            var args = App.CommandLineArgsRaw;
            // Contains is a plain substring test. Raw args "-a" become "-a -! -launchinstaller",
            // while "-! -a" become "-! -a -launchinstaller", so "-!" is never added twice.
            if (args.Contains("-!"))
            {
                args += " -launchinstaller";
            }
            else
            {
                args += " -! -launchinstaller";
            }            
            return args;
        }

        /// <summary>
        /// This always adds handlers and has no duplicate guard of its own. Handle checks
        /// m_subscribedToEvents before calling it, but OnViewLoaded does not. The two
        /// cancel-complete handlers stay attached after a cancel, so they are detached first and
        /// never run twice.
        /// </summary>
        private void SubscribeToEvents()
        {
            Log.Info("SubscribeToEvents");

            m_catalogManager.DownloadPackageCancelCompleteEvent -=
                DownloadPackageCancelCompleteEvent;
            m_catalogManager.DownloadPackageCancelCompleteEvent +=
                DownloadPackageCancelCompleteEvent;

            m_catalogManager.DownloadPackageCompleteEvent +=
                DownloadPackageCompleteEvent;

            m_catalogManager.DownloadPackageFailureEvent +=
                DownloadPackageFailureEvent;

            m_catalogManager.DownloadPackageStatusEvent +=
                DownloadPackageStatusEvent;

            m_catalogManager.InitializeCancelCompleteEvent -=
                InitializeCancelCompleteEvent;
            m_catalogManager.InitializeCancelCompleteEvent +=
                InitializeCancelCompleteEvent;

            m_catalogManager.InitializeCompleteEvent +=
                InitializeCompleteEvent;

            m_catalogManager.InitializeFailureEvent +=
                InitializeFailureEvent;

            m_catalogManager.InitializeNoInternetFailureEvent +=
                InitializeNoInternetFailureEvent;

            m_catalogManager.InitializeWebCatalogFailureEvent +=
                InitializeWebCatalogFailureEvent;

            m_catalogManager.StartInstallCompleteEvent +=
                StartInstallCompleteEvent;

            m_catalogManager.StartInstallFailedEvent +=
                StartInstallFailedEvent;

            m_catalogManager.InstallCompleteEvent +=
                InstallCompleteEvent;

            // HandleAsync reads this flag before resubscribing. Each extra += on a handler that is
            // already attached would make it run once more per event.
            m_subscribedToEvents = true;
        }

        private void UnSubscribeToEventsOnCancel()
        {
            Log.Info("UnSubscribeToEventsOnCancel");

            // The two cancel-complete handlers are deliberately left attached, so the outcome of a
            // cancel still arrives after everything else is detached.
            m_catalogManager.DownloadPackageCompleteEvent -=
                DownloadPackageCompleteEvent;

            m_catalogManager.DownloadPackageFailureEvent -=
                DownloadPackageFailureEvent;

            m_catalogManager.DownloadPackageStatusEvent -=
                DownloadPackageStatusEvent;

            m_catalogManager.InitializeCompleteEvent -=
                InitializeCompleteEvent;

            m_catalogManager.InitializeFailureEvent -=
                InitializeFailureEvent;

            m_catalogManager.InitializeNoInternetFailureEvent -=
                InitializeNoInternetFailureEvent;

            m_catalogManager.InitializeWebCatalogFailureEvent -=
                InitializeWebCatalogFailureEvent;

            m_catalogManager.StartInstallCompleteEvent -=
                StartInstallCompleteEvent;

            m_catalogManager.StartInstallFailedEvent -=
                StartInstallFailedEvent;

            m_catalogManager.InstallCompleteEvent -=
                InstallCompleteEvent;

            // Cleared so that the next approval, retry or install message reattaches the handlers.
            m_subscribedToEvents = false;
        }

        private void PromptForApproval()
        {
            Log.Info("PromptForApproval");
            // No overlay is chosen here. Whatever OverlayView currently holds is shown again and
            // the main view is disabled.
            IsCurrentViewEnabled = false;
            IsOverlayViewVisible = true;
        }

        private void UpdateFound(string version, double size)
        {
            Log.Info("UpdateFound");
            // size is in the units computed by InitializeCompleteEvent, which divides by 1048576
            // and rounds to two decimals.
            OverlayView = Items.FirstOrDefault(s => s.DisplayName.Equals("UpdateAvailableOverlayViewModel"));
            
            var activityData = new ActivityData 
            { 
                Version = version, 
                PackageSize = size
            };

            var extensionActivityMessage = new ExtensionActivityMessage 
            { 
                CurrentExtensionActivity = ExtensionActivity.UpdateInfo, 
                CurrentActivityData = activityData
            };

            // This class also receives the message, but HandleAsync has no UpdateInfo case, so the
            // message is ignored here and only other handlers act on it.
            m_eventAggregator.PublishOnCurrentThreadAsync(extensionActivityMessage);

            IsCheckingForUpdates = false;
            IsCurrentViewEnabled = false;
            IsOverlayViewVisible = true;
        }

        private void UpToDate()
        {
            Log.Info("UpToDate");

            OverlayView = Items.FirstOrDefault(s => s.DisplayName.Equals("NoUpdateAvailableOverlayViewModel"));

            IsCheckingForUpdates = false;
            IsCurrentViewEnabled = false;
            IsOverlayViewVisible = true;
        }

        private void FailureEncountered(bool isFatalFailure)
        {
            Log.Error("FailureEncountered - FatalFailure?: {0}", isFatalFailure.ToString());
            // Fatal and non-fatal failures show the same overlay and differ only in the activity
            // published. Initialize and install-start failures are fatal; download failures,
            // cancels, no-internet and web-catalog failures are not.
            OverlayView = Items.FirstOrDefault(s => s.DisplayName.Equals("FailureOverlayViewModel"));
            
            IsCheckingForUpdates = false;
            IsCurrentViewEnabled = false;
            IsOverlayViewVisible = true;

            if (isFatalFailure)
            {
                var extensionActivityMessage = new ExtensionActivityMessage { CurrentExtensionActivity = ExtensionActivity.FatalFailure };
                m_eventAggregator.PublishOnCurrentThreadAsync(extensionActivityMessage);
            }
            else
            {
                var extensionActivityMessage = new ExtensionActivityMessage { CurrentExtensionActivity = ExtensionActivity.Failure };
                m_eventAggregator.PublishOnCurrentThreadAsync(extensionActivityMessage);
                
            }
        }

        private void CancelDownload()
        {
            Log.Info("CancelDownload");
            // Detaching first stops late complete, failure or status events from the cancelled
            // download from changing views. Only DownloadPackageCancelCompleteEvent follows, which
            // clears IsBusy and shows the non-fatal failure overlay.
            UnSubscribeToEventsOnCancel();
            // Setting IsBusy publishes an ExtensionBusy state message. The cancel-complete handler
            // later sets it back to false.
            IsBusy = true;
            m_catalogManager.CancelDownloadPackage();
        }

        private void CancelUpdateCheck()
        {
            Log.Info("CancelUpdateCheck");
            // Mirrors CancelDownload. The pending result is ignored, and
            // InitializeCancelCompleteEvent ends the busy state.
            UnSubscribeToEventsOnCancel();
            IsBusy = true;
            m_catalogManager.CancelInitialize();
        }

        private void ExitSuccessful()
        {
            Log.Info("ExitSuccessful");
            // Handlers are detached here as well, so no catalog event reaches this class once the
            // close request is sent.
            UnSubscribeToEventsOnCancel();
            var msg = new ExtensionStateMessage { CurrentState = State.CloseApplication };
            m_eventAggregator.PublishOnCurrentThreadAsync(msg);
        }
        #endregion

        #region Accessors / Getters / Setters / Properties

        public IObservableCollection<IExtensionScreen> Screens { get; set; }

        public IExtensionScreen CurrentView
        {
            get
            {
                return m_currentView;
            }
            set
            {
                // A null value is ignored, so a failed DisplayName lookup keeps the current view
                // instead of clearing it.
                if (value == null) return;
                m_currentView = value;
                // The conductor manages both the main view and the overlay, so each setter makes
                // its value the conductor's active item in turn.
                ActivateItemAsync(value);
                m_currentView.ActivateAsync();
                NotifyOfPropertyChange(() => CurrentView);
            }
        }

        public IExtensionScreen OverlayView
        {
            get { return m_overlayView; }
            set
            {
                if (value == null) return;
                m_overlayView = value;
                ActivateItemAsync(value);
                m_overlayView.ActivateAsync();
                NotifyOfPropertyChange(() => OverlayView);
            }
        }

        public bool IsBusy
        {
            get
            {
                return m_isBusy;
            }

            set
            {
                m_isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);

                ExtensionStateMessage msg;

                // A message is published on every set, even when the value does not change.
                // Setting false twice sends two ExtensionIdle messages.
                if (value)
                {
                    msg = new ExtensionStateMessage
                    {
                        CurrentState = State.ExtensionBusy,
                        Sender = DisplayName,
                        ViewType = this,
                        IsDisabled = true
                    };
                }
                else
                {
                    msg = new ExtensionStateMessage
                    {
                        CurrentState = State.ExtensionIdle,
                        Sender = DisplayName,
                        ViewType = this,
                        IsDisabled = true
                    };
                }
                
                m_eventAggregator.PublishOnCurrentThreadAsync(msg);
            }
        }

        public int Progress
        {
            get { return m_progress; }
            set
            {
                m_progress = value;
                NotifyOfPropertyChange(() => Progress);

                // Each change republishes UpdateProgress. HandleAsync ignores that activity, so
                // this class's own message does not loop back into Progress.
                var activityData = new ActivityData { Progress = value };

                var extensionActivityMessage = new ExtensionActivityMessage { CurrentExtensionActivity = ExtensionActivity.UpdateProgress, CurrentActivityData = activityData };

                m_eventAggregator.PublishOnCurrentThreadAsync(extensionActivityMessage);
            }
        }

        /// <summary>
        /// These four are plain auto-properties and raise no change notification, unlike the
        /// properties that wrap fields below.
        /// </summary>
        public bool IsCheckingForUpdates { get; set; }

        public bool IsDownloadingUpdate { get; set; }

        public bool IsFatalFailure { get; set; }

        public bool IsInstallComplete { get; set; }

        public bool IsCurrentViewEnabled
        {
            get
            {
                return m_isCurrentViewEnabled;
            }
            set
            {
                m_isCurrentViewEnabled = value;
                NotifyOfPropertyChange(() => IsCurrentViewEnabled);
            }
        }

        public bool IsOverlayViewVisible
        {
            get
            {
                return m_isOverlayViewVisible;
            }
            set
            {
                m_isOverlayViewVisible = value;
                NotifyOfPropertyChange(() => IsOverlayViewVisible);
            }
        }
       
        #endregion

        #region MEF Imports

        /// <summary>
        /// MEF fills these during composition, and OnActivateAsync checks the array for null before
        /// copying screens into Items.
        /// </summary>
        [ImportMany]
        private Lazy<IExtensionScreen, IScreenMetadata>[] m_InstanceUpdateExtensionScreens;

        [Import]
        private IEventAggregator m_eventAggregator;

        [Import]
        private LocaleMapping m_localeMapping;

        /// <summary>
        /// All update work goes through this object: Initialize, DownloadPackage, StartInstall and
        /// the two cancel calls, with results coming back only through its events.
        /// </summary>
        [Import]
        private ICatalogManager m_catalogManager;

        #endregion

        #region Fields

        public bool m_isConductor = true;

        private IExtensionScreen m_currentView;
        private IExtensionScreen m_overlayView;

        private ExtensionActivityMessage m_extensionActivityMessage;

        private bool m_isBusy;
        private bool m_isCurrentViewEnabled;
        private bool m_isOverlayViewVisible;

        /// <summary>
        /// Timer and TimerEventHandler share m_timer, m_tickerCount and m_ticks.
        /// </summary>
        private System.Timers.Timer m_timer;
        private int m_tickerCount;
        private int m_ticks;
        private int m_progress;

        /// <summary>
        /// Set by SubscribeToEvents and cleared by UnSubscribeToEventsOnCancel. HandleAsync checks
        /// it before subscribing again.
        /// </summary>
        private bool m_subscribedToEvents;

        private static readonly Logger Log = NLog.LogManager.GetLogger("InstanceUpdate.InstanceUpdateExtensionViewModel");
        #endregion

        #region Event Handler Methods

        public async Task HandleAsync(ExtensionActivityMessage message, CancellationToken cancellationToken)
        {
            // A null message is only logged, and no state changes.
            if (message == null)
            {
                Log.Info("A Null ExtensionActivityMessage was received");
                return;
            }

            switch (message.CurrentExtensionActivity)
            {
                case ExtensionActivity.PromptForApproval:
                    {
                        // Before kicking off an operation, we'll display a prompt to the user asking
                        // him/her whether or not an internet check for software updates should be
                        // performed or not.
                        PromptForApproval();
                    }
                    break;

                // All three activities end the same way: handlers are detached and
                // CloseApplication is published.
                case ExtensionActivity.ExitSuccessful:
                case ExtensionActivity.ExitFailure:
                case ExtensionActivity.CancelInstallLaunch:
                    {
                        // Fire the ExtensionState Message to let the user know that we are done.
                        ExitSuccessful();
                        break;
                    }

                // A retry is handled exactly like the first approval. It clears the fatal flag,
                // reattaches handlers if a cancel or exit removed them, then runs the check again.
                case ExtensionActivity.UserAgreedToCheckForUpdates:
                case ExtensionActivity.Retry:
                    {
                        IsOverlayViewVisible = false;
                        IsCurrentViewEnabled = true;

                        IsFatalFailure = false;
                        if (!m_subscribedToEvents)
                        {
                            SubscribeToEvents();
                        }
                        CheckForUpdates();
                    }
                    break;
                // Handlers are reattached first so that the install start and completion events
                // are received.
                case ExtensionActivity.InstallSoftware:
                    {
                        IsOverlayViewVisible = false;
                        IsCurrentViewEnabled = true;

                        if (!m_subscribedToEvents)
                        {
                            SubscribeToEvents();
                        }

                        InstallSoftware();
                    }
                    break;
                // Declining either the check or the download leads to the local installer path.
                case ExtensionActivity.UserDisagreedToCheckForUpdates:
                case ExtensionActivity.UserDisagreedToDownload:
                    {
                        IsOverlayViewVisible = false;
                        IsCurrentViewEnabled = true;

                        StartLocalInstaller();
                        break;
                    }

                case ExtensionActivity.StartDownload:
                    {
                        IsOverlayViewVisible = false;
                        IsCurrentViewEnabled = true;

                        StartDownload();
                    }
                    break;

                case ExtensionActivity.CancelDownload:
                    {
                        CancelDownload();
                        break;
                    }

                case ExtensionActivity.CancelUpdateCheck:
                    {
                        CancelUpdateCheck();
                        break;
                    }

                // These activities, and any activity not listed in the switch, fall through with
                // no action.
                case ExtensionActivity.UpdateProgress:
                case ExtensionActivity.SetupFailure:
                case ExtensionActivity.InstallComplete:
                case ExtensionActivity.UserAgreedToDownload:
                    {
                        // Do nothing at the moment.
                        break;
                    }
            }
        }

        #endregion 
        
        #region CatalogManager Event Handlers

        private void DownloadPackageCancelCompleteEvent(object sender, System.EventArgs args)
        {
            Log.Trace("DownloadPackageCancelCompleteEvent");
            
            Log.Info("----> DownloadPackageCancelCompleteEvent");

            // The calling thread is blocked for two seconds before the busy state ends and the
            // non-fatal failure overlay appears.
            System.Threading.Thread.Sleep(2000);

            IsBusy = false;
            IsFatalFailure = false;
            FailureEncountered(IsFatalFailure);
        }

        private void DownloadPackageCompleteEvent(object sender, System.EventArgs args)
        {
            Log.Trace("DownloadPackageCompleteEvent");
            
            Log.Info("----> DownloadPackageCompleteEvent");

            // A finished download goes straight to installation, which switches to the install
            // view and starts the installer with the run-once arguments.
            InstallSoftware();
        }

        private void DownloadPackageFailureEvent(object sender, EventArgs<string> args)
        {
            Log.Trace("DownloadPackageFailureEvent");
            
            Log.Error("----> DownloadPackageFailureEvent");

            IsFatalFailure = false;
            FailureEncountered(IsFatalFailure);
        }

        private void DownloadPackageStatusEvent(object sender, EventArgs<DownloadProgress> args)
        {
            // CurrentStep of the reported DownloadProgress becomes Progress, and null args set it
            // to 100. Either way, an UpdateProgress message is published.
            if (args != null)
                Progress = args.Value.CurrentStep;
            else
                Progress = 100;
        }

        private void InitializeCancelCompleteEvent(object sender, System.EventArgs args)
        {
            Log.Trace("InitializeCancelCompleteEvent");
            
            Log.Info("----> InitializeCancelCompleteEvent");
            // Same two-second pause and non-fatal outcome as the download cancel.
            System.Threading.Thread.Sleep(2000);
            IsBusy = false;
            IsFatalFailure = false;
            FailureEncountered(IsFatalFailure);
        }

        private void InitializeCompleteEvent(object sender, EventArgs<ProductSupportInfo, CatalogType> args)
        {
            Log.Trace("InitializeCompleteEvent");
            
            Log.Info("----> InitializeCompleteEvent");

            // This also blocks the calling thread for two seconds before the result is examined.
            System.Threading.Thread.Sleep(2000);

            // Missing args are treated as a fatal initialize failure. The null passed on is never
            // read by that handler.
            if (args == null)
            {
                InitializeFailureEvent(sender, null);
                return;
            }

            if (args.Value2 == CatalogType.WebCatalog)
            {
                var version = args.Value.Version;
                if (args.Value.PackageSize != null)
                {
                    // The size is divided by 1048576 and rounded to two decimals. For example,
                    // 1500000 gives 1.4305… and then 1.43, which UpdateFound publishes.
                    var size = Math.Round((double)args.Value.PackageSize / 1048576.0, 2);
                    UpdateFound(version, size);
                }
                else
                {
                    // A null package size marks a package that is already local. The download
                    // starts at once, without the update-available overlay.
                    Log.Info("Local update package found so we'll use it");
                    // Skip the information screen and version displayed
                    IsOverlayViewVisible = false;
                    // The main view is re-enabled before the download starts, because no overlay
                    // is shown in this branch.
                    IsCurrentViewEnabled = true;
                    StartDownload();
                }
            }
            else if (args.Value2 == CatalogType.LocalCatalog)
            {
                // CheckForUpdates sets this flag, and UpdateFound, UpToDate and FailureEncountered
                // clear it. Any other CatalogType value matches neither branch, and nothing
                // changes.
                if (IsCheckingForUpdates)
                {
                    UpToDate();
                }
                else
                {
                    InstallSoftware();
                }
            }
        }

        private void InitializeFailureEvent(object sender, EventArgs<ProductSupportInfo> args)
        {
            Log.Trace("InitializeFailureEvent");

            Log.Error("----> InitializeFailureEvent");
            // Only this failure and StartInstallFailedEvent publish FatalFailure.
            IsFatalFailure = true;
            FailureEncountered(IsFatalFailure);
        }

        private void InitializeNoInternetFailureEvent(object sender, EventArgs<ProductSupportInfo> args)
        {
            Log.Trace("InitializeNoInternetFailureEvent");

            Log.Error("----> InitializeNoInternetFailureEvent");
            IsFatalFailure = false;
            FailureEncountered(IsFatalFailure);
        }

        private void InitializeWebCatalogFailureEvent(object sender, EventArgs<ProductSupportInfo> args)
        {
            Log.Trace("InitializeWebCatalogFailureEvent");
            
            Log.Error("----> InitializeWebCatalogFailureEvent");
            IsFatalFailure = false;
            FailureEncountered(IsFatalFailure);
        }

        private void StartInstallCompleteEvent(object sender, System.EventArgs args)
        {
            Log.Info("----> StartInstallCompleteEvent");

            // With two ticks at 2000 ms and the counter at 0, the counter reaches 1 and then 2.
            // The third tick stops the timer and exits, about six seconds after this event.
            Timer(2000, 2);
        }

        private void StartInstallFailedEvent(object sender, EventArgs<string> args)
        {
            Log.Error("----> StartInstallFailedEvent");
            IsFatalFailure = true;
            FailureEncountered(IsFatalFailure);
        }

        private void InstallCompleteEvent(object sender, System.EventArgs args)
        {
            Log.Info("----> InstallCompleteEvent");
            // Only this flag changes. It raises no notification, and the close itself comes from
            // the timer.
            IsInstallComplete = true;
        }

        #endregion
        
        #region Timer 

        /// <summary>
        /// This replaces m_timer on every call. m_tickerCount is only reset when a run finishes, so
        /// it carries over between runs.
        /// </summary>
        private void Timer(double tickTime, int tickCount)
        {
            // Only m_ticks is set here. The count compared against it starts from wherever the
            // last finished run left m_tickerCount, which is 0 after a reset.
            m_ticks = tickCount;
            m_timer = new System.Timers.Timer();
            m_timer.Elapsed += TimerEventHandler;
            m_timer.Interval = tickTime;
            m_timer.Enabled = true;
        }

        private void TimerEventHandler(object sender, System.EventArgs args)
        {
            // With no SynchronizingObject set, Elapsed runs on a thread-pool thread, so
            // ExitSuccessful also publishes from that thread.
            if (m_tickerCount < m_ticks)
            {
                m_tickerCount = m_tickerCount + 1;
            }

            else
            {
                // The timer is stopped before the counters are reset, so no further tick is
                // counted toward the next run.
                m_timer.Stop();
                m_tickerCount = 0;
                m_ticks = 0;

                ExitSuccessful();

                return;
            }
        }

        #endregion
    }
}
