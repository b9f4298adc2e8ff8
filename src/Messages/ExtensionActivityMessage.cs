namespace IXVEVO.CSI.InstanceUpdateExtension.Messages
{
    /// <summary>
    /// Published on the event aggregator by the tab and its screens: what happened, with its data.
    /// </summary>
    public class ExtensionActivityMessage
    {
        public ExtensionActivity CurrentExtensionActivity { get; set; }

        public ActivityData CurrentActivityData { get; set; }
    }
}
