using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Database;
using Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using static GuiShared.Events;
using System.ComponentModel;

namespace ToolControlGUI.Tools
{
	/// <summary>
	/// Edit overlay for an issued tool. Saves go through ToolChangeVM's updater, and the overlay
	/// reloads when live tool or catalogue updates arrive from other stations.
	/// </summary>
	public class CommitToolOverlayVM : AbstractToolOverlayVM
	{
		/// <summary>
		/// Set while a save is in flight, so that a reload triggered by that save does not report
		/// unsaved changes. Every load clears it.
		/// </summary>
		private bool mUpdatePending;
		private readonly object mLoadFromToolIdLock = new object();
		public CommitToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, ICollectionView toolView, bool statusEditOnly = false,
			bool initiallySelectStatusTab = false, ToolChangeVM toolChangeVM = null)
			: this(info, sessionEmployee, statusEditOnly, initiallySelectStatusTab, true, toolChangeVM)
		{
			mToolCollectionView = toolView;
			// This always loads something: an entry that is not a ToolDisplay maps to id -1, and a
			// missing row closes the overlay.
			ChangeSelectedTool(mToolCollectionView.CurrentItem);
		}
		public CommitToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, int? toolId = null, bool statusEditOnly = false,
			bool initiallySelectStatusTab = false, ToolChangeVM toolChangeVM = null)
			: this(info, sessionEmployee, statusEditOnly, initiallySelectStatusTab, false, toolChangeVM)
		{
			// -1 is treated here as "no tool", the same sentinel that GetIdFromCollectionObject
			// returns.
			if (toolId != null && toolId != -1)
			{
				LoadFromToolId(toolId.Value);
			}
		}

		private CommitToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, bool statusEditOnly, bool initiallySelectStatusTab, bool supportsNavigation, ToolChangeVM toolChangeVM)
			: base(info, supportsNavigation, true, statusEditOnly, true)
		{
			// Handlers run on background threads. Strong references keep them alive, so OnFinished
			// has to unsubscribe or the overlay will keep receiving events.
			Info.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdate, threadOption: Common.EventAggregator.Events.ThreadOption.BackgroundThread, keepSubscriberReferenceAlive: true);

			Info.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdate, threadOption: Common.EventAggregator.Events.ThreadOption.BackgroundThread, keepSubscriberReferenceAlive: true);
			ToolChangeVM = toolChangeVM ?? new ToolChangeVM(info, sessionEmployee, true, true, statusEditOnly, initiallySelectStatusTab);
		}

		protected override void OnFinished()
		{
			Info.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdate);
			Info.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdate);
			base.OnFinished();
		}

		protected override void ChangeSelectedTool(object collectionCurrentSelection)
		{
			LoadFromToolId(GetIdFromCollectionObject(collectionCurrentSelection));
		}

		private int GetIdFromCollectionObject(object collectionCurrentSelection)
		{
			ToolDisplay tool = collectionCurrentSelection as ToolDisplay;
			if (tool != null)
			{
				return tool.Id;
			}

			return -1;
		}

		protected void LoadFromToolId(int toolId)
		{
			// This lock serializes loads coming from the UI with reloads driven by events. Monitor
			// locks are reentrant, so OnToolUpdate can call this method while it already holds the
			// lock.
			lock (mLoadFromToolIdLock)
			{
				mUpdatePending = false;

				ToolDisplay selectedToolDisplay;
				using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
				{
					connection.Open();
					selectedToolDisplay = new ToolDisplayGetter(connection, Info.UserDefinedFieldCache).GetByPrimaryKey(toolId);
				}

				// A missing row closes the overlay instead of throwing.
				if (selectedToolDisplay == null)
				{
					Log.Write("Tool id not in database, assuming service sync remapped id.  Closing window.");
					OnFinished();
					return;
				}

				// A device station may only edit tools at its own location. The exception is
				// suppressed when this client itself asked for the transfer.
				if (Info.GuiType.IsDevice() && selectedToolDisplay.ToolInfo.DeviceLocationID != Info.EventInfo.DeviceLocationId)
				{
					HardCancel(OverlayFinishTypes.UserCancel);

					// If the tool transferred event was already posted, then we don't need to throw this exception
					if (ToolChangeVM?.ToolResponsibilityTransferRequested != true)
					{
						// Throw something here to display a message since we are reassigning the tool we are currently editing.
						throw new ToolControlException(
							new ConditionInfo(ConditionCodes.ProtocolError, ConditionLocations.CommitToolHotkeyCommand_GetTool, GUIStrings.ToolTransferredToAnotherDevice));
					}
				}

				SelectedToolChanged(selectedToolDisplay);
			}
			// Runs outside the lock, so command state refreshes after every load that is not
			// aborted.
			Info.CommandFactory.RefreshCommandCanExecute();
		}

		protected override void CleanupSelectedTool()
		{
			base.CleanupSelectedTool();
			ToolChangeVM.SelectedToolDisplay?.Dispose();
		}

		public override bool IsChanged
		{
			get
			{
				// If we are updating and just did get a rejection the user should
				// not have to be alerted that they need to save.
				if (mUpdatePending)
				{
					return false;
				}

				return base.IsChanged;
			}
		}

		protected override bool SaveChangesCommandExecute()
		{
			// This class is special in that the data must be saved through WCF not regular DB Access.
			return ExceptionHelper.ExceptionDisplayHandler<bool?>(ConditionLocations.CommitToolHotkeyVM_SaveChangesCommandExecute, Info, () =>
			{
				SaveChangesWrapped();
				return true;
			}) ?? false;
		}

		protected virtual void SaveChangesWrapped()
		{
			// Set before the update is sent, because the resulting ToolUpdateEvent may arrive
			// before ExecuteChangeUpdater returns. It is cleared again only when the update fails.
			mUpdatePending = true;
			try
			{
				this.ToolChangeVM.ExecuteChangeUpdater(ToolChangeVM.SelectedToolDisplay.WcfUpdate(
					DateTime.UtcNow, this.Info.CurrentEmployee));
			}
			catch
			{
				mUpdatePending = false;
				throw;
			}
		}

		protected override void UndoChangesCommandExecute()
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CommitToolHotkeyVM_UndoChangesCommandExecute, this.Info, () =>
			{
				int? selectedToolId = ToolChangeVM.SelectedToolDisplay?.Id;
				// When no tool is loaded there is nothing to reload, so undo closes the overlay
				// instead.
				if (selectedToolId.HasValue && selectedToolId != -1)
				{
					LoadFromToolId(selectedToolId.Value);
				}
				else
				{
					OnFinished();
				}
			});
		}

		private void OnMasterToolUpdate((List<int> deletedToolsIds, List<int> changedToolIds) update)
		{
			// Need to treat each message with an exception handler (otherwise too slow)
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.TimedMasterToolEventRouter_Action, Info,
					() =>
					{
						ToolDisplay toolDisplay = ToolChangeVM?.SelectedToolDisplay;
						if (toolDisplay != null)
						{
							// A deleted catalogue entry is matched by MasterTool.Id, but a changed
							// tool is matched by the instance Id. The reload runs without its own
							// exception handler because it is already wrapped in one here.
							if ((update.deletedToolsIds?.Contains(toolDisplay.MasterTool.Id) == true) ||
							(update.changedToolIds?.Contains(toolDisplay.Id) == true))
							{
								OnToolUpdate(new List<int>(){ToolChangeVM.SelectedToolDisplay.Id}, false);
							}
						}
					},
					() => { HardCancel(OverlayFinishTypes.UserCancel); });
		}

		private void OnToolUpdate(List<int> toolIds)
		{
			OnToolUpdate(toolIds, true);
		}

		private void OnToolUpdate(List<int> toolIds, bool handleExceptions = true)
		{
			if (handleExceptions)
			{
				ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.TimedToolEventRouter_Action, Info,
					() =>
					{
						if (ToolChangeVM == null)
						{
							return;
						}

						// When the tool we are editing has been actively changed by this client, we
						// should not receive this update.
						if (toolIds.Any(toolId =>
							toolId == ToolChangeVM.SelectedToolDisplay?.Id ||
							toolId == ToolChangeVM.SelectedToolDisplay?.ToolInfo.ParentToolID))
						{
							// The IsChanged check and the reload share one lock, so the warning
							// matches the data that is about to be overwritten.
							lock (mLoadFromToolIdLock)
							{
								// Alert the user if they are editing we are overwriting their changes
								if (IsChanged)
								{
									new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, Info).Launch();
								}

								LoadFromToolId(ToolChangeVM.SelectedToolDisplay.Id);
							}
						}

						// If the currently selected tool no longer exists in the database close the overlay
						if (ToolChangeVM.SelectedToolDisplay == null)
						{
							OnFinished();
						}
					},
					() => { HardCancel(OverlayFinishTypes.UserCancel); });
			}
			else
			{
				if (ToolChangeVM == null)
				{
					return;
				}

				// When the tool we are editing has been actively changed by this client, we
				// should not receive this update.
				if (toolIds.Any(toolId =>
					toolId == ToolChangeVM.SelectedToolDisplay?.Id ||
					toolId == ToolChangeVM.SelectedToolDisplay?.ToolInfo.ParentToolID))
				{
					lock (mLoadFromToolIdLock)
					{
						// Alert the user if they are editing we are overwriting their changes
						if (IsChanged)
						{
							new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, Info).Launch();
						}
						LoadFromToolId(ToolChangeVM.SelectedToolDisplay.Id);
					}
				}

				// If the currently selected tool no longer exists in the database close the overlay
				if (ToolChangeVM.SelectedToolDisplay == null)
				{
					OnFinished();
				}
			}
		}

		protected override bool ChangeMasterToolCommandCanExecute()
		{
			return ToolChangeVM.CanEditInfo;
		}

		protected override void ChangeMasterToolCommandExecute()
		{
			// Save any changes made and if so update again.
			if (ToolChangeVM.SelectedToolDisplay.IsChanged)
			{
				new MessageOverlayVM(GUIStrings.SaveChangesFirst, Info).Launch();
				return;
			}

			// Check that it is a valid swap
			if(!IssueBehaviorHelper.ValidToSwapForToolInstance(ToolChangeVM.SelectedToolDisplay.MasterTool.IssueBehavior))
			{
				var converter = TypeDescriptor.GetConverter(typeof(IssueBehavior));
				new MessageOverlayVM(GUIStrings.NotSupported + ": (" + GUIStrings.IssueBehavior + " - " + converter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, ToolChangeVM.SelectedToolDisplay.MasterTool.IssueBehavior) + ")", Info).Launch();
				return;
			}

            // In Memory Options Cannot Be Used With Tools Waiting for a Sync
            if(ToolChangeVM.SelectedToolDisplay.MasterTool.Id < 100000)
            {
                new MessageOverlayVM(GUIStrings.NotSupported + ": " + GUIStrings.WaitForToolSyncWarningMessage, Info).Launch();
                return;
            }

            new ScreenManagerOverlayVM(
				GUIStrings.SelectNewValue + ": " + GUIStrings.MasterTool + " (" + ToolChangeVM.SelectedToolDisplay.ToolDescriptionString + ")",
				new MasterToolsManagerTypeConstrained(Info,
								Enum.GetValues(typeof(IssueBehavior))
									.Cast<IssueBehavior>()
									.Where(ib => IssueBehaviorHelper.ValidToSwapForToolInstance(ib)).ToList()),
				initialSelectedId: null,
				callback: OnNewMasterToolPicked,
				info: Info).Launch();
		}

		private void OnNewMasterToolPicked(IScreenObject selection)
		{
			if (selection != null)
			{
				// We want to do this on this thread so as to know once it completes everything has been updated
				ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CommitToolOverlayVM_ChangeMasterToolCommandExecute, Info, () =>
				{
					int? inventoryLocationId = null;
					// If we are in a service we need to look-up the current device's location
					if (Info.GuiType.IsDevice())
					{
						// On a device station the new inventory location comes from this device's
						// record. Elsewhere it stays null.
						using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
						{
							connection.Open();
							var device =  new WcfDeviceGetter(connection).GetForCurrentDevice();
							inventoryLocationId = device?.InventoryLocationId;
						}
					}

					ToolInstanceChangeMasterToolUpdaterFactory.ExecuteUpdater(Info, ToolChangeVM.SelectedToolDisplay.Id, selection.Id, ToolChangeVM.SelectedToolDisplay.ToolInfo.DeviceLocationID, inventoryLocationId);
				});
			}
			else
			{
				Log.Write("Selection was null");
			}
		}
	}
}
