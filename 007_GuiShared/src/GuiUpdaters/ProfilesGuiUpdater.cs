/*
 * Carries one profile through the shared GUI updater steps. A ProfileUpdater applies it to the
 * local database, the service receives it through ProfileUpdate, and ProfileUpdateEvent announces
 * its Id to listeners.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class ProfilesGuiUpdater : AbstractGuiUpdater
    {
        private WcfProfile mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ProfilesGuiUpdater;

        public ProfilesGuiUpdater(WcfProfile update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ProfileUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ProfileUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The field is replaced with the service's result, so FireEvents, if run afterwards,
            // publishes the Id the service returned.
            mUpdate = info.ServiceInterface.ProfileUpdate(mUpdate);
        }
    }
}
