/*
 * Carries one AdminPreferences value through the GUI updater pipeline. ManageUpdate first keeps
 * the preferences currently on file as the previous value, then overwrites the file with the
 * update and publishes it as an AdminPreferencesUpdateEvent. The log-info methods describe those
 * two values. The printer-only constructor starts from the stored preferences and swaps in just
 * the printer list, so every other setting is written back unchanged.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using Database.ChangeLogging;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.Printers;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.AdminClient
{
	public class AdminPreferencesGuiUpdater : IGuiUpdaterManager, IGuiUpdaterManager<IDisplayManagerBase>
	{
		private AdminPreferences mUpdate;
		private AdminPreferences mPrevious;

		public AdminPreferencesGuiUpdater(AdminPreferences update)
		{
			mUpdate = update;
		}
		public AdminPreferencesGuiUpdater(List<PrinterConfig> printers)
			: this(GetPrinterOnlyUpdate(printers))
		{
			Log.Write("Printers only update requested");
		}

		private static AdminPreferences GetPrinterOnlyUpdate(List<PrinterConfig> printers)
		{
			// Loads with the locator's restore flag set, so this works even before a preferences
			// file has been saved; only Printers is replaced.
			var result = AdminPreferencesFileHelper.GetFromFile();
			result.Printers = printers;
			return result;
		}

		public ConditionLocations ConditionLocation => ConditionLocations.AdminPreferencesGuiUpdate;
		public string GetPreviousInfo()
		{
			return mPrevious?.LogInfo();
		}
		public string GetUpdateInfo()
		{
			return mUpdate?.LogInfo();
		}
		public string GetUpdateType()
		{
			return nameof(AdminPreferencesGuiUpdater);
		}
		public void ManageUpdate(LogInfo logInfo, Common.EventAggregator.IEventAggregator eventAggregator, bool saveEventLogs = false)
		{
			// The snapshot is taken at most once per instance. A failed load is logged and
			// swallowed, which leaves mPrevious null: the save below still runs, and
			// GetPreviousInfo returns null.
			if (mPrevious == null)
			{
				try
				{
					mPrevious = AdminPreferencesFileHelper.GetFromFile();
				}
				catch
				{
					Log.Write(Log.Type.Error, "Failed to load previous admin preferences");
				}
			}
			// Runs after the snapshot, so mPrevious holds the file as it was before this write.
			AdminPreferencesFileHelper.SaveToFile(mUpdate);
			// With no aggregator, only the file is written and no event is raised.
			eventAggregator?.GetEvent<AdminPreferencesUpdateEvent>().Publish(mUpdate);
		}
		public void SendUpdateToService(IDisplayManagerBase info)
		{
		}
		public List<ValidationError> Validate(LogInfo logInfo)
		{
			return new List<ValidationError>();
		}
		public void ValidateUpdate(IDisplayManagerBase info)
		{
		}
		public void ValidateUpdate(DbConnectionStringBuilder dbConnectionString)
		{
		}
	}
}
