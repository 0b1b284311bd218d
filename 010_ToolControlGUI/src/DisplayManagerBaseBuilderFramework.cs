using Common.EventAggregator;
using GuiShared;
using GuiShared.ServiceInterface;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;

namespace ToolControlGUI
{
    /// <summary>
    /// Builds the WPF implementations of the display manager's services: events dispatched on the
    /// WPF dispatcher, error handling through overlays, AdvancedCommands and range collections.
    /// </summary>
    public class DisplayManagerBaseBuilderFramework : IDisplayManagerBaseBuilder
    {
        public IEventAggregator CreateEventAggregator()
        {
            return new EventAggregator(new DispatcherWindowsFramework());
        }

        public IErrorHandlerFactory CreateErrorHandlerFactory(IDisplayManagerBase target)
        {
            return new ErrorHandlerFactory(target, action => ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(action),
                ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync);
        }

        public ICommandFactory CreateCommandFactory(IErrorHandlerFactory errorHandlerFactory)
        {
            return new AdvancedCommandFactory(errorHandlerFactory);
        }

        public IObservableCollectionFactory CreateObservableCollectionFactory()
        {
            return new ObservableCollectionRangeFactory();
        }

        public ServiceOperationWrapper CreateServiceOperationWrapper(IDisplayManagerBase target)
        {
            return new ServiceOperationWrapperFramework(target);
        }

        /// <summary>
        /// Nothing to set up: property changes are raised on the changing thread and WPF bindings
        /// marshal them to the UI thread themselves.
        /// </summary>
        public void SetupNotifyPropertyChangedBase()
        {
        }

        /// <summary>
        /// Plays the sounds requested on the target's events.
        /// </summary>
        public ISoundManager CreateSoundManager(IDisplayManagerBase target)
        {
            return new SoundManager(target.EventManager);
        }
    }
}
