// Stand-in for the product's update engine and its update server: a catalog manager that does the
// real work on catalog files, file: or loopback http URIs, and installer processes.
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml.Linq;
using NLog;

namespace IXVEVO.CSI.InstanceUpdateCore
{
    /// <summary>
    /// The local catalog, &lt;Catalog Version="1.0.0" Installer="install.sh" WebCatalog="web/WebCatalog.xml" /&gt;,
    /// names the installed version, its installer and the web catalog's URI, relative to itself. The
    /// web catalog, &lt;Catalog Version="1.1.0" Package="setup-1.1.0.sh" Size="2048" /&gt;, names the
    /// newest version and its package (relative to the web catalog) with its size in bytes.
    /// </summary>
    [Export(typeof(ICatalogManager))]
    public class CatalogManager : ICatalogManager
    {
        #region Events

        public event EventHandler DownloadPackageCancelCompleteEvent;
        public event EventHandler DownloadPackageCompleteEvent;
        public event EventHandler<EventArgs<string>> DownloadPackageFailureEvent;
        public event EventHandler<EventArgs<DownloadProgress>> DownloadPackageStatusEvent;
        public event EventHandler InitializeCancelCompleteEvent;
        public event EventHandler<EventArgs<ProductSupportInfo, CatalogType>> InitializeCompleteEvent;
        public event EventHandler<EventArgs<ProductSupportInfo>> InitializeFailureEvent;
        public event EventHandler<EventArgs<ProductSupportInfo>> InitializeNoInternetFailureEvent;
        public event EventHandler<EventArgs<ProductSupportInfo>> InitializeWebCatalogFailureEvent;
        public event EventHandler StartInstallCompleteEvent;
        public event EventHandler<EventArgs<string>> StartInstallFailedEvent;
        public event EventHandler InstallCompleteEvent;

        #endregion

        #region Settings

        /// <summary>The local catalog: INSTANCE_UPDATE_CATALOG, by default Catalogs/LocalCatalog.xml beside the program.</summary>
        public string LocalCatalogPath { get; set; } = Environment.GetEnvironmentVariable("INSTANCE_UPDATE_CATALOG")
            ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Catalogs", "LocalCatalog.xml");

        /// <summary>Where packages are downloaded: INSTANCE_UPDATE_DOWNLOADS, by default a folder in the temporary folder.</summary>
        public string DownloadFolder { get; set; } = Environment.GetEnvironmentVariable("INSTANCE_UPDATE_DOWNLOADS")
            ?? Path.Combine(Path.GetTempPath(), "InstanceUpdateDownloads");

        #endregion

        #region Catalogs

        public void Initialize(bool localOnly)
        {
            try
            {
                var local = XElement.Load(LocalCatalogPath);
                var localUri = new Uri(Path.GetFullPath(LocalCatalogPath));
                m_localInfo = new ProductSupportInfo { Version = new Version((string)local.Attribute("Version")).ToString() };
                m_localInstaller = new Uri(localUri, (string)local.Attribute("Installer")).LocalPath;
                m_webCatalogUri = new Uri(localUri, (string)local.Attribute("WebCatalog"));
            }
            catch (Exception e)
            {
                Log.Error("The local catalog {0} can't be read: {1}", LocalCatalogPath, e.Message);
                InitializeFailureEvent?.Invoke(this, new EventArgs<ProductSupportInfo>(null));
                return;
            }

            if (localOnly)
            {
                InitializeCompleteEvent?.Invoke(this, new EventArgs<ProductSupportInfo, CatalogType>(m_localInfo, CatalogType.LocalCatalog));
                return;
            }

            m_catalogClient = new WebClient();
            m_catalogClient.DownloadStringCompleted += WebCatalogDownloaded;
            m_catalogClient.DownloadStringAsync(m_webCatalogUri);
        }

