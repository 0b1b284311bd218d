using System.Collections.Generic;
using System.Text;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace Database.UpdateManagers
{
	/// <summary>
	/// Processing for this 'dummy' update manager will return the records given at construction without making any db changes.
	/// </summary>
	public partial class EventLogUpdater: IDbUpdateManager
	{
		#region Interface properties/getters.

		public ConditionLocations ConditionLocation => ConditionLocations.EventLogUpdater;

		private List<ToolControlSystem.Wcf.WcfEventLog> mRecordedEvents = new List<ToolControlSystem.Wcf.WcfEventLog>();

		#endregion

		/// <summary>
		/// Event logs returned as-is by LogChanges; nothing is written to the database.
		/// </summary>
		List<ToolControlSystem.Wcf.WcfEventLog> mUpdate;

		#region Constructors

		public EventLogUpdater(List<ToolControlSystem.Wcf.WcfEventLog> update)
		{
			mUpdate = update;
		}

		public EventLogUpdater(ToolControlSystem.Wcf.WcfEventLog update)
		{
			mUpdate = new List<ToolControlSystem.Wcf.WcfEventLog> { update };
		}

		#endregion

		#region Interface members - Logging

		public string GetUpdateType()
		{
			return GetType().Name;
		}

		public string GetUpdateInfo()
		{
			if (mUpdate != null)
			{
				StringBuilder updateInfo = new StringBuilder();

				mUpdate.ForEach(l => updateInfo.AppendLine(l.LogInfo()));
				return updateInfo.ToString();
			}

			return "(Empty)";
		}

		public string GetPreviousInfo()
		{
			return "(Empty)";
		}

		public List<ToolControlSystem.Wcf.WcfEventLog> LogChanges(Database.ChangeLogging.LogInfo logInfo)
		{
			return mUpdate;
		}
		#endregion

		#region Interface Members - Update

		//Should not be accessed.
		public List<ToolControlSystem.Wcf.WcfEventLog> RecordedEvents => mRecordedEvents;

		public void ManageUpdate(ChangeLogging.LogInfo logInfo)
		{
			//No Update.
		}

		public List<ValidationError> Validate(ChangeLogging.LogInfo logInfo)
		{
			//Nothing is written, so there is nothing to refuse.
			return new List<ValidationError>();
		}

		#endregion
	}
}
