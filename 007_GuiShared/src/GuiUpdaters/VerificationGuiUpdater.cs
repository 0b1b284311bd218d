/*
 * Saves one verification through the shared GUI updater steps and can also upload a new image for
 * it from a local file path. VerificationUpdater, called with false, writes it locally,
 * VerificationUpdate sends it to the service, and VerificationUpdateEvent publishes the
 * verification Id.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using GuiShared.FileManagement;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class VerificationGuiUpdater : AbstractGuiUpdater
    {
        private readonly string mNewImageFilePath;
        public WcfVerificationUpdate Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.VerificationGuiUpdater;

        public VerificationGuiUpdater(WcfVerificationUpdate update, string newImageFilePath = null)
        {
            Update = update;
            mNewImageFilePath = newImageFilePath;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new VerificationUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<VerificationUpdateEvent>().Publish(Update.Verification.Id);
        }
        
        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            //if this is a new verification, we just submit it directly, the service will assign an id, which we need to then
            //push the file after the fact, this is fine.
            bool isNew = Update.Verification.Id == -1;
            // An existing verification already has its id, so its image is pushed before the
            // record is sent.
            if (!isNew && !string.IsNullOrWhiteSpace(mNewImageFilePath))
                new ImagePusher(Update.Verification, mNewImageFilePath, info).Push();

            Update = info.ServiceInterface.VerificationUpdate(Update);
            // A new verification (Id -1) needs the id the service returns, so its image goes up
            // afterwards using the replaced Update. A failed push is routed through
            // ErrorHandlerFactory with a display overlay handler.
            if (isNew && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                info.ErrorHandlerFactory.Invoke(() =>
                {
                    new ImagePusher(Update.Verification, mNewImageFilePath, info).Push();
                }, ConditionLocations.VerificationGuiUpdater_ImagePusher, handlerTypeOverride: HandlerType.DisplayOverlay);
            }
        }
    }
}
