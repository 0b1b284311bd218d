/*
 * Removes tool statuses whose data carries an expiry once DateApplied plus ExpiresAfterMinutes has
 * been reached. The refresh timer is asked to retry only while some expiring status has not yet
 * expired, and a user time change starts a pass only in that case.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.Tools
{
	public class StatusExpirationMonitor : AbstractToolStatusMonitor
	{
		private bool mStatusExpirationPending;

		public StatusExpirationMonitor(IDeviceInfoBase info) : base(info)
		{
		}

		protected override ValueTuple<List<WcfToolStatusUpdate>, bool> UpdateStatusChangesSpecific(DbConnection dbConnection)
		{
			var updateList = new List<WcfToolStatusUpdate>();

			var hasDataStatuses = new WcfToolStatusGetter(dbConnection).FilterByDataExists().Where(ts => ts.Data.ExpiresAfterMinutes != null).ToList();
			foreach (var toolStatus in hasDataStatuses)
			{
				// E.g. a status applied at 10:00 UTC with 30 minutes expires at 10:30, so a pass
				// at 10:30 or later removes it.
				if (toolStatus.DateApplied.AddMinutes(toolStatus.Data.ExpiresAfterMinutes.Value) <= DateTime.UtcNow)
				{
					updateList.Add(new WcfToolStatusUpdate(toolStatus, null, StatusLogReasons.Normal, true));
				}
			}
			// E.g. 3 expiring statuses with 1 expired leaves 2 still pending, so this is true and
			// a retry is scheduled; with none left it is false and the timer stays off.
			mStatusExpirationPending = hasDataStatuses.Count > updateList.Count;

			return new ValueTuple<List<WcfToolStatusUpdate>, bool>(updateList, mStatusExpirationPending);
		}

		protected override void OnUserTimeChangedEvent(object arg1)
		{
			if(mStatusExpirationPending)
				base.OnUserTimeChangedEvent(null);//clear arg, separate functions already unique on name
		}
	}
}
