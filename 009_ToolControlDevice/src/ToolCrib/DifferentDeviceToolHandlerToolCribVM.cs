/*
 * Handles a tool issued from another device at a tool crib by chaining background tasks, each run
 * through ThreadHelper.BackgroundTaskWithDisplayHandler with OnFinished as its second callback.
 * The chain picks a home sublocation, transfers responsibility for the tool there, and then asks
 * whether to return it to the crib. Returning the tool commits a crib transaction. mUnsavedChanges
 * turns true when the transfer is launched and is cleared only when that commit completes, and
 * AreThereUnsavedChanges reports it to the crib screen.
 */
using Common.EventAggregator.Events;
using Database;
using Database.Update;
using System;
using Common;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.Locations;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI.ToolCrib;
using Database.DisplayClasses;
using ToolControlSystem.Interfaces;

namespace ToolControlDevice.ToolCrib
{
	public class DifferentDeviceToolHandlerToolCribVM : DifferentDeviceToolHandlerVM, IToolCribScreenManager
	{
		
		private bool mUnsavedChanges;

		public DifferentDeviceToolHandlerToolCribVM(ToolDisplay tool, IDeviceInfo deviceInfo, Action<OverlayFinishTypes> closedCallback, string toolTransferButtonLabel = null) : base(tool, deviceInfo, closedCallback, toolTransferButtonLabel)
		{
		}

		/// <summary>
		/// Replaces the base transfer with the sublocation prompt that starts the chain.
		/// </summary>
		protected override void LaunchTransferProcess()
		{
			SubLocationSelectPrompt();
		}

		private void SubLocationSelectPrompt()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.BackgroundHandler_SubLocationSelect, mDeviceInfo,
				() =>{
					List<LocationTreeDisplay> locationsList;
						// The connection is disposed before any overlay opens, so it is held only
						// for the query.
						using (var con = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
						{
							con.Open();
							var toolHomeTreeDb = new LocationTreeDb(con);
							locationsList = toolHomeTreeDb.GetLocationTreeDisplay(mDeviceInfo.DeviceLocation.Id);
						}
						// With exactly one location, that location is chosen without showing the
						// picker.
						if (locationsList.Count > 1){
							new LocationTreePickerOverlayVM(Info, Permissions.ToolHomeLocationConfig, GUIStrings.SelectHomeLocation, locationsList, mDeviceInfo.DeviceLocation.Id, OnToolHomeLocationSelected).Launch();
						} else {
							OnToolHomeLocationSelected(locationsList[0]);
						}
				},
				OnFinished
				);
		}

		private void OnToolHomeLocationSelected(LocationTreeDisplay homeLocation)
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.BackgroundHandler_ToolTransferProcess, mDeviceInfo,
				() => {
			
					// A null location ends the flow without a transfer and leaves the flag
					// unchanged.
					if (homeLocation == null) {
						OnFinished();
					} else {
						// Set before launching, so the flag stays true after a failed transfer or
						// when the tools are left issued.
						mUnsavedChanges = true;
						// Moves this single tool from its current device location to the chosen
						// home location on behalf of the current employee.
						new ToolResponsibilityTransferVM(Info, 
							new List<int> {mTool.Id},
							mTool.ToolInfo.DeviceLocationID,
							homeLocation.Id,
							mDeviceInfo.CurrentEmployee.Id, mDeviceInfo.UserDefinedFieldCache,
							s => Log.Write(s),
							OnTransferComplete).Launch();
					}},
				OnFinished
				);
		}

		private void OnTransferComplete(ToolControlException result) 
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.BackgroundHandler_ToolTransferProcess, mDeviceInfo,
				() => {
					if (result != null) {
						new ErrorMessageOverlayVM(result, mDeviceInfo, OnFinished).Launch();
					} else {
						// A true answer returns the tool to the crib; false leaves it issued and
						// finishes.
						new DialogOverlayVM(GUIStrings.SelectOptionPrompt, mDeviceInfo,
								(r) =>
								{
									if (r) 
									{
										ReturnTool();
									} 
									else 
									{
										OnFinished();
									}
								},
								GUIStrings.ReturnToolsToCrib,
								GUIStrings.LeaveToolsIssued)
								.Launch();
					}
				},
				OnFinished);
		}

		private void ReturnTool()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.BackgroundHandler_TransferBackToCrib, mDeviceInfo,
				() => {
					// Reloads the employee's tools at this location and swaps mTool for the fresh
					// object with the same Id, so the return and the commit work on the current
					// list.
					var toolResponsibilityVM = new DelayedCommitToolDisplayListVM(mDeviceInfo, mDeviceInfo.CurrentEmployee, mDeviceInfo.DeviceLocation.Id);
					var allTools = toolResponsibilityVM.Tools.ToList();
					mTool = allTools.FirstOrDefault(t => t.Id == mTool.Id);
					if(mTool == null)
					{
						throw new ToolControlException(new ConditionInfo(ConditionCodes.UnknownTool, ConditionLocations.BackgroundHandler_TransferBackToCrib));
					}
					// Child tools are adjusted after the parent changes, and then all loaded tools
					// are committed with an empty second list.
					mTool.Return();
					toolResponsibilityVM.HandleChildrenWhenParentChanges(mTool);
					new ToolCribTransactionCommitProcess(allTools.ToList(), new List<IToolDisplay>(), mDeviceInfo, mDeviceInfo.DeviceLocation.Id, mDeviceInfo.CurrentEmployee, mDeviceInfo.DeviceConfig, null, null).Start(OnTransactionProcessCompleted, OverlayFinishTypes.Continue);
				},
				OnFinished);
		}

		private void OnTransactionProcessCompleted(CommitProcessResults results) 
		{
			mUnsavedChanges = false;
			OnFinished();
		}

		public bool AreThereUnsavedChanges()
		{
			return mUnsavedChanges;
		}

		public string Instructions => ""; 

		public bool IsSelected { get; set; }
	}
}