        public void CancelInitialize()
        {
            if (m_catalogClient != null && m_catalogClient.IsBusy)
            {
                m_catalogClient.CancelAsync();
            }
            else
            {
                InitializeCancelCompleteEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        private void WebCatalogDownloaded(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                InitializeCancelCompleteEvent?.Invoke(this, EventArgs.Empty);
                return;
            }

            var status = (e.Error as WebException)?.Status;
            if (status == WebExceptionStatus.ConnectFailure || status == WebExceptionStatus.NameResolutionFailure || status == WebExceptionStatus.Timeout)
            {
                Log.Error("The web catalog {0} can't be reached: {1}", m_webCatalogUri, e.Error.Message);
                InitializeNoInternetFailureEvent?.Invoke(this, new EventArgs<ProductSupportInfo>(null));
                return;
            }

            ProductSupportInfo webInfo;
            try
            {
                var web = XElement.Parse(e.Result);
                webInfo = new ProductSupportInfo { Version = new Version((string)web.Attribute("Version")).ToString() };
                m_packageUri = new Uri(m_webCatalogUri, (string)web.Attribute("Package"));
                m_packageSize = (long)web.Attribute("Size");
                m_packagePath = Path.Combine(DownloadFolder, Path.GetFileName(m_packageUri.LocalPath));
            }
            catch (Exception ex)
            {
                Log.Error("The web catalog {0} can't be read: {1}", m_webCatalogUri, (ex.InnerException ?? ex).Message);
                InitializeWebCatalogFailureEvent?.Invoke(this, new EventArgs<ProductSupportInfo>(null));
                return;
            }

            if (new Version(webInfo.Version) > new Version(m_localInfo.Version))
            {
                webInfo.PackageSize = IsPackageWhole() ? (long?)null : m_packageSize;
                InitializeCompleteEvent?.Invoke(this, new EventArgs<ProductSupportInfo, CatalogType>(webInfo, CatalogType.WebCatalog));
            }
            else
            {
                InitializeCompleteEvent?.Invoke(this, new EventArgs<ProductSupportInfo, CatalogType>(m_localInfo, CatalogType.LocalCatalog));
            }
        }

        #endregion

        #region Download

        public void DownloadPackage()
        {
            if (IsPackageWhole())
            {
                PackageDownloaded(this, new AsyncCompletedEventArgs(null, false, null));
                return;
            }

            try
            {
                Directory.CreateDirectory(DownloadFolder);
                m_downloadClient = new WebClient();
                // Progress is raised on the thread pool and may come after the download is complete.
                m_downloadClient.DownloadProgressChanged += (s, e) =>
                {
                    if (((WebClient)s).IsBusy)
                        RaiseProgress((int)(e.BytesReceived * 100 / m_packageSize));
                };
                m_downloadClient.DownloadFileCompleted += PackageDownloaded;
                m_downloadClient.DownloadFileAsync(m_packageUri, m_packagePath);
            }
            catch (Exception e)
            {
                PackageDownloaded(this, new AsyncCompletedEventArgs(e, false, null));
            }
        }

        public void CancelDownloadPackage()
        {
            if (m_downloadClient != null && m_downloadClient.IsBusy)
            {
                m_downloadClient.CancelAsync();
            }
            else
            {
                DownloadPackageCancelCompleteEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        private void PackageDownloaded(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                File.Delete(m_packagePath);
            }

            if (e.Cancelled)
            {
                DownloadPackageCancelCompleteEvent?.Invoke(this, EventArgs.Empty);
            }
            else if (e.Error != null)
            {
                Log.Error("The package {0} can't be downloaded: {1}", m_packageUri, e.Error.Message);
                DownloadPackageFailureEvent?.Invoke(this, new EventArgs<string>(e.Error.Message));
            }
            else
            {
                RaiseProgress(100);
                m_downloadedPackage = m_packagePath;
                DownloadPackageCompleteEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        private void RaiseProgress(int percentage)
        {
            DownloadPackageStatusEvent?.Invoke(this, new EventArgs<DownloadProgress>(new DownloadProgress { CurrentStep = percentage }));
        }

        private bool IsPackageWhole()
        {
            return File.Exists(m_packagePath) && new FileInfo(m_packagePath).Length == m_packageSize;
        }

        #endregion

        #region Install

        /// <summary>
        /// Starts the package downloaded in this run, or else the local catalog's installer. The caller
        /// doesn't show what the flag means: it is accepted and left alone.
        /// </summary>
        public void StartInstall(bool flag, string arguments)
        {
            var installer = m_downloadedPackage ?? m_localInstaller;
            try
            {
                // A downloaded file has no run bit on Unix.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    Process.Start("chmod", "-f +x \"" + installer + "\"").WaitForExit();
                }

                var process = new Process { StartInfo = new ProcessStartInfo(installer, arguments) { UseShellExecute = false }, EnableRaisingEvents = true };
                process.Exited += (s, e) => InstallCompleteEvent?.Invoke(this, EventArgs.Empty);
                process.Start();
            }
            catch (Exception e)
            {
                Log.Error("The installer {0} can't be started: {1}", installer, e.Message);
                StartInstallFailedEvent?.Invoke(this, new EventArgs<string>(e.Message));
                return;
            }

            StartInstallCompleteEvent?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Fields

        private ProductSupportInfo m_localInfo;
        private string m_localInstaller;
        private Uri m_webCatalogUri;
        private WebClient m_catalogClient;

        private Uri m_packageUri;
        private long m_packageSize;
        private string m_packagePath;
        private WebClient m_downloadClient;
        private string m_downloadedPackage;

        private static readonly Logger Log = LogManager.GetLogger("InstanceUpdate.CatalogManager");

        #endregion
    }
}
