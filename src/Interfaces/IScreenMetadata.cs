/*
 * Declares screen metadata exposing a screen type, which is either main or overlay.
 */
using System.Linq.Expressions;

namespace IXVEVO.CSI.InstanceUpdateExtension.Interfaces
{
    public interface IScreenMetadata
    {
        ScreenType TypeofExtension { get; }
    }

    public enum ScreenType{
        InstanceUpdateExtensionMain,
        InstanceUpdateExtensionOverlay
    }
}
