/*
 * Runs a tool load as a compartment edit process with two extra first steps: picking the tool when
 * none was given, then passing that tool to the address selector. The constructor hands the base a
 * ToolLoadAddressSelector built from the possibly null tool. UpdateTargetToolSelection later
 * writes the real choice into it. Each step runs as a background task and moves on with NextTask,
 * and a missing pick ends the process as cancelled.
 */
using System.Collections.Generic;
using Database;
using Database.DisplayClasses;
using ToolControlDevice.Hardware.Compartments;
using ToolControlDevice.Hardware.LockerHub.CompartmentEdit;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Tools
{
	public partial class ToolLoadProcessVM : CompartmentEditProcessVM
	{
		/// <param name="inventoryToLoad">The tool to load; null lets the user pick it first.</param>
		public ToolLoadProcessVM(IDeviceInfo info, System.Action<object> callback, ToolDisplay inventoryToLoad, ToolDisplayCache toolDisplayCache)
			: base(info, toolDisplayCache, callback, null, true, new ToolLoadAddressSelector(info, inventoryToLoad), new CompartmentOperationSelectorToolLoad(info))
		{
			// A non-null value here makes MakeTargetToolSelection skip the user pick.
			mNewInventory = inventoryToLoad;
		}

		/// <summary>
		/// The base steps run only after both inserted steps, so the selector knows the tool before
		/// any compartment is chosen. Order: pick tool, update selector, then base tasks.
		/// </summary>
		protected override List<System.Action> MakeTaskList ()
		{
			var myTaskList = base.MakeTaskList();
			// move these to our list (first)
			myTaskList.Insert(0,MakeTargetToolSelection);
			myTaskList.Insert(1,UpdateTargetToolSelection);

			return myTaskList;
		}
     
		private void MakeTargetToolSelection()
		{
			// Exceptions from the background task go to GeneralTaskLaunchErrorHandler, as in the
			// other steps.
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolLoadProcess_MakeTargetSelection, mInfo,
			                                              () =>
				                                              {
					                                              // On the pick path, base.SelectNewInventoryContents
					                                              // is called and not the override, because the
					                                              // override reads mNewInventory.Id, and that is null
					                                              // at this point.
					                                              if (mNewInventory != null)
					                                              {
						                                              // we already have a tool, no user pick needed
						                                              NextTask(null,true);
					                                              }
					                                              else
					                                              {
						                                              // signal other methods this is indeed a load process
						                                              mNewInventoryBeingLoaded = true;
						                                              // gets vortex or flexhub list
						                                              base.SelectNewInventoryContents();
					                                              }
				                                              },
			                                              GeneralTaskLaunchErrorHandler);
		}

		/// <summary>
		/// The cast only holds because the constructor passed a ToolLoadAddressSelector to the base
		/// as the address selector.
		/// </summary>
		private void UpdateTargetToolSelection()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolLoadProcess_UpdateCompartmentSelection, mInfo,
			                                              () =>
				                                              {
					                                              ((ToolLoadAddressSelector)mCompartmentAddressSelector).UpdateTargetTool(mNewInventory);
					                                              NextTask(null,true);
				                                              },
			                                              GeneralTaskLaunchErrorHandler);
		}

		/// <summary>
		/// When the user picks no tool, the next task is given ProcessCancelled, which ends the
		/// load.
		/// </summary>
		protected override void HandleNoInventorySelection ()
		{
			NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled,ConditionLocations.ToolLoadProcess_NoNewInventoryWasSelected),true);
		}

		/// <summary>
		/// Replaces the chosen tool with the full record read by its primary key. This needs
		/// mNewInventory to be set first.
		/// </summary>
		protected override void SelectNewInventoryContents ()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.NoConditionLoc, mInfo,
			                                              () =>
				                                              {
					                                              // The connection closes before NextTask, so later
					                                              // steps run without it.
					                                              using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
					                                              {
						                                              conn.Open();
						                                              var tool = new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(mNewInventory.Id);
						                                              // need to fill in some other fields
						                                              mNewInventory=tool;
					                                              }

					                                              NextTask(null,true);
				                                              },
			                                              GeneralTaskLaunchErrorHandler);
		}

	}
}
