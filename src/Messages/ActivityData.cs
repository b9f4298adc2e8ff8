namespace IXVEVO.CSI.InstanceUpdateExtension.Messages
{
    /// <summary>
    /// The data of an UpdateInfo (Version, PackageSize in MiB) or UpdateProgress (Progress) activity.
    /// </summary>
    public class ActivityData
    {
        public string Version { get; set; }

        public double PackageSize { get; set; }

        public int Progress { get; set; }
    }
}
