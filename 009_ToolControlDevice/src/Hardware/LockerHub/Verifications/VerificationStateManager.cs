/*
 * Runs a repeating tool-verification session on a locker device as an ordered task list that the
 * base workflow steps through. Each step hands control on by calling NextTask, sometimes with a
 * door condition code. The steps share the current selection and target compartment through
 * fields. CheckForAdditionalTools either reinstalls the full list for another tool or replaces it
 * with clean-up and summary. Candidates and commits use an in-memory tool list, and committed
 * updates collect in mUpdateList for the final summary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.ToolCrib;
using ToolControlGUI.Shared.Devices;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Verifications
{
	/// <summary>Single Tool verify tap-on-demand process</summary>
	public class VerificationStateManager : AbstractToolReturnWorkFlow
	{
		/// <summary>
		/// Set by the selection step, and replaced by the outermost kit when the chosen tool sits
		/// inside a kit. While it is null, every later step passes straight through.
		/// </summary>
		private ToolDisplay mCurrentVerifySelection;
		/// <summary>
		/// When true, and a target address is set, both door steps open that compartment; otherwise
		/// they skip the hardware.
		/// </summary>
		protected bool mCompartmentWasOpened = false;

		/// <summary>
		/// Collects updates from every loop pass so the summary covers the whole session.
		/// </summary>
		private readonly List<WcfToolChangeUpdate> mUpdateList = new List<WcfToolChangeUpdate>();
		protected int? mTargetCompartmentAddress = null;

		private readonly DelayedCommitToolDisplayListVM mToolList;

		public VerificationStateManager(IDeviceInfo info) : base(info)
		{
			mToolList = new DelayedCommitToolDisplayListVM(mInfo, mInfo.SessionEmployee, mInfo.DeviceLocation.Id);
		}

		protected override List<Action> MakeTaskList()
		{
			// The order is fixed: the door opens before the verify prompt and reopens for the
			// return before the commit.
			return new List<Action> { SelectToolForVerify, CheckIfCompartmentOpenRequired, HandleCompartmentOpen, PromptForVerify, HandleCompartmentClose, CommitChange, CheckForAdditionalTools };
		}

		private void SelectToolForVerify()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FxVerifyStartTask, mInfo, () =>
			{
				// Cleared first so that a cancelled or empty selection leaves it null, which later
				// ends the loop.
				mCurrentVerifySelection = null;

				var possibleSelections = GetListOfToolCandidatesForVerify();

				if (possibleSelections.Count > 0)
				{
					Log.Write($"Showing user {possibleSelections.Count} options for verify");

					new ToolSingleSelectVM(GUIStrings.SelectToolForVerification, mInfo,
						possibleSelections, (ToolDisplay t) =>
					   {
						   mCurrentVerifySelection = t;
						   NextTask(null);
					   }, true, new List<SortDescription>
					   {
						   new SortDescription("CompartmentInfo.CompartmentNumber", ListSortDirection.Ascending)
					   }).Launch();
				}
				else
				{
					Log.Write("No available options for verify");

					// Continuing with no selection runs the null path through each later step, so
					// the session goes to clean-up and summary.
					new MessageOverlayVM(GUIStrings.NoneAvailable, mInfo, () =>
					{
						NextTask(null);
					}).Launch();
				}
			}, () =>
			{
				// The second delegate also advances, and the selection stays null.
				NextTask(null);
			});
		}

		private void CheckIfCompartmentOpenRequired()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FxVerifyTryAssignComp, mInfo, () =>
			{
				// Reset on every pass so a previous tool's compartment is never reopened.
				mCompartmentWasOpened = false;
				mTargetCompartmentAddress = null;

				if (mCurrentVerifySelection != null)
				{
					if (mCurrentVerifySelection.CompartmentInfo == null)
					{
						// mCurrentVerifySelection won't have comp info if it's in a kit, or if it's issued
						// The issued case we let them verify it where it is, the kit case should already have comp info (from the kit) set to mCurrentVerifySelection

						var currentLevelTool = mCurrentVerifySelection;

						// Walks up the parent chain to the outermost kit. First throws if a parent
						// is missing from the in-memory list.
						while (currentLevelTool.IsInKit)
						{
							currentLevelTool = mToolList.Tools.First(t => t.Id == currentLevelTool.ToolInfo.ParentToolID.Value);
						}

						if (currentLevelTool.CompartmentInfo == null)
						{
							Log.Write($"Selected tool for verify {mCurrentVerifySelection.Id}/{mCurrentVerifySelection.DisplayName} not assigned to compartment, will prompt user if they still want to verify it");
						}
						else
						{
							// Example: a tool inside kit 12, which sits in compartment 4, gives
							// target 4, and the selection becomes kit 12.
							mCompartmentWasOpened = true;
							mTargetCompartmentAddress = currentLevelTool.CompartmentInfo.CompartmentNumber;

							Log.Write($"Selected tool for verify {mCurrentVerifySelection.Id}/{mCurrentVerifySelection.DisplayName} is in kit {currentLevelTool.Id}/{currentLevelTool.DisplayName} assigned to compartment {currentLevelTool.CompartmentInfo}");

							mCurrentVerifySelection = currentLevelTool;     // Make it verify the kit
						}
					}
					else if (mCurrentVerifySelection.IsIssued)
					{
						Log.Write($"Selected tool for verify {mCurrentVerifySelection.Id}/{mCurrentVerifySelection.DisplayName} is issued, will prompt user if they still want to verify it");
					}
					else
					{
						mCompartmentWasOpened = true;
						mTargetCompartmentAddress = mCurrentVerifySelection.CompartmentInfo.CompartmentNumber;

						Log.Write($"Selected tool for verify {mCurrentVerifySelection.Id}/{mCurrentVerifySelection.DisplayName} is in compartment {mCurrentVerifySelection.CompartmentInfo?.CompartmentNumber}");
					}

					NextTask(null);
				}
				else
				{
					NextTask(null);     // If we somehow got here without mCurrentVerifySelection
				}
			}, () =>
			{
				mCurrentVerifySelection = null;
				NextTask(null);
			});
		}

		private void HandleCompartmentOpen()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FxVerifyRetrieveDoorOpen, mInfo, HardwareSpecificDoorOpen);
		}

		protected virtual void HardwareSpecificDoorOpen()
		{
			if (mCompartmentWasOpened && mTargetCompartmentAddress != null)
			{
				var comp = mCurrentVerifySelection.CompartmentInfo.CompartmentNumber;

				// The LED indication runs first, and the door is opened and monitored only in its
				// callback; the monitor result moves on as a condition code.
				DoorOperations.LedIndicateOpenDoor(mInfo, mTargetCompartmentAddress.Value, () =>
				{
					DoorOperations.OpenDoorAndMonitor(mInfo, mTargetCompartmentAddress.Value, $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}.", new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.AuditedCancel, FxDoorOperationCancelReasons.Timeout },
						(ConditionCodes r) =>
						{
							Log.Write($"GetToolFromBin result = {r}");
							NextTask(new ConditionInfo(r, ConditionLocations.FxVerifyRetrieveDoorOpen));
						}, null, mCurrentVerifySelection);
				});
			}
			else
			{
				NextTask(null);
			}
		}

		private void PromptForVerify()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FxVerifyPrompt, mInfo, () =>
			{
				if (mCurrentVerifySelection != null)
				{
					List<ToolDisplay> verifyList = null;

					// A kit is expanded into its children, while any other tool is verified on its
					// own.
					if (mCurrentVerifySelection.IsKit == false)
					{
						// I know we already normalized the initial selection for the open to kit, but this is needed when we have multiple tools selected for verify, which could be both kits and non-kits tools
						verifyList = new List<ToolDisplay> { mCurrentVerifySelection };
					}
					else
					{
						verifyList = new List<ToolDisplay>();

						// Recursively get all children that need verification
						void recursive(int parentId)
						{
							// Example: kit 10 holds tool 11 and sub-kit 12, which holds tool 13.
							// Children of 10 that need verification are added, then the walk goes
							// into 12 and adds 13 if due. Sub-kits are descended whether or not
							// they need verification themselves.
							var children = mToolList.Tools.Where(x => x.ToolInfo.ParentToolID == parentId).ToList();

							verifyList.AddRange(children.GetNeedsVerificationForLockerHub());

							foreach (var item in children)
							{
								if (item.IsKit)
								{
									recursive(item.Id);
								}
							}
						}

						recursive(mCurrentVerifySelection.Id);
					}
				 
					// The workflow advances only when the verification screen calls back.
					ToolVerificationExtensions_ToolCrib.LaunchOnDemandVerification_ToolCrib(verifyList, mInfo, mInfo.CurrentEmployee.Id, () =>
						{
							NextTask(null);
						});
				}
				else
				{
					NextTask(null);
				}
			});
		}

		private void HandleCompartmentClose()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FxVerifyReplaceDoorOpen, mInfo, HardwareSpecificDoorOpenAndClose);
		}

		protected virtual void HardwareSpecificDoorOpenAndClose()
		{
			// The same compartment opens again so the tool can be put back.
			if (mCompartmentWasOpened && mTargetCompartmentAddress != null)
			{
				DoorOperations.LedIndicateOpenDoor(mInfo, mTargetCompartmentAddress.Value, () =>
				{
					DoorOperations.OpenDoorAndMonitor(mInfo, mTargetCompartmentAddress.Value, GUIStrings.ReturnToolCloseDoor, new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.AuditedCancel, FxDoorOperationCancelReasons.Timeout },
						(ConditionCodes r) =>
						{
							Log.Write($"ReturnToolToBin result = {r}");
							NextTask(new ConditionInfo(r, ConditionLocations.FxVerifyReplaceDoorOpen));
						}, null, mCurrentVerifySelection);
				});
			}
			else
			{
				NextTask(null);
			}
		}

		private void CommitChange()
		{
			// The commit sends the whole in-memory tool list, not just the selection.
			if (mCurrentVerifySelection?.IsChanged == true)
			{
				var tcp = new ToolCribTransactionCommitProcess(mToolList.Tools.ToList(), new List<Database.DisplayClasses.IToolDisplay>(), mInfo, mInfo.DeviceLocation.Id, mInfo.SessionEmployee, mInfo.DeviceConfig);
				tcp.Start(OnTransactionProcessCompleted);
			}
			else
			{
				NextTask(null);
			}
		}

		private void OnTransactionProcessCompleted(CommitProcessResults results)
		{
			Log.Write($"Transaction complete, result = {results?.Result}");

			// UpdateList can be null when nothing changed.
			if (results?.UpdateList != null)		// We can have no changes whatsoever here
			{
				mUpdateList.AddRange(results.UpdateList);
			}

			// Reloading lets the next candidate search see the committed state.
			mToolList.ReloadAllChangedTools();

			NextTask(results?.Result);
		}

		private void CheckForAdditionalTools()
		{
			try
			{
				// Another pass runs only when a tool was selected on this pass and candidates
				// remain; a null selection always ends the session.
				if (mCurrentVerifySelection != null && GetListOfToolCandidatesForVerify().Count > 0)
				{
					 AlterTaskList(MakeTaskList());
				}
				else
				{
					AlterTaskList(new List<Action> { CleanUp, ShowSummary });
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);

				{
					// On any error the session still ends normally with clean-up and summary.
					AlterTaskList(new List<Action> { CleanUp, ShowSummary });
				}
			}
			finally
			{
				// The finally block advances into whichever task list was installed, on every
				// path.
				NextTask(null);   // Trigger the next task manually after altering the list,
			}
		}

		private void CleanUp()
		{
			try
			{
				// The summary reads mUpdateList, not the tool list, so disposal can come before
				// it.
				mToolList?.Dispose();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
			finally
			{
				NextTask(null);
			}
		}

		private void ShowSummary()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.FxVerifySummary, mInfo, () =>
			{
				try
				{
					Action printReceiptCallback = null;     // Not using this for Verify summary

					LaunchSummaryScreenAndWait(x => SessionSummaryFactory.CreateToolIssueSessionSummaryVM(mUpdateList, mInfo, new List<Database.DisplayClasses.IToolDisplay>(),
							5, x.Item2, printReceiptCallback, x.Item1, true, true, true, null));
				}
				finally
				{
					// Advances even if launching the summary throws.
					NextTask(null);
				}
			});
		}

		private List<ToolDisplay> GetListOfToolCandidatesForVerify()
		{
			// Need to get the verification tools from the list manually instead of getting the data from the db since some of the tools might have been changed already and the db isn't updated
			return mToolList.Tools.GetNeedsVerificationForLockerHub().ToList();
		}
	}
}
