/*
 * Carries one profile-granting update through the shared GUI updater steps. GetUpdater wraps it in
 * a ProfilesGrantingUpdater for the local database, InternalUpdateToService sends it to the
 * service, and FireEvents publishes its profile id on ProfilesGrantingUpdateEvent.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class ProfilesGrantingGuiUpdater : AbstractGuiUpdater
    {
        private WcfProfilesGrantingUpdate mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ProfilesGrantingGuiUpdater;

        public ProfilesGrantingGuiUpdater(WcfProfilesGrantingUpdate update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ProfilesGrantingUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ProfilesGrantingUpdateEvent>().Publish(mUpdate.ProfileId);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The service's returned update replaces the local copy, so later reads such as the
            // published ProfileId come from the returned object.
            mUpdate = info.ServiceInterface.ProfilesGrantingUpdate(mUpdate);
        }
    }
}
