/*
 * Presents several ToolDisplay items that share one master tool, issue unit and out-of-box flag as
 * a single row, with their flags and quantities rolled up. Each member tool's change callback is
 * registered under one fixed key, so any member change refreshes the rolled-up values and is
 * passed on to an optional caller callback. Issue and Return act one unit at a time; they pick a
 * single candidate or play a sound when the choice is ambiguous. The QuantityIssuing and
 * QuantityReturning setters store the requested target as pending, then repeat Issue/Return or
 * cancel on a background task until the target is reached, and finally clear the pending value.
 */
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Database.DisplayClasses;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace ToolControlGUI.ToolCrib
{
	public class SessionToolDisplay : AbstractToolDisplay
	{
		/// <summary>
		/// Invoked after RefreshConditions each time a member tool reports a change, so the caller
		/// sees aggregates that are already updated.
		/// </summary>
		private readonly Action<ToolDisplay> mToolChangedCallback;

		private readonly WcfEmployee mResponsibleEmployee;
		private readonly IDisplayManagerInfo mInfo;
		/// <summary>
		/// Wraps a single tool in a list and takes the shared master tool, unit and out-of-box flag
		/// from it.
		/// </summary>
		public SessionToolDisplay(ToolDisplay tool, WcfEmployee responsibleEmployee, IDisplayManagerInfo info, ToolDisplayCache toolDisplayCache, Action<ToolDisplay> toolChangedCallback = null) :
			this(tool.MasterTool, tool.IssueUnit, tool.IsManagedOutOfBox, new List<ToolDisplay>() { tool }, responsibleEmployee, info, toolDisplayCache, toolChangedCallback)
		{
		}

		/// <summary>
		/// Shared values come from the first tool, so an empty list makes First() throw
		/// InvalidOperationException.
		/// </summary>
		public SessionToolDisplay(List<ToolDisplay> tools, WcfEmployee responsibleEmployee, IDisplayManagerInfo info, ToolDisplayCache toolDisplayCache, Action<ToolDisplay> toolChangedCallback = null) :
			this(tools.First().MasterTool, tools.First().IssueUnit, tools.First().IsManagedOutOfBox, tools, responsibleEmployee, info, toolDisplayCache, toolChangedCallback)
		{
		}

		private SessionToolDisplay(WcfMasterTool masterTool, WcfUnit issueUnit, bool isManagedOutOfBox, List<ToolDisplay> tools, WcfEmployee responsibleEmployee, IDisplayManagerInfo info, ToolDisplayCache toolDisplayCache, Action<ToolDisplay> toolChangedCallback = null)
			: base(toolDisplayCache.PrimaryStringFormat, toolDisplayCache.DetailsStringFormat, null)
		{
			mResponsibleEmployee = responsibleEmployee;
			mInfo = info;
			mToolChangedCallback = toolChangedCallback;
			MasterTool = masterTool;
			IssueUnit = issueUnit;
			IsManagedOutOfBox = isManagedOutOfBox;
			foreach (ToolDisplay tool in tools)
			{
				// Removing before adding leaves exactly one handler under this key, and it is this
				// instance's handler; a tool taken over from another group stops notifying that
				// group.
				tool.ChangedCallbacks.Remove(nameof(SessionToolDisplay));
				tool.ChangedCallbacks.Add(nameof(SessionToolDisplay), ToolChanged);
			}
			// The bound collection is created on the UI thread.
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
				Tools = new ObservableCollectionRange<ToolDisplay>(tools);
			});
			// ToolInfo comes from the first member, or null when there are none.
			ToolInfo = Tools.FirstOrDefault()?.ToolInfo;
			RefreshConditions();
		}

		public ObservableCollectionRange<ToolDisplay> Tools
		{
			get;
			private set;
		}

		public void AddTool(ToolDisplay tool)
		{
			// Any tool with the same Id is dropped first, without a refresh, so re-adding replaces
			// it and conditions are refreshed only once, below.
			RemoveToolId(tool.Id, false);
			tool.ChangedCallbacks.Remove(nameof(SessionToolDisplay));
			tool.ChangedCallbacks.Add(nameof(SessionToolDisplay), ToolChanged);
			Tools.Add(tool);
			RefreshConditions();
		}

		public void RemoveToolId(int toolId, bool refresh = true)
		{
			// An unknown id does nothing; otherwise ToolInfo is taken again from whichever tool is
			// now first.
			ToolDisplay tool = Tools.FirstOrDefault(t => t.Id == toolId);
			if (tool != null)
			{
				Tools.Remove(tool);
				ToolInfo = Tools.FirstOrDefault()?.ToolInfo;
				if (refresh)
				{
					RefreshConditions();
				}
			}
		}

		private void ToolChanged(ToolDisplay tool)
		{
			RefreshConditions();
			mToolChangedCallback?.Invoke(tool);
		}

		public bool Issue(WcfEmployee employee)
		{
			// Candidates must have stock available and must not be part of a kit; the first of
			// them issues one unit to the employee.
			List<ToolDisplay> issuableTools = Tools.Where(t => t.QuantityAvailable > 0 && !t.IsInKit).ToList();
			if (issuableTools.Count == 0 || ToolDisplay.SetNeedsUniqueResolution(issuableTools))
			{
				// The multiple-match sound plays only for an ambiguous set, not when there are no
				// candidates.
				if (issuableTools.Count > 1)
				{
					mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.MultipleMatches));
				}
				return false;
			}
			issuableTools.First().IssueOne(employee, mInfo.EventInfo);
			IsIssuingQuantityFocused = true;
			return true;
		}

		public bool Return(WcfEmployee employee)
		{
			// A return is recorded by lowering AdjustedIssuedQuantity by one on a tool that has an
			// issued quantity and adjusted units left.
			List<ToolDisplay> returnItems = Tools.Where(it => it.IssuedTool?.IssuedTool?.Quantity > 0 && it.AdjustedIssuedQuantity > 0).ToList();
			if (returnItems.Count == 1)
			{
				returnItems.First().AdjustedIssuedQuantity--;
				IsReturningQuantityFocused = true;
				return true;
			}

			// With several candidates, only those issued to this employee count, and they must
			// resolve to one.
			List<ToolDisplay> returnableItems = returnItems.Where(it => it.IssuedTool.IssuedTool.EmployeeId == employee.Id).ToList();
			if (returnableItems.Count > 0 && !ToolDisplay.SetNeedsUniqueResolution(returnableItems))
			{
				returnableItems.First().AdjustedIssuedQuantity--;
				IsReturningQuantityFocused = true;
				return true;
			}

			if (returnItems.Count() > 1)
			{
				mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.MultipleReturnMatches));
			}
			return false;
		}

		public override bool IsIssuedForEmployee(int? employeeId)
		{
			return Tools.Any(t => t.IsIssuedForEmployee(employeeId));
		}

		private void RefreshConditions()
		{
			// Each flag is true if any member has it, and QuantityAvailable is the sum; the
			// issuing and returning quantities are derived from the members, so they are
			// re-notified here.
			IsIssued = Tools.Any(t => t.IsIssued);
			IsChanged = Tools.Any(t => t.IsChanged);
			QuantityAvailable = Tools.Sum(t => t.QuantityAvailable);
			OnPropertyChanged(nameof(QuantityIssuing));
			OnPropertyChanged(nameof(QuantityReturning));
			IsStatusAlerted = Tools.Any(t => t.IsStatusAlerted);
			IsStatusIssueLockout = Tools.Any(t => t.IsStatusIssueLockout);
			IsIssuedNonReturnable = Tools.Any(t => t.IsIssuedNonReturnable);
			IsIssuedReturnable = Tools.Any(t => t.IsIssuedReturnable);
			IsMaintenanceAlerted = Tools.Any(t => t.IsMaintenanceAlerted);
			// A maintenance warning is hidden whenever a maintenance alert is shown.
			IsMaintenanceWarned = !IsMaintenanceAlerted && Tools.Any(t => t.IsMaintenanceWarned);
		}

		/// <summary>
		/// Holds the requested value while the background work runs, so the binding shows the
		/// target rather than intermediate counts.
		/// </summary>
		private decimal? mPendingQuantityIssuing;
		public decimal QuantityIssuing
		{
#pragma warning disable 109
			get => mPendingQuantityIssuing ?? QuantityIssuingGetter();
#pragma warning restore 109
			set
			{
				if (QuantityIssuing != value)
				{
					if (value < 0)
					{
						value = 0;
					}
					// Captured before the pending value is stored, because after that the getter
					// would return the pending value.
					decimal quantityIssuing = QuantityIssuing;
					mPendingQuantityIssuing = value;
					ThreadHelper.LaunchOnUIThreadWithDisplayHandlerAsync(
						ConditionLocations.SessionToolDisplayIssuingQuantityBinding,
						mInfo,
						() =>
						{
							ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.SessionToolDisplayIssuingQuantityBinding, mInfo, () =>
							{
								if (value > quantityIssuing)
								{
									// Example: current 2, requested 5, available 2 plays the
									// sound, then amount = min(3, 2) = 2 Issue calls.
									if (value - quantityIssuing > QuantityAvailable)
									{
										mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.NoAvailableMatches));
									}
									decimal amount = Math.Min(value - quantityIssuing, QuantityAvailable);
									// A fractional amount rounds up here, e.g. 2.5 gives 3
									// iterations; the loop stops early if Issue returns false.
									for (int i = 0; i < amount; i++)
									{
										if (!Issue(mResponsibleEmployee))
											break;
									}
								}
								else
								{
									while (quantityIssuing > value)
									{
										// Cancels on the last cancellable tool, recomputing the
										// total after each pass until the target is met or nothing
										// is left to cancel.
										ToolDisplay toolDisplay = Tools.Where(x => x.CanCancelIssue()).LastOrDefault();
										if (toolDisplay == null)
											break;
										// Example: adjusted 3, current 3, requested 1 passes max(3
										// - 2, 0) = 1 to IssueCancel.
										decimal quantityToDecrease = Math.Max(toolDisplay.AdjustedIssuedQuantity - (quantityIssuing - value), 0);
										toolDisplay?.IssueCancel(quantityToDecrease);
										quantityIssuing = QuantityIssuingGetter();
									}
								}
								// Clearing the pending value makes the getter compute from the
								// tools again, and the notification refreshes the binding.
								mPendingQuantityIssuing = null;
								OnPropertyChanged(nameof(QuantityIssuing));
							});
						});
				}
			}
		}

		private decimal QuantityIssuingGetter()
		{
			// Per tool, the units adjusted above the already issued quantity, floored at 0; e.g.
			// adjusted 5 and issued 3 gives 2.
			return Tools.Sum(t => Math.Max(0, t.AdjustedIssuedQuantity - (t.IssuedTool?.IssuedTool.Quantity ?? 0)));
		}

		private bool mIsIssuingQuantityFocused = false;
		public bool IsIssuingQuantityFocused
		{
			get => mIsIssuingQuantityFocused;
			set
			{
				if (mIsIssuingQuantityFocused != value)
				{
					mIsIssuingQuantityFocused = value;
					OnPropertyChanged(nameof(IsIssuingQuantityFocused));
				}
			}
		}

		private decimal? mPendingQuantityReturning;
		public decimal QuantityReturning
		{
#pragma warning disable 109
			get => mPendingQuantityReturning ?? QuantityReturningGetter();
#pragma warning restore 109
			set
			{
				if (QuantityReturning != value)
				{
					if (value < 0)
					{
						value = 0;
					}
					decimal quantityReturning = QuantityReturning;
					mPendingQuantityReturning = value;
					ThreadHelper.LaunchOnUIThreadWithDisplayHandlerAsync(
						ConditionLocations.SessionToolDisplayReturningQuantityBinding,
						mInfo,
						() =>
						{
							ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.SessionToolDisplayReturningQuantityBinding, mInfo, () =>
							{
								if (value > quantityReturning)
								{
									// The most that can be returned is the sum of the members'
									// issued quantities.
									decimal quantityReturnable = Tools.Sum(t => t.IssuedTool?.IssuedTool.Quantity ?? 0);
									if (value > quantityReturnable)
									{
										mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.NotEnoughNonReturnables));
									}
									// Example: current 1, requested 4, returnable 3 plays the
									// sound, then min(4, 3) - 1 = 2 Return calls.
									decimal amount = Math.Min(value, quantityReturnable) - quantityReturning;
									for (int i = 0; i < amount; i++)
									{
										if (!Return(mResponsibleEmployee))
											break;
									}
								}
								else
								{
									while (quantityReturning > value)
									{
										ToolDisplay toolDisplay = Tools.LastOrDefault(x => x.CanCancelReturn());
										if (toolDisplay == null)
											break;
										// Example: adjusted 1, issued 3, current 2, requested 0
										// passes min(1 + 2, 3) = 3 to ReturnCancel.
										decimal quantityToDecrease = Math.Min(toolDisplay.AdjustedIssuedQuantity + (quantityReturning - value), toolDisplay.IssuedTool?.IssuedTool?.Quantity ?? 0);
										toolDisplay?.ReturnCancel(quantityToDecrease);
										quantityReturning = QuantityReturningGetter();
									}
								}
								mPendingQuantityReturning = null;
								OnPropertyChanged(nameof(QuantityReturning));
							});
						});
				}
			}
		}

		private decimal QuantityReturningGetter()
		{
			// Per tool, issued minus adjusted, floored at 0; e.g. issued 3 and adjusted 1 gives 2
			// returning.
			return Tools.Sum(t => Math.Max(0, (t.IssuedTool?.IssuedTool.Quantity ?? 0) - t.AdjustedIssuedQuantity));
		}

		private bool mIsReturningQuantityFocused = false;
		public bool IsReturningQuantityFocused
		{
			get => mIsReturningQuantityFocused;
			set
			{
				if (mIsReturningQuantityFocused != value)
				{
					mIsReturningQuantityFocused = value;
					OnPropertyChanged(nameof(IsReturningQuantityFocused));
				}
			}
		}

		/// <summary>
		/// A grouped row has no user-defined field titles.
		/// </summary>
		public override string UserDefinedFieldTitle01 => null;

		public override string UserDefinedFieldTitle02 => null;

		/// <summary>
		/// Each read returns a new empty collection, and setting it throws NotSupportedException.
		/// </summary>
		public override ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection
		{
			get => new ReadOnlyObservableCollection<ToolStatusDisplay>(new ObservableCollectionRange<ToolStatusDisplay>());
			protected set => throw new NotSupportedException();
		}
	}
}
