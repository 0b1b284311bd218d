/*
 * Sends a batch of personal tools to the service as an update or a delete, depending on the flag
 * given at construction. Only the service path works here, since event firing and the database
 * updater both throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Common.EventAggregator;
using Database;
using GuiShared;
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.PersonalTools
{
    public class PersonalToolGuiUpdater : AbstractGuiUpdater
    {
        private bool mIsDeleting;

        /// <summary>
        /// Holds the tools to send and, after the service call, the list the service returns in
        /// their place.
        /// </summary>
        public List<WcfPersonalTool> Update { get; private set; }

        public override ConditionLocations ConditionLocation => ConditionLocations.DbUpdateLaunch_PersonalToolUpdate;

        public PersonalToolGuiUpdater(List<WcfPersonalTool> update, bool isDeleting)
        {
            Update = update;
            mIsDeleting = isDeleting;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            throw new NotSupportedException();
        }

        protected override IDbUpdateManager GetUpdater()
        {
            throw new NotSupportedException();
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            Update = info.ServiceInterface.PersonalToolUpdate(Update, mIsDeleting, GetDeviceLoggedInEmployeeIdOverride(info));
        }
    }
}
