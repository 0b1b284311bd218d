using Common;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
	/// <summary>
	/// Selector where scanned bar codes can add a tool to the SELECT list and remove a tool from the SELECT list.  This selector uses SELECT and CLEAR buttons.
	/// This is used in flows such as Reorder, Verify, etc...
	///
	/// Step 1: User selects some tools.
	/// Step 2: User uses the selected tools for some reason in another selector.
	/// 
	/// Uses ToolDisplay since some tools may not be in the tool cache.
	/// </summary>
	internal abstract class AbstractLockerHubToolSelectVM : ToolSelectVM<ToolDisplay>
	{
		/// <summary>
		/// Serializes scan handling so two scans arriving together cannot both select from or
		/// inspect the lists at the same moment.
		/// </summary>
		private readonly object mScannerLock;
		private readonly bool mSupportsCompartmentScanToSelect;
		private readonly bool mSupportsTagScanToSelect;

		protected readonly IDeviceInfo mDeviceInfo;
		/// <summary>
		/// Scans select from the list while the selector is open: a compartment scan selects the
		/// tool assigned to it, a tool tag scan selects that tool, each only when supported.
		/// </summary>
		protected AbstractLockerHubToolSelectVM(IDeviceInfo info, string title, IEnumerable<ToolDisplay> notSelectedTools, IEnumerable<ToolDisplay> selectedTools,
			Action<List<ToolDisplay>> acceptCallback, bool selectAllEnabled, bool supportsCompartmentScanToSelect, bool supportsTagScanToSelect,
			int inactivityTimeoutSeconds = 0)
			: base(info, title, GUIStrings.Available, GUIStrings.SelectedItems, GUIStrings.Continue, notSelectedTools, selectedTools, acceptCallback,
				null, selectAllEnabled, false, null, null, false, inactivityTimeoutSeconds)
		{
			mDeviceInfo = info;
			mScannerLock = new object();
			mSupportsCompartmentScanToSelect = supportsCompartmentScanToSelect;
			mSupportsTagScanToSelect = supportsTagScanToSelect;
			Info.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedScanEvent, ThreadOption.BackgroundThread, true);
		}


		protected override void OnFinished()
		{
			// Unsubscribes before the base finish so a scan arriving during or after finishing no
			// longer changes the lists of a closed selector.
			Info.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedScanEvent);
			base.OnFinished();
		}

		protected override bool FinishCommandCanExecute()
		{
			// Finishing needs at least one selected tool; an empty SELECT list keeps Finish
			// disabled even when the base would allow it.
			return SelectedCollection.Count > 0 && base.FinishCommandCanExecute();
		}

		/// <summary>
		/// Called just before a scanned tool is moved to the selected list, only when the tool was
		/// found in the not-selected list.
		/// </summary>
		protected abstract void OnProcessedScanWillSelect();

		public override ICommand EditNotSelectedInstanceCommand => base.SelectCommand;

		public override ICommand EditSelectedInstanceCommand => base.ClearCommand;

		private void OnProcessedScanEvent(UserScanData processedScan)
		{
			// Any scan counts as activity, even one that is rejected or is neither a compartment
			// nor a tool barcode.
			ResetInactivityTimerCommand.Execute(null);
			lock (mScannerLock)
			{
				if (processedScan is BarCodeScanData<WcfCompartment> barCode)
				{
					if (mSupportsCompartmentScanToSelect)
					{
						// A null compartment is ignored silently with no sound.
						ProcessCompartmentScan(barCode.Item);
					}
					else
					{
						Info.EventManager.GetEvent<SoundRequestEvent>()
							.Publish(
								new SoundInfo(SoundFiles.None, GUIStrings.NoTagFound));
					}
				}
				else if (processedScan is BarCodeScanData<ToolDisplay> barToolCode)
				{
					if (mSupportsTagScanToSelect)
						ProcessToolScan(barToolCode.Item);
					else
					{
						Info.EventManager.GetEvent<SoundRequestEvent>()
							.Publish(
								new SoundInfo(SoundFiles.None, GUIStrings.NoTagFound));
					}
				}
			}
		}

		/// <summary>
		/// Processes a compartment that was scanned
		/// </summary>
		/// <param name="compartment"></param>
		protected virtual void ProcessCompartmentScan(WcfCompartment compartment)
		{
			if (compartment != null)
			{
				Log.Write($"Compartment number {compartment.CompartmentNumber} scanned");

				// Only a tool compartment with an assigned tool can select; any other type, or a
				// tool compartment with no tool, falls through to the not-assigned message.
				if (compartment.Type.SupportsToolInventory() && compartment.ToolID != null)
				{
					// True covers both a new selection and an already selected tool, which has
					// already given its own feedback.
					if (SelectToolFromScan(compartment.ToolID.Value))
						return;
					else
					{
						Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.NotFound));
						return;
					}
				}

				Log.Write($"Compartment {compartment.CompartmentNumber} {compartment.Type} has no tool assigned");
				Info.EventManager.GetEvent<SoundRequestEvent>()
					.Publish(new SoundInfo(SoundFiles.None, GUIStrings.ToolNotAssignedToCompartment));
			}
		}

		/// <summary>
		/// Processes a tool that was scanned
		/// </summary>
		/// <param name="tool"></param>
		protected virtual void ProcessToolScan(ToolDisplay tool)
		{
			if (tool != null)
			{
				// The home location is checked first, so a tool from another device is reported as
				// such even if its id appears in the lists.
				if (tool.ToolInfo.DeviceLocationID != mDeviceInfo.DeviceLocation.Id)
					HandleToolWithDifferentDeviceHomeLocationScan(tool);
				else if (!SelectToolFromScan(tool.Id))
					HandleOffListToolScan(tool);
			}
		}

		/// <summary>
		/// Tries to find the correct tool display and adds to the selected list.  When neither
		/// the NotSelectedCollection nor the SelectedCollection has the tool, this will return false.
		/// SelectCommand() has logic to not select if already present within SelectedCollection.
		/// </summary>
		/// <param name="toolIdFromScan"></param>
		/// <returns></returns>
		protected virtual bool SelectToolFromScan(int toolIdFromScan)
		{
			// Only tools in the not-selected list are selected; ids in neither list return false
			// for the caller to report.
			ToolDisplay toolDisplay = NotSelectedCollection.FirstOrDefault(ns => ns.Id == toolIdFromScan);
			if (toolDisplay != null)
			{
				OnProcessedScanWillSelect();
				SelectCommandExecute(toolDisplay);
				return true;
			}

			if (SelectedCollection.Any(t => t.Id == toolIdFromScan))
			{
				Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.AlreadySelected));
				// Returns true so callers treat a repeat scan as handled and do not also play a
				// not-found message.
				return true;
			}

			return false;
		}

		/// <summary>
		/// Tool was scanned and the barcode ID does not exist in Select or NotSelect lists.  Beep an error tone, child may override.
		/// </summary>
		/// <param name="tool"></param>
		protected virtual void HandleOffListToolScan(ToolDisplay tool)
		{
			Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.NotFound));
		}

		/// <summary>
		/// Default behavior is to report that the scanned tool does not belong to this
		/// device and then beep an unfavorable tone.
		/// Children can override this method to behave in accordance with the business logic
		/// of its specific task, flow, or etc...
		/// </summary>
		/// <param name="tool"></param>
		protected virtual void HandleToolWithDifferentDeviceHomeLocationScan(ToolDisplay tool)
		{
			Log.Write(Log.Type.Error, "Tool does not belong to this device");
			Info.EventManager.GetEvent<SoundRequestEvent>()
				.Publish(new SoundInfo(SoundFiles.None, "Tool not assigned to this device"));
		}
	}
}
