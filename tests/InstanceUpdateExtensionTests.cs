/*
 * Drives the update tab down each path its user can take: the privacy prompt, the update check,
 * the download, the install and the failure overlays. Every case builds a fresh TabRun, which
 * composes the program over a temporary folder. It calls the action methods that the buttons map
 * to on the screens the tab holds. It then waits for a screen to be shown or for an installer
 * script to record its arguments, and it reads outcomes from the activity and state messages the
 * run collected. Asynchronous steps are awaited by polling with TabRun.Until, except where a late
 * result must be shown to have no effect.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Caliburn.Micro;
using IXVEVO.CSI.InstanceUpdateExtension.Messages;
using IXVEVO.CSI.InstanceUpdateExtension.ViewModels;
using IXVEVO.CSI.Localization;
using Xunit;

namespace IXVEVO.CSI.InstanceUpdateExtension.Tests
{
    /// <summary>What the tab does for its user, pressing the buttons of the screens that are shown.</summary>
    public class InstanceUpdateExtensionTests
    {
        [Fact]
        public void StartShowsThePrivacyPromptOverTheDisabledDownloadScreen()
        {
            using (var run = new TabRun())
            {
                // Right after Host.Start, the download screen is current but disabled, and the
                // privacy prompt covers it until the user answers.
                Assert.Equal("DownloadViewModel", run.Tab.CurrentView.DisplayName);
                Assert.False(run.Tab.IsCurrentViewEnabled);
                Assert.Equal("PrivacyPromptOverlayViewModel", run.Tab.OverlayView.DisplayName);
                Assert.True(run.Tab.IsOverlayViewVisible);
                // Once the host has started, the extension's strings must be registered with the
                // resource manager service under this key.
                Assert.Equal("IXVEVO.CSI.InstanceUpdateExtension.Resources.Languages.InstanceUpdateExtensionStrings",
                    ResourceManagerService.Managers["InstanceUpdateExtensionStrings"].BaseName);
            }
        }

        [Fact]
        public void DecliningTheCheckInstallsTheLocalInstaller()
        {
            using (var run = new TabRun())
            {
                // Declining the privacy prompt skips the web check and goes straight to running
                // the installer that the local catalog names.
                run.Screen<PrivacyPromptOverlayViewModel>().UserDisagree();

                Assert.Equal("InstallSoftwareViewModel", run.Shown);
                TabRun.Until(() => run.Tab.IsInstallComplete);
                // The expected arguments begin with the "-x" that TabRun sets as the raw command
                // line, followed by the flags of an install launch.
                Assert.Equal(TabRun.InstallerArgs, run.Recorded("install.sh"));
            }
        }

        [Fact]
        public void ANewerWebCatalogOffersTheUpdateWithItsSizeInMiB()
        {
            using (var run = new TabRun())
            {
                // 1500000 bytes is 1500000 / 1048576 = 1.4305 MiB, which the info message carries
                // rounded to two places as 1.43.
                run.WebCatalog("1.1.0", size: 1500000);
                run.Screen<PrivacyPromptOverlayViewModel>().UserAgree();

                // Agreeing leaves the download screen in place while the check runs in the
                // background, and the overlay arrives later.
                Assert.Equal("DownloadViewModel", run.Shown);
                TabRun.Until(() => run.Shown == "UpdateAvailableOverlayViewModel");
                // Single also proves that the update info is published exactly once.
                var info = run.Published<ExtensionActivityMessage>().Single(m => m.CurrentExtensionActivity == ExtensionActivity.UpdateInfo);
                Assert.Equal("1.1.0", info.CurrentActivityData.Version);
                Assert.Equal(1.43, info.CurrentActivityData.PackageSize);
            }
        }

        [Fact]
        public void UpToDateThenOkInstallsTheLocalInstaller()
        {
            using (var run = new TabRun())
            {
                // A web catalog with the same version as the local one means there is no update.
                run.WebCatalog("1.0.0");
                run.Screen<PrivacyPromptOverlayViewModel>().UserAgree();
                TabRun.Until(() => run.Shown == "NoUpdateAvailableOverlayViewModel");

                run.Screen<NoUpdateAvailableOverlayViewModel>().Ok();

                TabRun.Until(() => run.Recorded("install.sh") == TabRun.InstallerArgs);
            }
        }

        [Fact]
        public void AFailedCheckShowsTheFailureOverlay()
        {
            // Binding to port 0 picks a free port, and stopping the listener frees it again, so a
            // request to that port is refused rather than answered.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            foreach (var failure in new[] { "unreachable", "unreadable", "no local catalog" })
            {
                using (var run = new TabRun(failure == "unreachable" ? "http://127.0.0.1:" + closedPort + "/web.xml" : "web.xml"))
                {
                    // In the unreadable case this body is fetched and cannot be parsed. In the
                    // unreachable case it is never read, because the catalog URL points at the
                    // closed port.
                    run.Write("web.xml", "not a catalog");
                    // The local catalog is removed only after Host.Start, so it is already missing
                    // when agreeing starts the check.
                    if (failure == "no local catalog")
                        File.Delete(run.Catalog.LocalCatalogPath);

                    run.Screen<PrivacyPromptOverlayViewModel>().UserAgree();

                    TabRun.Until(() => run.Shown == "FailureOverlayViewModel");
                    // Only a missing local catalog is fatal; a web catalog that cannot be reached
                    // or read is an ordinary failure, and exactly one failure of either kind may
                    // be published.
                    Assert.Equal(failure == "no local catalog" ? ExtensionActivity.FatalFailure : ExtensionActivity.Failure,
                        run.Activities().Single(a => a == ExtensionActivity.Failure || a == ExtensionActivity.FatalFailure));
                }
            }
        }

        [Fact]
        public void AcceptingTheUpdateDownloadsAndInstallsThePackage()
        {
            using (var run = new TabRun())
            {
                // The package is the recording script, and its byte length is the package size
                // that the web catalog states.
                var size = new FileInfo(run.Write("web/setup.sh", TabRun.Script)).Length;
                run.WebCatalog("1.1.0", "web/setup.sh", size);
                run.Screen<PrivacyPromptOverlayViewModel>().UserAgree();
                TabRun.Until(() => run.Shown == "UpdateAvailableOverlayViewModel");

                run.Screen<UpdateAvailableOverlayViewModel>().UserAgree();

                // The package is downloaded into the downloads folder and run from there, so it
                // records its arguments beside the downloaded copy.
                TabRun.Until(() => run.Recorded("downloads/setup.sh") == TabRun.InstallerArgs);
                Assert.Equal(100, run.Published<ExtensionActivityMessage>().Last(m => m.CurrentExtensionActivity == ExtensionActivity.UpdateProgress).CurrentActivityData.Progress);
                Assert.Equal(100, run.Screen<DownloadViewModel>().Progress);
                // The local installer must not run when the downloaded package does.
                Assert.Null(run.Recorded("install.sh"));
            }
        }

        [Fact]
        public void DecliningTheDownloadInstallsTheLocalInstaller()
        {
            using (var run = new TabRun())
            {
                run.WebCatalog("1.1.0");
                run.Screen<PrivacyPromptOverlayViewModel>().UserAgree();
                TabRun.Until(() => run.Shown == "UpdateAvailableOverlayViewModel");

                run.Screen<UpdateAvailableOverlayViewModel>().UserDisagree();

                TabRun.Until(() => run.Recorded("install.sh") == TabRun.InstallerArgs);
            }
        }

        [Fact]
        public void APackageAlreadyDownloadedIsInstalledWithoutTheUpdateOverlay()
        {
            using (var run = new TabRun())
            {
                // A package already in the downloads folder, with the size the web catalog states,
                // is run as it is, without asking and without publishing update info.
                var size = new FileInfo(run.Write("downloads/setup.sh", TabRun.Script)).Length;
                run.WebCatalog("1.1.0", "web/setup.sh", size);

                run.Screen<PrivacyPromptOverlayViewModel>().UserAgree();

                TabRun.Until(() => run.Recorded("downloads/setup.sh") == TabRun.InstallerArgs);
                Assert.DoesNotContain(ExtensionActivity.UpdateInfo, run.Activities());
                Assert.NotEqual("UpdateAvailableOverlayViewModel", run.Tab.OverlayView.DisplayName);
            }
        }

        [Fact]
        public void CancellingTheCheckShowsTheFailureOverlay()
        {
            // The catalog arrives in two parts 3000 ms apart, so the response takes about 6 s and
            // is still pending when the check is cancelled.
            using (var run = new TabRun(TabRun.ServeSlowly("<Catalog Version=\"1.1.0\" Package=\"setup.sh\" Size=\"1\" />", 2, 3000)))
            {
                run.Screen<PrivacyPromptOverlayViewModel>().UserAgree();
                run.Screen<DownloadViewModel>().CancelUpdateCheck();

                TabRun.Until(() => run.Shown == "FailureOverlayViewModel");
                Assert.Equal("ExtensionBusy ExtensionIdle", run.States());
                Assert.Equal(ExtensionActivity.Failure, run.Activities().Last());
                // Waiting past the slow server's 6 s lets the cancelled response run out, and the
                // failure overlay must still be the one shown.
                Thread.Sleep(6000);
                Assert.Equal("FailureOverlayViewModel", run.Shown);
            }
        }

        [Fact]
        public void CancellingTheDownloadShowsTheFailureOverlay()
        {
            using (var run = new TabRun())
            {
                // The package URL is the slow server's root plus a file name that the server
                // ignores. Ten parts 500 ms apart take about 5 s, and the script is ASCII, so its
                // length in characters equals its size in bytes.
                run.WebCatalog("1.1.0", TabRun.ServeSlowly(TabRun.Script, 10, 500) + "setup.sh", TabRun.Script.Length);
                run.Screen<PrivacyPromptOverlayViewModel>().UserAgree();
                TabRun.Until(() => run.Shown == "UpdateAvailableOverlayViewModel");
                run.Screen<UpdateAvailableOverlayViewModel>().UserAgree();

                run.Screen<DownloadViewModel>().CancelDownload();

                TabRun.Until(() => run.Shown == "FailureOverlayViewModel");
                Assert.Equal("ExtensionBusy ExtensionIdle", run.States());
                Assert.Equal(ExtensionActivity.Failure, run.Activities().Last());
                // After the slow transfer would have ended, neither a recording nor a partial file
                // may be left behind.
                Thread.Sleep(5000);
                Assert.Null(run.Recorded("downloads/setup.sh"));
                Assert.False(File.Exists(Path.Combine(run.Folder, "downloads/setup.sh")));
            }
        }

        [Fact]
        public void RetryAfterEachCancelChecksAgainOnce()
        {
            // The server answers three requests of about 3 s each, enough for the two cancelled
            // checks and one more. A retry that checked twice would reach a stopped listener and
            // fail instead of offering the update.
            using (var run = new TabRun(TabRun.ServeSlowly("<Catalog Version=\"1.1.0\" Package=\"setup.sh\" Size=\"1\" />", 2, 1500, 3)))
            {
                run.Screen<PrivacyPromptOverlayViewModel>().UserAgree();
                for (var cancel = 0; cancel < 2; cancel++)
                {
                    run.Screen<DownloadViewModel>().CancelUpdateCheck();
                    TabRun.Until(() => run.Shown == "FailureOverlayViewModel");

                    run.Screen<FailureOverlayViewModel>().Retry();
                }

                TabRun.Until(() => run.Shown == "UpdateAvailableOverlayViewModel");
                Assert.Equal("ExtensionBusy ExtensionIdle ExtensionBusy ExtensionIdle", run.States());
            }
        }

        [Fact]
        public void AfterAFailureCancelClosesAndContinueInstalls()
        {
            using (var run = new TabRun())
            {
                // No web catalog was written for this run, so the check fails.
                run.Screen<PrivacyPromptOverlayViewModel>().UserAgree();
                TabRun.Until(() => run.Shown == "FailureOverlayViewModel");

                run.Screen<FailureOverlayViewModel>().Cancel();
                // Cancel publishes only the close request and leaves the overlay in place, so
                // Continue can still be pressed on the same screen.
                Assert.Equal("CloseApplication", run.States());

                run.Screen<FailureOverlayViewModel>().Continue();
                TabRun.Until(() => run.Recorded("install.sh") == TabRun.InstallerArgs);
            }
        }

        [Fact]
        public void CancellingTheInstallClosesTheApplication()
        {
            using (var run = new TabRun())
            {
                run.Screen<PrivacyPromptOverlayViewModel>().UserDisagree();

                run.Screen<InstallSoftwareViewModel>().CancelInstallLaunch();

                Assert.Equal("CloseApplication", run.States());
            }
        }

        [Fact]
        public void AnInstallerThatCannotStartIsAFatalFailure()
        {
            using (var run = new TabRun())
            {
                // Without its installer the launch cannot start, and the failure is already shown
                // when the call returns, with no waiting.
                File.Delete(Path.Combine(run.Folder, "install.sh"));

                run.Screen<PrivacyPromptOverlayViewModel>().UserDisagree();

                Assert.Equal("FailureOverlayViewModel", run.Shown);
                Assert.Equal(ExtensionActivity.FatalFailure, run.Activities().Last());
            }
        }

        [Fact]
        public void PromptForApprovalShowsTheOverlayAgain()
        {
            using (var run = new TabRun())
            {
                run.Tab.IsOverlayViewVisible = false;
                run.Tab.IsCurrentViewEnabled = true;

                // The returned task is not awaited, so the asserts that follow rely on the tab
                // handling the message on this thread before the call returns.
                run.Host.EventAggregator.PublishOnCurrentThreadAsync(new ExtensionActivityMessage { CurrentExtensionActivity = ExtensionActivity.PromptForApproval });

                Assert.True(run.Tab.IsOverlayViewVisible);
                Assert.False(run.Tab.IsCurrentViewEnabled);
            }
        }

        [Fact]
        public void ExitClosesTheApplication()
        {
            using (var run = new TabRun())
            {
                run.Host.EventAggregator.PublishOnCurrentThreadAsync(new ExtensionActivityMessage { CurrentExtensionActivity = ExtensionActivity.ExitSuccessful });

                Assert.Equal("CloseApplication", run.States());
            }
        }

        [Fact]
        public void EachViewLoadsItsXamlAndNamesActionsAndPropertiesOfItsViewModel()
        {
            // Four levels above the test output folder is taken as the root that holds the src
            // folder with the views.
            var views = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "Views");
            foreach (var xaml in Directory.GetFiles(views, "*.xaml"))
            {
                var text = File.ReadAllText(xaml);
                // A view file named DownloadView.xaml maps to the type DownloadViewModel in the
                // namespace of the view models.
                var viewModel = typeof(DownloadViewModel).Assembly.GetType(typeof(DownloadViewModel).Namespace + "." + Path.GetFileNameWithoutExtension(xaml) + "Model");
                // Each code-behind file must load its XAML.
                Assert.Contains("InitializeComponent();", File.ReadAllText(xaml + ".cs"));
                // Each named Button needs a public parameterless method of that name on its view
                // model, the action Caliburn.Micro binds it to by convention.
                foreach (Match button in Regex.Matches(text, "<Button x:Name=\"(\\w+)\""))
                    Assert.NotNull(viewModel.GetMethod(button.Groups[1].Value, Type.EmptyTypes));
                // Only the first word of each binding path is checked, and it must be a property
                // of the view model.
                foreach (Match binding in Regex.Matches(text, "\\{Binding (\\w+)"))
                    Assert.NotNull(viewModel.GetProperty(binding.Groups[1].Value));
            }
        }
    }
}
