/*
 * Saves one employee change, optionally with a new image file, either locally through
 * EmployeeUpdater or to the service. On the service path the image upload is ordered around the
 * save: for an existing employee the image goes first, and for a new one it goes after the service
 * returns the saved record. The public Update property is replaced by the service's result, so
 * callers can read it afterwards.
 */
using Common;
using Common.EventAggregator;
using Database.UpdateManagers;
using static GuiShared.Events;
using GuiShared.FileManagement;
using System.Linq;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class EmployeeGuiUpdater : AbstractGuiUpdater
    {
        private readonly string mNewImageFilePath;

        public WcfEmployeeUpdate Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.EmployeeGuiUpdater;

        public EmployeeGuiUpdater(WcfEmployeeUpdate update, string newImageFilePath = null)
        {
            Update = update;
            mNewImageFilePath = newImageFilePath;
        }
        
        protected override IDbUpdateManager GetUpdater()
        {
            return new EmployeeUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<EmployeeUpdateEvent>().Publish(Update.Employee.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // An Id of -1 marks an employee not yet saved. It is tested before the service call
            // because Update is replaced afterwards.
            bool isNewEmployee = Update.Employee.Id == -1;
            if (!isNewEmployee && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                new ImagePusher(Update.Employee, mNewImageFilePath, info).Push();   //Update the image first so we can delete it before uploading
            }
            // FirstOrDefault yields null if the service returns an empty list.
            Update = info.ServiceInterface.EmployeeUpdates(new System.Collections.Generic.List<WcfEmployeeUpdate>() { Update }).FirstOrDefault();

            if (isNewEmployee && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                // For a new employee, the image is pushed against the employee the service
                // returned. The push runs inside ErrorHandlerFactory under its own condition
                // location with an overlay handler, apart from the main save.
                info.ErrorHandlerFactory.Invoke(() =>
                {
                    new ImagePusher(Update.Employee, mNewImageFilePath, info).Push();
                }, ConditionLocations.EmployeeNewImageUpload, HandlerType.DisplayOverlay);
            }
        }
    }
}
