using System.ComponentModel.Composition;
using Caliburn.Micro;
using IXVEVO.CSI.Contracts;
using IXVEVO.CSI.InstanceUpdateExtension.Messages;

namespace IXVEVO.CSI.InstanceUpdateExtension.ViewModels
{
    /// <summary>
    /// A screen of the tab: its DisplayName is its class name, which the tab looks it up by, and each
    /// of its actions publishes one ExtensionActivityMessage that the tab handles.
    /// </summary>
    public abstract class ExtensionScreenViewModel : Screen, IExtensionScreen
    {
        #region Constructor
        protected ExtensionScreenViewModel()
        {
            DisplayName = GetType().Name;
        }
        #endregion

        #region Event Handler Actions

        protected void Publish(ExtensionActivity activity)
        {
            m_eventAggregator.PublishOnCurrentThreadAsync(new ExtensionActivityMessage { CurrentExtensionActivity = activity });
        }

        #endregion

        #region MEF Imports

        [Import]
        protected IEventAggregator m_eventAggregator;

        #endregion
    }
}
