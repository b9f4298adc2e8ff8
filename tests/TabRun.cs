/*
 * Composes the program as its start does, but over a fresh temporary folder that holds a local
 * catalog and an installer script which records its arguments. It also collects every message the
 * event aggregator publishes. The constructor sets the command line, subscribes, points the
 * catalog manager at the folder and writes the files before Host.Start, so start-up sees this
 * setup. Helpers report the shown screen, the published messages and what an installer recorded,
 * poll for conditions, and serve slow HTTP answers on the loopback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using IXVEVO.CSI.Contracts.Messages;
using IXVEVO.CSI.InstanceUpdateCore;
using IXVEVO.CSI.InstanceUpdateExtension.Messages;
using IXVEVO.CSI.InstanceUpdateExtension.ViewModels;
using IXVEVO.CSI.Shell;
using Xunit;

namespace IXVEVO.CSI.InstanceUpdateExtension.Tests
{
    /// <summary>
    /// The program as the start composes it, on catalogs and installer scripts in a temporary folder,
    /// with the messages that it publishes.
    /// </summary>
    public sealed class TabRun : IHandle<object>, IDisposable
    {
        public const string InstallerArgs = "-x -! -launchinstaller";

        public TabRun(string webCatalog = "web.xml")
        {
            // Folder is assigned by its field initializer before the constructor body runs, so it
            // already holds this run's unique path here.
            Directory.CreateDirectory(Folder);
            App.CommandLineArgsRaw = "-x";
            Host = new ShellHost(AppDomain.CurrentDomain.BaseDirectory);
            // Subscribing before Start also catches the messages published during start-up.
            Host.EventAggregator.SubscribeOnPublishedThread(this);
            Tab = (InstanceUpdateExtensionViewModel)Host.Tab;
            Catalog = (CatalogManager)Host.Container.GetExportedValue<ICatalogManager>();
            Catalog.LocalCatalogPath = Path.Combine(Folder, "local.xml");
            Catalog.DownloadFolder = Path.Combine(Folder, "downloads");
            // At version 1.0.0, a web catalog of 1.1.0 is newer and one of 1.0.0 is up to date.
            // The web catalog is either a name in the folder or a URL.
            Write("local.xml", "<Catalog Version=\"1.0.0\" Installer=\"install.sh\" WebCatalog=\"" + webCatalog + "\" />");
            Write("install.sh", Script);
            Host.Start();
        }

        /// <summary>
        /// A new GUID for each run keeps runs from sharing files.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "InstanceUpdateTests", Guid.NewGuid().ToString());
        public readonly ShellHost Host;
        public readonly InstanceUpdateExtensionViewModel Tab;
        public readonly CatalogManager Catalog;
        public readonly List<object> Messages = new List<object>();

        /// <summary>An installer that records the arguments it got beside itself.</summary>
        public const string Script = "#!/bin/sh\necho \"$*\" > \"$0.args\"\n";

        public string Write(string name, string text)
        {
            var path = Path.Combine(Folder, name);
            // Names such as "web/setup.sh" need their subfolder created first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A web catalog naming a version and a package of the given size.</summary>
        public void WebCatalog(string version, string package = "setup.sh", long size = 0)
        {
            Write("web.xml", string.Format("<Catalog Version=\"{0}\" Package=\"{1}\" Size=\"{2}\" />", version, package, size));
        }

        public T Screen<T>()
        {
            // Single throws when the tab holds none or several screens of the type, so each call
            // also checks that there is exactly one.
            return Tab.Items.OfType<T>().Single();
        }

        public string Shown
        {
            // A visible overlay covers the current view, so its name is the one reported.
            get { return Tab.IsOverlayViewVisible ? Tab.OverlayView.DisplayName : Tab.CurrentView.DisplayName; }
        }

        public List<T> Published<T>()
        {
            // Messages are added from whichever thread publishes them, so reads take the same lock
            // and return a copy.
            lock (Messages)
                return Messages.OfType<T>().ToList();
        }

        public List<ExtensionActivity> Activities()
        {
            return Published<ExtensionActivityMessage>().Select(m => m.CurrentExtensionActivity).ToList();
        }

        public string States()
        {
            // For example, a busy message followed by an idle message gives "ExtensionBusy
            // ExtensionIdle".
            return string.Join(" ", Published<ExtensionStateMessage>().Select(m => m.CurrentState));
        }

        public string Recorded(string installer)
        {
            var args = Path.Combine(Folder, installer + ".args");
            // The script writes "$*" into "$0.args", a file beside itself. Trim drops the newline
            // that echo adds, and null means that installer never ran.
            return File.Exists(args) ? File.ReadAllText(args).Trim() : null;
        }

        public static void Until(Func<bool> condition, int seconds = 20)
        {
            // Polls every 50 ms until the condition holds or the deadline passes, then evaluates
            // it once more, so the test fails only if the condition is still false.
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// Answers up to the given number of requests on the loopback with the body, a part every
        /// pause, and returns the URI it listens on.
        /// </summary>
        public static string ServeSlowly(string body, int parts, int pauseMilliseconds, int requests = 1)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                // Requests are served one after another, and once the count is used up the
                // listener stops, so any later connection is refused.
                for (var i = 0; i < requests; i++)
                {
                    try
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var request = new StreamReader(stream);
                            // The request headers are read up to the blank line and ignored, so
                            // any path gets the same body.
                            while (!string.IsNullOrEmpty(request.ReadLine())) { }
                            var bytes = Encoding.ASCII.GetBytes(body);
                            var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + bytes.Length + "\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            for (var part = 0; part < parts; part++)
                            {
                                Thread.Sleep(pauseMilliseconds);
                                // Each part is the slice from length*part/parts to
                                // length*(part+1)/parts. A 55-byte body in 2 parts goes out as 27
                                // and then 28 bytes, each after a pause, so the whole answer takes
                                // parts times the pause.
                                var from = bytes.Length * part / parts;
                                stream.Write(bytes, from, bytes.Length * (part + 1) / parts - from);
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // The client cancelled.
                    }
                }
                listener.Stop();
            });
            // The URI ends with "/" so that callers can append a file name.
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        }

        public Task HandleAsync(object message, CancellationToken cancellationToken)
        {
            lock (Messages)
                Messages.Add(message);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            // Unsubscribing keeps messages from later runs out of this list.
            Host.EventAggregator.Unsubscribe(this);
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
                // An installer may still be writing.
            }
        }
    }
}
