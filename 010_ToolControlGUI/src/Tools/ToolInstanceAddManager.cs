/*
 * Walks the user through adding new instances of one master tool: pick a home location, enter a
 * quantity, then create that many new tool displays and save them as a single batch. The
 * constructor starts the chain, and each later step runs as a callback of the previous overlay. A
 * null at any step ends the chain with a log line. When the current location is a valid tool home
 * that has no children, the picker is skipped and the current location is used directly.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database;
using Database.Update;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
	public class ToolInstanceAddManager
	{
		private readonly IDisplayManagerInfo mInfo;
		private readonly int mMasterToolId;
		private readonly int? mLocalLocationId;

        public ToolInstanceAddManager(IDisplayManagerInfo info, int masterToolId, int initialSelectionHomeLocationId,
		    int? localLocationId)
		{
			mInfo = info;
			mMasterToolId = masterToolId;
			mLocalLocationId = localLocationId;
			// This defaults to true, so a current location that is not a valid tool home always
			// shows the picker.
			bool isParentLocation = true;

            if (info.CurrentLocation.LocationType.IsValidToolHome())
			{
				using (DbConnection cn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
				{
					cn.Open();
					isParentLocation = new LocationTreeDb(cn).IsAParent(info.CurrentLocation.Id);
				}
			}

			// The picker's callback passes null when no tree was picked, which ends the chain at
			// the next step.
			if (isParentLocation)
                new ToolHomeLocationPickerOverlayVM(mInfo, initialSelectionHomeLocationId, tree => OnNewInstanceHomeLocationPicked(tree?.Id), info.CurrentLocation.Id).Launch();
			else
                OnNewInstanceHomeLocationPicked(info.CurrentLocation.Id);
		}

		/// <summary>
		/// Called after the ToolHomeLocationPickerVM has been exited and the users selection has been validated against the Current Location.Id
		/// </summary>
		/// <param name="selectedLocationId">Users selection.  Null if cancelled</param>
		private void OnNewInstanceHomeLocationPicked(int? selectedLocationId)
		{
			// A null id means the location picker was cancelled.
			if (!selectedLocationId.HasValue)
            {
                Log.Write("User cancelled");
				return;
            }

            // The quantity prompt starts at "1" and accepts at most 10 characters; its callback
            // comes from the error handler factory under the same condition location that the
            // validation errors below use.
            new TextGetterVM(mInfo,
                    mInfo.ErrorHandlerFactory.Get<string>(x => OnNumberOfNewInstancesEntered(x, selectedLocationId.Value), ConditionLocations.ToolInstanceAddManager_Execute),
                    $"# {GUIStrings.Instances}", initialValue:  "1", maxTextLength: 10) { };
		}

		/// <summary>
		/// Called when the user enters a vaild quantity to add
		/// </summary>
		private void OnNumberOfNewInstancesEntered(string textEntered, int homeLocationId)
		{
			if (textEntered == null)
			{
				Log.Write("User Cancelled");
				return;
			}

			int qtyToAdd;
			// Text such as "abc" or "1.5" fails int.TryParse and is reported as InvalidFormat.
			if (!int.TryParse(textEntered, out qtyToAdd))
			{
				throw new ToolControlValidationException(ConditionLocations.ToolInstanceAddManager_Execute,
					new List<ValidationError>
					{
						new ValidationError(-1, ValidationErrorTypes.InvalidFormat, FieldTypes.NumberOfInstances,
							textEntered)
					});
			}
            
            // The accepted range is 1 to 100 inclusive: for example, "0" fails here, and "101"
            // fails at the next check.
            if (qtyToAdd <= 0)
            {
                throw new ToolControlValidationException(ConditionLocations.ToolInstanceAddManager_Execute,
                    new List<ValidationError>
                    {
                        new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.NumberOfInstances, textEntered, $"{textEntered} <= 0")
                    });
            }

            if (qtyToAdd > 100)
            {
                throw new ToolControlValidationException(ConditionLocations.ToolInstanceAddManager_Execute,
                    new List<ValidationError>
                    {
                        new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.NumberOfInstances, textEntered, $"{textEntered} > 100")
                    });
            }

		    // One timestamp is shared by every update, so the whole batch records the same time.
		    var currentTime = DateTime.UtcNow;
            // Each instance is created separately and turned into an update, so n is the number of
            // creations; the factory's out value is discarded.
            var updates = Enumerable.Range(0, qtyToAdd).Select(k => ToolDisplayFactory.CreateNewToolDisplay(mInfo.DbConnectionString, mMasterToolId, homeLocationId, mInfo.UserDefinedFieldCache, out _).WcfUpdate(currentTime, mInfo.CurrentEmployee)).ToList();
		    // updates[0] exists because qtyToAdd is at least 1, and that first update's device
		    // location is passed on for the whole batch together with mLocalLocationId.
		    ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, updates, updates[0].ToolChange.DeviceLocationID, mLocalLocationId);
		}
	}
}
