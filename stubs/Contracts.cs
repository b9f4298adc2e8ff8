// Stand-in for the shell's contracts assembly (IXVEVO.CSI.Contracts): the types that the extension
// compiles against, with only the members that it uses.
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;

namespace IXVEVO.CSI.Contracts
{
    /// <summary>A shell extension: the shell conducts it as one of its screens.</summary>
    public interface IExtension : IScreen
    {
    }

    /// <summary>A screen that an extension conducts.</summary>
    public interface IExtensionScreen : IScreen
    {
    }

    public enum ExtensionType
    {
        Tab
    }

    /// <summary>MEF metadata view of an extension's export.</summary>
    public interface IExtensionMetadata
    {
        ExtensionType TypeofExtension { get; }
        bool IsEnabled { get; }
        int Priority { get; }
        int Order { get; }
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public class UIShellExtensionAttribute : Attribute, IExtensionMetadata
    {
        public ExtensionType TypeofExtension { get; set; }
        public bool IsEnabled { get; set; }
        public int Priority { get; set; }
        public int Order { get; set; }
    }
}

namespace IXVEVO.CSI.Contracts.Messages
{
    public enum State
    {
        CloseApplication,
        ExtensionBusy,
        ExtensionIdle
    }

    /// <summary>Tells the shell what state an extension is in.</summary>
    public class ExtensionStateMessage
    {
        public State CurrentState { get; set; }
        public string Sender { get; set; }
        public object ViewType { get; set; }
        public bool IsDisabled { get; set; }
    }
}
