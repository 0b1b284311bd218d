/*
 * Creates the parts a display manager needs: event aggregator, error handler factory, observable
 * collection factory, service wrapper and sound manager. The command factory takes the error
 * handler factory as input, so that factory must be created first.
 */
using Common.EventAggregator;
using ToolControlSystem;

namespace GuiShared
{
    public interface IDisplayManagerBaseBuilder
    {
        IEventAggregator CreateEventAggregator();

        IErrorHandlerFactory CreateErrorHandlerFactory(IDisplayManagerBase target);
        ICommandFactory CreateCommandFactory(IErrorHandlerFactory errorHandlerFactory);
        IObservableCollectionFactory CreateObservableCollectionFactory();
        ServiceInterface.ServiceOperationWrapper CreateServiceOperationWrapper(IDisplayManagerBase target);

        void SetupNotifyPropertyChangedBase();
        ISoundManager CreateSoundManager(IDisplayManagerBase target);
    }
}
