/*
 * Runs a step-by-step wizard that assigns addresses to the locker hub's latches and reports
 * whether they match the compartment layout. The steps are actions in a queue. NextTask takes the
 * next one when the previous step reports success or no result, and aborts on any other result.
 * The steps run in order: an optional start warning, debug mode on, read the installed latch
 * numbers, compare them with the expected ones, light the door LEDs, ask the user to open the
 * doors, reset the addresses, then a sequential address command that assigns an address as each
 * door closes. The response-parsing callback sets shared flags, the completion handler reads them,
 * and StartProcess resets them for each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.Diagnostics;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
	public class FxLatchAssignerVM : AbstractStandardDeviceOverlayVM
	{
		#region Static Members
		/// <summary>
		/// Static so callers can check before building the view model. If any link in the hardware
		/// chain down to the door control interface is null, it returns DeviceError. A null or
		/// empty layout list returns NO_COMPARTMENTS_ASSIGNED, and anything else returns Success.
		/// The layout items themselves are not inspected.
		/// </summary>
		public static ConditionInfo PreConditionCheck( ILockerHubMainHw lockerHubHardware, List<FxModuleItem> layoutItems )
		{
			if ( lockerHubHardware?.HardwareLayer?.DoorControlInterface == null )
				return new ConditionInfo( ConditionCodes.DeviceError, ConditionLocations.FX_LATCH_ASSIGNER_VM_PreConditionCheck );

			if ( layoutItems == null || layoutItems.Count == 0 )
				return new ConditionInfo( ConditionCodes.NO_COMPARTMENTS_ASSIGNED, ConditionLocations.FX_LATCH_ASSIGNER_VM_PreConditionCheck );

			return new ConditionInfo( ConditionCodes.Success, ConditionLocations.FX_LATCH_ASSIGNER_VM_PreConditionCheck );
		}
		#endregion

		#region Constructors and Destructor
		/// <summary>
		/// Constructor
		/// </summary>
		public FxLatchAssignerVM( IDeviceInfo deviceInfo, List<CompartmentDisplay> compartments, ILockerHubMainHw lockerHubHardware, Action<object> callback, bool isStandAloneMode ) : base( GUIStrings.FxLatchAddressAssignment, deviceInfo, HelpMenuKey.Undefined )
		{
			mDeviceInfo = deviceInfo;

			LockerVM = new FxLockerVM( deviceInfo, compartments );

			mLockerHubHardware = lockerHubHardware;
			// Only modules with an address above zero count as expected, so compartments with
			// addresses 0, 1 and 2 give [1, 2]. Later steps compare this list with the addresses
			// the hardware reports and with the ones assigned during the door sequence.
			mExpectedAddresses = compartments
				.Where( c => c.Module.Address > 0 )
				.Select( c => c.Module.Address )
				.ToList();

			mFinishCallback = callback;
			mStandAloneMode = isStandAloneMode;

			var color = (Color)Application.Current.FindResource( "StdOkayColor" );
			// The same resource colour is passed for both parts of the tuple. The resulting brush
			// marks each door as its address is assigned.
			mAssignedBrush = FxLockerVM.GetBrush( ( color, color ) );

			// In stand-alone mode the start warning runs first. Otherwise suppressStartWarning is
			// true, the warning is dropped and the queue starts at StartProcess.
			mTaskList = new Queue<Action>( GetActionList( !isStandAloneMode ) );
		}
		#endregion

		#region Interface Methods
		/// <summary>
		/// Configuration mode is published before the first step is dequeued, because that step may
		/// already prompt the user or send hardware commands.
		/// </summary>
		public override void Activate()
		{
			mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish( DeviceOperatingModes.Configuration );
			NextTask();
			base.Activate();
		}

		/// <summary>
		/// The order is fixed: return to Normal mode, notify the caller with null, then
		/// reinitialize the hardware only if a run left mRestartRequired set.
		/// </summary>
		protected override void OnFinished()
		{
			mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish( DeviceOperatingModes.Normal );
			mFinishCallback?.Invoke( null );
			if ( mRestartRequired )
			{
				mDeviceInfo.HardwareLayer.Reinitialize();
			}
			base.OnFinished();
		}

		/// <summary>
		/// Always false, so the only way to cancel is through the step dialogs, which report
		/// ProcessCancelled through NextTask.
		/// </summary>
		protected override bool CancelCommandCanExecute()
		{
			return false;
		}
		#endregion

		#region Methods

		/// <summary>
		/// The order matters. CheckIfReportedLatchAddressesNeedToBeAssigned and
		/// ResetAllLatchAddresses both read mReportedAddresses, which GetCurrentLatchAddresses
		/// fills in. Because the start warning is at index 0, RemoveAt(0) removes exactly that
		/// prompt.
		/// </summary>
		private List<Action> GetActionList( bool suppressStartWarning )
		{
			var list = new List<Action>
			{
				// Show warning and ask user to start, call to action
				PromptUserToConfirmProcessStart,
				StartProcess,

				GetCurrentLatchAddresses,
				CheckIfReportedLatchAddressesNeedToBeAssigned,

				// Start Door Close Sequence

				LightDoorLeds,
				PromptUserToOpenDoorsWithKey, // Request to user to open all doors
				ResetAllLatchAddresses,
				GiveUserDoorClosingInstructions,
				StartDoorClosingSequenceProcess
			};
			if ( suppressStartWarning )
				list.RemoveAt( 0 );

			return list;
		}

		/// <summary>
		/// Each step ends by calling this, directly or through a command callback, unless it ends
		/// the process itself. A null or Success result dequeues and invokes the next action. When
		/// the queue is empty, the run is logged as completed and the diagnostic offer is shown
		/// with the success text.
		/// </summary>
		protected void NextTask( ConditionInfo result = null )
		{
			if ( result != null && result.Condition != ConditionCodes.Success )
			{
				Log.Write( result.DevInfo() );
				mDeviceInfo.SaveEventLogToDatabase( ConfigurationLogBuilder.Canceled( mDeviceInfo.EventInfo, GUIStrings.FxLatchAddressAssignment ) );

				// "Operation Aborted" error sound
				Info.EventManager.GetEvent<SoundRequestEvent>().Publish( new SoundInfo( SoundFiles.OperationAborted ) );

				// A plain cancel before StartProcess, such as answering Cancel to the start
				// warning while mRestartRequired is still false, finishes without an error screen.
				// A cancel after StartProcess has set the flag, or any real error, shows the error
				// overlay and then the diagnostic offer.
				if ( result.Condition == ConditionCodes.ProcessCancelled && !mRestartRequired)
				{
					OnFinished();
				}
				else
				{
					// Show error message
					new ErrorMessageOverlayVM( result, mDeviceInfo, () => OfferLatchIdDebugBeforeExit( GUIStrings.Cancelled ) ).Launch();
				}
				return;
			}
			if ( mTaskList.Count > 0 )
			{
				mTaskList.Dequeue().Invoke();
				return;
			}
			mDeviceInfo.SaveEventLogToDatabase( ConfigurationLogBuilder.Completed( mDeviceInfo.EventInfo, GUIStrings.FxLatchAddressAssignment ) );
			OfferLatchIdDebugBeforeExit( GUIStrings.Success );
		}
		/// <summary>
		/// Ask user if they want to run latch identification diagnostic before closing this process
		/// </summary>
		/// <param name="userMessage"></param>
		private void OfferLatchIdDebugBeforeExit( string userMessage )
		{
			// Answering yes opens the latch identification diagnostic. Its close callback shows
			// this same dialog again, so the diagnostic can be repeated as often as wanted.
			// Answering no announces the restart warning and finishes.
			new DialogOverlayVM( userMessage, mDeviceInfo, r =>
			{
				if ( r )
				{
					new FxLatchIdVM( $"{GUIStrings.Diagnostics}: {GUIStrings.Latch} {GUIStrings.IdentificationAbbreviation}", mDeviceInfo, x => OfferLatchIdDebugBeforeExit( userMessage ) ).Launch();
				}
				else
				{
					mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish( new SoundInfo( SoundFiles.Null, GUIStrings.SystemRestartWarning ) );

					OnFinished();
				}
			}, GUIStrings.ConfirmResults, GUIStrings.SystemRestart ).Launch();
		}
		#endregion

		#region Properties

		private readonly Brush mAssignedBrush;
		/// <summary>
		/// Not readonly because OnRestartProcessResponse replaces the queue with a fresh action
		/// list.
		/// </summary>
		private Queue<Action> mTaskList;
		private readonly IDeviceInfo mDeviceInfo;
		private readonly ILockerHubMainHw mLockerHubHardware;
		private readonly List<int> mExpectedAddresses;
		private List<int> mAssignedAddresses;
		/// <summary>
		/// Filled in by OnGetCurrentLatchAddressesResult and read by the comparison and reset
		/// steps.
		/// </summary>
		private List<int> mReportedAddresses;
		private readonly Action<object> mFinishCallback;
		/// <summary>
		/// Set by StartProcess before any hardware command. PerformHardwareReviewAndFinish clears
		/// it again unless the hardware initialization result is not Success. OnFinished reads it
		/// to decide on reinitialization.
		/// </summary>
		private bool mRestartRequired;
		/// <summary>
		/// Keeps the Started event from being logged again when a restart re-runs StartProcess.
		/// </summary>
		private bool mStartLogged;
		private readonly bool mStandAloneMode;
		/// <summary>
		/// Raises a change notification on every set so the bound instruction text updates.
		/// </summary>
		public string CurrentInstructions
		{
			get => mCurrentInstructions;
			set
			{
				mCurrentInstructions = value;
				OnPropertyChanged( nameof( CurrentInstructions ) );
			}
		}

		public bool WaitingForUserConfirm
		{
			get => mWaitingForUserConfirm;
			set
			{
				mWaitingForUserConfirm = value;
				OnPropertyChanged( nameof( WaitingForUserConfirm ) );
			}
		}

		public FxLockerVM LockerVM { get; }
		#endregion

		#region Private Members

		private string mCurrentInstructions;
		private bool mWaitingForUserConfirm;
		private void PromptUserToConfirmProcessStart()
		{
			new DialogOverlayVM( $"{GUIStrings.FxLatchAddressAssignment}\n{GUIStrings.Warning}\n{GUIStrings.OnlyProceedWithTechSupport}\n{GUIStrings.ImproperUseWillAffectSystemOperation}", mDeviceInfo, OnPromptUserToConfirmProcessStartResponse, GUIStrings.Continue, GUIStrings.Cancel ).Launch();
		}

		private void OnPromptUserToConfirmProcessStartResponse( bool confirmed )
		{
			// Continue maps to Success and Cancel to ProcessCancelled, and NextTask handles either
			// one.
			NextTask( new ConditionInfo( confirmed ? ConditionCodes.Success : ConditionCodes.ProcessCancelled, ConditionLocations.FX_LATCH_ASSIGNER_VM_StartProcessQuestionPrompt ) );
		}

		private void StartProcess()
		{
			// Logging or colour-reset failures are only written to the log, so they cannot stop
			// the assignment from starting.
			try
			{
				if ( !mStartLogged )
				{
					mStartLogged = true;
					mDeviceInfo.SaveEventLogToDatabase( ConfigurationLogBuilder.Started( mDeviceInfo.EventInfo, GUIStrings.FxLatchAddressAssignment ) );
				}
				LockerVM.ClearAllBackgroundColors();
			}
			catch ( Exception e )
			{
				Log.Write( e );
			}

			// Reset per run, so a restart does not inherit flags or assigned addresses from the
			// previous door sequence.
			mUserDoorWaitTimedOut = false;
			mAll127AddressesAssigned = false;
			mAllExpectedAddressesAssigned = false;
			mAssignedAddresses = new List<int>();
			mError = false;
			mRestartRequired = true;
			CurrentInstructions = GUIStrings.Preparing;
			// The debug mode result goes through OnCommandResult, which continues to the next step
			// or aborts with COMMUNICATIONS_ERROR.
			SendCommandToHardware( new SetDebugModeCommand( true, x => { OnCommandResult( x, ConditionLocations.FX_LATCH_ASSIGNER_VM_StartProcess_SettingDebugModeToTrue ); } ), ConditionLocations.FX_LATCH_ASSIGNER_VM_StartProcess_SettingDebugModeToTrue );
		}

		private void GetCurrentLatchAddresses()
		{
			SendCommandToHardware( new GetInstalledLatchNumbersCommand( OnGetCurrentLatchAddressesResult ), ConditionLocations.FX_LATCH_ASSIGNER_VM_GetCurrentLatchAddresses );
		}

		private void OnGetCurrentLatchAddressesResult( CommandResults result, List<int> addresses )
		{
			// Any command failure aborts through NextTask before mReportedAddresses is stored.
			if ( result != CommandResults.Success )
			{
				NextTask( new ConditionInfo( ConditionCodes.COMMUNICATIONS_ERROR, ConditionLocations.FX_LATCH_ASSIGNER_VM_GetCurrentLatchAddresses ) );
				return;
			}
			mReportedAddresses = addresses;
			NextTask();
		}

		private void CheckIfReportedLatchAddressesNeedToBeAssigned()
		{
			// Runs in the background with NextTask as the error callback. Every branch below
			// either continues the queue or ends through PerformHardwareReviewAndFinish.
			ThreadHelper.BackgroundTaskWithErrorCallback( ConditionLocations.FxLatchAssignerVM_CheckIfReportedLatchAddressesNeedToBeAssigned, NextTask, () =>
			{
				// Set differences, with duplicates dropped. Expected [1,2,3] against reported
				// [1,3,4] gives missing [2] and unexpected [4].
				var missingExpectedAddresses = mExpectedAddresses.Except( mReportedAddresses ).ToList();
				var unexpectedAddresses = mReportedAddresses.Except( mExpectedAddresses ).ToList();

				var hasUnassignedLatches = mReportedAddresses.Contains( FxLockerItem.UnassignedAddress );
				// The unassigned marker is taken out of the unexpected list, so it is counted only
				// through hasUnassignedLatches.
				unexpectedAddresses.Remove( FxLockerItem.UnassignedAddress );

				// Everything already matches. In stand-alone mode the user may still run the
				// assignment. Otherwise the assignment is skipped and the process finishes after
				// the hardware review.
				if ( !hasUnassignedLatches && missingExpectedAddresses.Count == 0 && unexpectedAddresses.Count == 0 )
				{
					Log.Write( "Reported latch addresses already match expected configuration." );
					if(mStandAloneMode)
					{
						Log.Write( "Prompting user if they want to continue since we were launched in stand alone mode" );
						new DialogOverlayVM( $"{GUIStrings.LockerHubReportedLatchesAlreadyMatch}\n{GUIStrings.ContinueAnywayPrompt}", mDeviceInfo, isContinue =>
					   {
						   if ( isContinue )
							   NextTask();
						   else
							   PerformHardwareReviewAndFinish();
					   }, GUIStrings.Continue, GUIStrings.Cancel ).Launch();
					}
					else
					{
						Log.Write( "Auto-skipping latch assignment process since we were not launched in stand alone mode" );
						new MessageOverlayVM( $"{GUIStrings.LockerHubReportedLatchesAlreadyMatch}\n{GUIStrings.SkippingLatchAssignment}", mDeviceInfo, PerformHardwareReviewAndFinish ).Launch();
					}
					return;
				}

				Log.Write( $"Reported latch numbers do NOT match expected configuration, continuing with latch assignment: Missing=[{string.Join( ",", missingExpectedAddresses )}]; Unexpected=[{string.Join( ",", unexpectedAddresses )}]; Has unassigned: {hasUnassignedLatches}" );
				
				// A list of count one that contains the marker holds nothing but unassigned
				// latches, so assignment continues without asking.
				if ( hasUnassignedLatches &&  mReportedAddresses.Count == 1 )
				{
					Log.Write( "Only unassigned addresses reported.  Continue to latch assignment without prompting user" );
					NextTask();
					return;
				}

				// Nothing is missing but extra addresses exist, which means the layout lacks some
				// attached hardware. The process shows an error and finishes without assigning.
				if ( missingExpectedAddresses.Count == 0 && unexpectedAddresses.Count > 0 )
				{
					Log.Write( "No missing addresses, but we have unexpected addresses.  Configuration likely does not include all attached hardware");
					new ErrorMessageOverlayVM( new ConditionInfo( ConditionCodes.FX_FACILITY_MODULE_COUNT_DISMATCH, ConditionLocations.PopUpMessage_LatchAssignmentAddressDoesntExistInHubMemory, string.Join( ",", unexpectedAddresses) ), mDeviceInfo, PerformHardwareReviewAndFinish ).Launch();
					return;
				}

				ConditionInfo result;
				string instructions;

				// Example: expected [1,2,3] and reported [1,2,3] plus the marker leaves missing
				// and unexpected empty, but three is reported, so the result is
				// WRONG_ADDRESS_REPORTED. Reported [1] plus the marker does not contain three, so
				// the result is SUGGESTED_ADDRESS.
				if ( !hasUnassignedLatches )
				{
					result  = new ConditionInfo( ConditionCodes.FX_FACILITY_MODULE_CRITICAL_INFO_MISSING, ConditionLocations.PopUpMessage_LatchAssignmentAddressDoesntExistInHubMemory );
					instructions = "You should troubleshoot possible unresponsive latches before continuing.";
				}
				else if ( mReportedAddresses.Contains( mExpectedAddresses.Max() ) )
				{
					result = new ConditionInfo( ConditionCodes.FX_FACILITY_MODULE_WRONG_ADDRESS_REPORTED, ConditionLocations.PopUpMessage_LatchAssignmentAddressDoesntExistInHubMemory );
					instructions = "It looks like compartment electronics have been replaced.\nIf not, you should troubleshoot possible hardware problems.";
				}
				else
				{
					result = new ConditionInfo( ConditionCodes.FX_FACILITY_MODULE_SUGGESTED_ADDRESS, ConditionLocations.PopUpMessage_LatchAssignmentAddressDoesntExistInHubMemory );
					instructions = $"Continue with latch assignment if adding a new frame.\nOtherwise contact tech support to troubleshoot this issue.";
				}

				Log.Write( $"Prompting user for action after detecting abnormal condition: {result.DevInfo()}" );
				new DialogOverlayVM( $"WARNING: Possible hardware error condition.\n" +
									$"{instructions}\n" +
									$"{( missingExpectedAddresses.Count > 0 ? $"Missing=[{string.Join( ",", missingExpectedAddresses )}];" : string.Empty )}" +
									$"{( unexpectedAddresses.Count > 0 ? $"Unexpected=[{string.Join( ",", unexpectedAddresses )}]" : string.Empty )}\n\n" +
									$"({result.DevInfo()})",
					mDeviceInfo,
					r =>
					{
						// The first button, Troubleshoot, returns true and finishes without
						// assigning. The second continues the assignment at risk.
						if ( r )
							PerformHardwareReviewAndFinish();
						else
							NextTask();
					},
					GUIStrings.Troubleshoot,
					$"{GUIStrings.FxLatchAddressAssignment}\n(at risk)" ).Launch();
			});
		}

		private void LightDoorLeds()
		{
			ThreadHelper.BackgroundTaskWithErrorCallback( ConditionLocations.FxLatchAssignerVM_LightDoorLeds, NextTask, () =>
			{
				// Both LED arguments are amber solid. The completion callback moves on to the
				// door-opening prompt.
				DoorOperations.SetAllLeds( mDeviceInfo, LedStatesDralaNix.AmberSolid, LedStatesDralaNix.AmberSolid, () => NextTask() );
			} );
		}

		private void ResetAllLatchAddresses()
		{
			ThreadHelper.BackgroundTaskWithErrorCallback( ConditionLocations.FX_LATCH_ASSIGNER_VM_ResetAllLatchAddresses, NextTask, () =>
			{
				// Runs only after the user has confirmed the doors are open. It passes the
				// reported addresses, and the command result continues or aborts through
				// OnCommandResult.
				SendCommandToHardware( new ResetLatchAddressCommand( -1, x => { OnCommandResult( x, ConditionLocations.FX_LATCH_ASSIGNER_VM_ResetAllLatchAddresses ); }, true, mReportedAddresses ), ConditionLocations.FX_LATCH_ASSIGNER_VM_ResetAllLatchAddresses );
			} );
		}

		private void PromptUserToOpenDoorsWithKey()
		{
			var s = GUIStrings.FxLatchAssignerOpenDoorsWithKeyInstructions;
			// The instruction text is published as a sound request as well as shown in the dialog.
			// Cancelling here comes after StartProcess, so NextTask shows the error path.
			mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish( new SoundInfo( SoundFiles.Null, s ) );
			new DialogOverlayVM( $"{s}", mDeviceInfo, confirmed => { NextTask( new ConditionInfo( confirmed ? ConditionCodes.Success : ConditionCodes.ProcessCancelled, ConditionLocations.FX_LATCH_ASSIGNER_VM_PromptUserToOpenDoorsWithKey ) ); }, GUIStrings.Continue, GUIStrings.Cancel ).Launch();
		}

		private void GiveUserDoorClosingInstructions()
		{
			mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish( new SoundInfo( SoundFiles.Null, GUIStrings.FxLatchAssignmentDoorCloseShortInstructions + " " + GUIStrings.PressOkToStart ) );
			new MessageOverlayVM( GUIStrings.FxLatchAssignmentDoorCloseShortInstructions + " " + GUIStrings.PressOkToStart, mDeviceInfo, () => NextTask() ).Launch();
		}

		private void StartDoorClosingSequenceProcess()
		{
			CurrentInstructions = GUIStrings.FxLatchAssignment_CloseDoors;
			// Numbering starts at 1. Each response line goes to CheckSetAddressCommandResponse,
			// and completion goes to OnDoorClosingSequenceProcess, which reads the flags the
			// parser sets.
			var command = new SetLatchAddressSequentialCommand( 1, CheckSetAddressCommandResponse, OnDoorClosingSequenceProcess );
			SendCommandToHardware( command, ConditionLocations.FX_LATCH_ASSIGNER_VM_StartDoorClosingSequenceProcess );
		}

		/// <summary>
		/// Returns true for "OK" or when parsing throws, and false for every other line. Only the
		/// flags and the assigned list carry the outcome to the completion handler.
		/// </summary>
		private bool CheckSetAddressCommandResponse( string response )
		{
			try
			{
				var split = response.Split( ' ' );
				if ( split.Length == 3 )
				{
					// A three-token line whose first token is "<Address" and whose second parses
					// as 5 records address 5, colours that door and speaks "5".
					if ( split[0] == "<Address" && int.TryParse( split[1], out var address ) )
					{
						mAssignedAddresses.Add( address );
						LockerVM.SetDoorBackgroundBrush( address, mAssignedBrush );
						mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish( new SoundInfo( SoundFiles.Null, address.ToString() ) );
						// The flag is set once every expected address appears among the assigned
						// ones. Extra or repeated assignments do not clear it.
						if ( mExpectedAddresses.Except( mAssignedAddresses ).Count() == 0 )
						{
							mAllExpectedAddressesAssigned = true;
						}
					}
				}
				else
				{
					if ( response == "OK" )
					{
						return true;
					}
					// After a timeout, the log separates two cases: every expected address
					// assigned while the hardware waited for more, or some addresses still
					// missing.
					if ( response == "<Door Close Wait Timeout>" )
					{
						var remaining = mExpectedAddresses.Except( mAssignedAddresses ).ToList();
						Log.Write( $"Door close wait timeout. Assigned {mAssignedAddresses.Count} addresses.\nUnassigned addresses = {string.Join( ",", remaining )}" );
						if ( remaining.Count == 0 )
							Log.Write( Log.Type.Error, "Timeout even though all expected addresses were assigned.  The hardware thinks there are more latches than assigned" );
						else
							Log.Write( Log.Type.Error, "Timeout with unassigned addresses.  Possible causes: user delay, extra latches defined, dead/unresponsive latch, doors not open at start, doors closed simultaneously" );

						mUserDoorWaitTimedOut = true;
					}
					else if ( response.StartsWith( "<I2C" ) )
					{
						// Only this exact I2C timeout text counts as the end of the sequence. Any
						// other I2C line sets mError.
						if ( response == "<I2C ADD SEQ Response Timeout Address 127>" )
						{
							mAll127AddressesAssigned = true;
						}
						else
						{
							mError = true;
						}
					}
				}
				return false;
			}
			catch ( Exception e )
			{
				Log.Write( e );
				mError = true;
				return true;
			}
		}

		private void OnDoorClosingSequenceProcess( CommandResults result )
		{
			// The flags are checked in priority order: timeout, then error, then the address-127
			// end, then anything else. A timeout outranks an error seen in the same run.
			if ( mUserDoorWaitTimedOut )
			{
				mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish( new SoundInfo( SoundFiles.Null, GUIStrings.Timeout ) );
				if ( mAllExpectedAddressesAssigned )
				{
					CurrentInstructions = "All expected addresses were assigned, but hardware is still reporting unassigned latches.";
					NextTask( new ConditionInfo( ConditionCodes.FX_DOOR_LOCK_INITIALIZATION_INCOMPLETE, ConditionLocations.FX_LATCH_ASSIGNER_VM_OnDoorClosingSequenceProcess, "Expected addresses assigned" ) );
				}
				else
				{
					// A timeout with addresses still missing lets the user restart the whole
					// sequence instead of failing it.
					new DialogOverlayVM( $"{GUIStrings.FxLatchAddressAssignment}\n{GUIStrings.FxLatchAssignment_DoorCloseTimeout}", mDeviceInfo, x => OnRestartProcessResponse( x, ConditionLocations.FX_LATCH_ASSIGNER_VM_OnDoorClosingSequenceProcess ), GUIStrings.Restart, GUIStrings.Cancel ).Launch();
					CurrentInstructions = GUIStrings.FxLatchAssignment_DoorCloseTimeout;
				}
			}
			else if ( mError )
			{
				mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish( new SoundInfo( SoundFiles.Null, GUIStrings.Error ) );
				CurrentInstructions = GUIStrings.Error;
				NextTask( new ConditionInfo( ConditionCodes.INCORRECT_CONDITION_HELPER_CALL, ConditionLocations.FX_LATCH_ASSIGNER_VM_OnDoorClosingSequenceProcess ) );
			}
			else if ( mAll127AddressesAssigned )
			{
				// Reaching the end of the sequence without every expected address aborts and lists
				// the missing addresses. With all of them assigned, the run continues to the empty
				// queue and completes.
				if ( !mAllExpectedAddressesAssigned )
				{
					mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish( new SoundInfo( SoundFiles.Null, GUIStrings.MissingItems ) );
					CurrentInstructions = GUIStrings.MissingItems;
					NextTask( new ConditionInfo( ConditionCodes.FX_DOOR_LOCK_INITIALIZATION_INCOMPLETE, ConditionLocations.FX_LATCH_ASSIGNER_VM_OnDoorClosingSequenceProcess, "expected addresses NOT assigned: " + string.Join( ",", mExpectedAddresses.Except( mAssignedAddresses ) ) ) );
				}
				else
				{
					CurrentInstructions = GUIStrings.Success;
					NextTask();
				}
			}
			else
			{
				mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish( new SoundInfo( SoundFiles.Null, GUIStrings.Timeout ) );
				CurrentInstructions = GUIStrings.Error;
				NextTask( new ConditionInfo( ConditionCodes.FX_DOOR_LOCK_INITIALIZATION_INCOMPLETE, ConditionLocations.FX_LATCH_ASSIGNER_VM_OnDoorClosingSequenceProcess, "expected addresses NOT assigned: " + string.Join( ",", mExpectedAddresses.Except( mAssignedAddresses ) ) ) );
			}
		}

		private void OnRestartProcessResponse( bool restart, ConditionLocations location )
		{
			if ( restart )
			{
				// The rebuilt queue has no start warning, so it begins at StartProcess, which
				// resets flags and assigned addresses. Because mStartLogged is set, the Started
				// event is not logged again.
				mTaskList = new Queue<Action>( GetActionList( true ) );
				NextTask();
			}
			else
			{
				NextTask( new ConditionInfo( ConditionCodes.ProcessCancelled, location ) );
			}
		}

		private void OnCommandResult( CommandResults result, ConditionLocations location )
		{
			// Every non-success command result is reported as COMMUNICATIONS_ERROR at the given
			// location.
			NextTask( new ConditionInfo( result == CommandResults.Success ? ConditionCodes.Success : ConditionCodes.COMMUNICATIONS_ERROR, location ) );
		}

		private void SendCommandToHardware( IHardwareCommandProvider command, ConditionLocations location )
		{
			// The command is sent on a background task. A failure of that task aborts with
			// BACKGROUND_PROCESS_ERROR. Otherwise the command's own callbacks must continue the
			// sequence.
			ThreadHelper.BackgroundTaskWithDisplayHandler(
				location,
				mDeviceInfo,
				() => mLockerHubHardware.HardwareLayer.DoorControlInterface.SendCommandToDevice( command ),
				() => NextTask( new ConditionInfo( ConditionCodes.BACKGROUND_PROCESS_ERROR, location ) ) );
		}

		/// <summary>
		/// These four flags are written only by CheckSetAddressCommandResponse, read by
		/// OnDoorClosingSequenceProcess and cleared by StartProcess.
		/// </summary>
		private bool mUserDoorWaitTimedOut;
		private bool mAllExpectedAddressesAssigned;
		private bool mAll127AddressesAssigned;
		private bool mError;

		/// <summary>
		/// Should perform a diagnosis and potentially shutdown this process early but be safe and continue
		/// </summary>
		private void PerformHardwareReviewAndFinish()
		{
			try
			{
				mRestartRequired = false;
				// If any link in the chain is null, the comparison is also not Success, so a
				// restart stays required.
				if ( mDeviceInfo.HardwareLayer?.HardwareInterface?.InitializeResult?.Condition != ConditionCodes.Success )
					mRestartRequired = true;

				mDeviceInfo.SaveEventLogToDatabase( ConfigurationLogBuilder.Completed( mDeviceInfo.EventInfo, GUIStrings.SkippingLatchAssignment ) );
			}
			catch ( Exception e )
			{
				Log.Write( e );
			}
			finally
			{
				// Runs in finally, so the process ends even when the review or logging throws.
				OnFinished();
			}
		}
		#endregion
	}
}
