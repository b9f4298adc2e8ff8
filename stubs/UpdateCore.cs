// Stand-in for the product's update engine (IXVEVO.CSI.InstanceUpdateCore): the catalog manager's
// interface and the types that its events carry. CatalogManager.cs holds the working stand-in.
using System;

namespace IXVEVO.CSI.InstanceUpdateCore
{
    public enum CatalogType
    {
        WebCatalog,
        LocalCatalog
    }

    public class ProductSupportInfo
    {
        public string Version { get; set; }

        /// <summary>The package's size in bytes; null when the package is already local.</summary>
        public long? PackageSize { get; set; }
    }

    public class DownloadProgress
    {
        /// <summary>The percentage downloaded.</summary>
        public int CurrentStep { get; set; }
    }

    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    public class EventArgs<T1, T2> : EventArgs
    {
        public EventArgs(T1 value, T2 value2)
        {
            Value = value;
            Value2 = value2;
        }

        public T1 Value { get; private set; }
        public T2 Value2 { get; private set; }
    }

    public interface ICatalogManager
    {
        event EventHandler DownloadPackageCancelCompleteEvent;
        event EventHandler DownloadPackageCompleteEvent;
        event EventHandler<EventArgs<string>> DownloadPackageFailureEvent;
        event EventHandler<EventArgs<DownloadProgress>> DownloadPackageStatusEvent;
        event EventHandler InitializeCancelCompleteEvent;
        event EventHandler<EventArgs<ProductSupportInfo, CatalogType>> InitializeCompleteEvent;
        event EventHandler<EventArgs<ProductSupportInfo>> InitializeFailureEvent;
        event EventHandler<EventArgs<ProductSupportInfo>> InitializeNoInternetFailureEvent;
        event EventHandler<EventArgs<ProductSupportInfo>> InitializeWebCatalogFailureEvent;
        event EventHandler StartInstallCompleteEvent;
        event EventHandler<EventArgs<string>> StartInstallFailedEvent;
        event EventHandler InstallCompleteEvent;

        /// <summary>Reads the local catalog only (true), or checks the web catalog for a newer version (false).</summary>
        void Initialize(bool localOnly);

        void CancelInitialize();

        void DownloadPackage();

        void CancelDownloadPackage();

        void StartInstall(bool flag, string arguments);
    }
}
