/*
 * Drives the reports editor: each selected report is checked against the employee's permissions
 * and, if allowed, rebuilt into CurrentReport, which the four commands can run, customize, share
 * or schedule. Saving starts in GetUpdate, which stores the caller's callback and opens overlays;
 * their confirm handlers build a WcfReport from the serialized report nodes and pass it to that
 * callback inside a ReportGuiUpdater. Sharing takes two steps: ShareReportExecute only sets
 * PendingShare, and the next save clears the owner. Most members dereference mCurrentReportType,
 * so SelectedObjectChanged must have set it first.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Input;
using Common;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Reports.ReportDisplay;
using ToolControlGUI.Shared;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports
{
	public class ReportsVM : AbstractMainEditorVM
	{
		/// <summary>
		/// Set by SelectedObjectChanged; null until a report is selected and again after an empty
		/// selection.
		/// </summary>
		private ReportSelection mCurrentReportType;
		/// <summary>
		/// Callback given to GetUpdate, kept until an overlay confirm handler has a WcfReport to
		/// send.
		/// </summary>
		private Action<IGuiUpdaterManager> mUpdaterCallback;
		private bool mCanSchedule;
		/// <summary>
		/// True after a save as a new report, false after a rename or update.
		/// </summary>
		public bool IsNewReport { get; set; }

		public ReportsVM(IDisplayManagerInfo info) : base(info, 0, true)
		{
			RunReportCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.Report_Run, HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => RunReportCanExecute(),
				ExecuteDelegate = x => RunReportExecute()
			};

			CustomizeReportCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.Report_Customize, HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => CustomizeReportCanExecute(),
				ExecuteDelegate = x => CustomizeReportExecute()
			};

			ShareReportCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.Report_Share, HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => ShareReportCanExecute(),
				ExecuteDelegate =  x => ShareReportExecute()
			};
			
			ScheduleReportCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.Report_Schedule, HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => ScheduleReportCanExecute(),
				ExecuteDelegate = x => ScheduleReportExecute()
			};
			
		}

		public ICommand RunReportCommand { get; }
		public ICommand CustomizeReportCommand { get; }
		public ICommand ShareReportCommand { get;  }
		public ICommand ScheduleReportCommand { get; }

		private AbstractReport mCurrentReport;
		public AbstractReport CurrentReport
		{
			get { return mCurrentReport; }
			set
			{
				if (value != mCurrentReport)
				{
					mCurrentReport = value;
					OnPropertyChanged("CurrentReport");
				}
			}
		}

		private bool mCanEditInfo;
		public bool CanEditInfo
		{
			get { return mCanEditInfo; }
			set
			{
				if (value != mCanEditInfo)
				{
					mCanEditInfo = value;
					OnPropertyChanged("CanEditInfo");
				}
			}
		}

		private bool mCanShare;
		public bool CanShare
		{
			get { return mCanShare; }
			set
			{
				if (value != mCanShare)
				{
					mCanShare = value;
					OnPropertyChanged("CanShare");
				}
			}
		}

		private bool mPendingShare;
		public bool PendingShare
		{
			get { return mPendingShare; }
			set
			{
				if (value != mPendingShare)
				{
					mPendingShare = value;
					OnPropertyChanged("PendingShare");
				}
			}
		}
		
		/// <summary>
		/// A shared report (no owner) needs the share permission, while an owned report must belong
		/// to the current employee. With no selection or a built-in report the result is false.
		/// Because &amp;&amp; binds tighter than ||, the owner match alone is enough.
		/// </summary>
		public override bool CanAddRemoveSelectedItem()
		{
			if (mCurrentReportType == null)
				return false;
			if (mCurrentReportType.IsBuiltInReport)
				return false;
			if ((CanShare && mCurrentReportType.Owner == null) || mCurrentReportType.Owner == Info.CurrentEmployee.Id)
				return true;
			return false;
		}

		/// <summary>
		/// Also guards RunReportExecute, which uses CurrentReport without a null check.
		/// </summary>
		private bool RunReportCanExecute()
		{
			return CanEditInfo && CurrentReport != null;
		}

		private void RunReportExecute()
		{
			AbstractReportDisplayVM displayVM;

			// Each listed report type gets its own display view model, and any other type falls
			// back to GenericReportDisplayVM. The result opens in an overlay titled with the
			// report name.
			switch (mCurrentReport.ReportType)
			{
				case ReportTypes.EventHistory:
					displayVM = new EventHistoryVM(Info, CurrentReport);
					break;
				case ReportTypes.ToolInventory:
					displayVM = new ToolInventoryStatesVM(Info, CurrentReport);
					break;
				case ReportTypes.ToolsInProcess:
					displayVM = new InProcessStatesVM(Info, CurrentReport);
					break;
				case ReportTypes.ToolMaintenance:
					displayVM = new MaintenanceStatesVM(Info, CurrentReport);
					break;
				case ReportTypes.ToolsIssued:
					displayVM = new ToolIssuedStatesVM(Info, CurrentReport);
					break;
				case ReportTypes.ToolStatus:
					displayVM = new ToolStatusStatesVM(Info, CurrentReport);
					break;
				default:
					displayVM = new GenericReportDisplayVM(Info, CurrentReport);
					break;
			}
			var overlayVM = new StandardOverlayVM(Info, mCurrentReport.Name, displayVM);
			overlayVM.Launch();
		}

		private bool CustomizeReportCanExecute()
		{
			return CanEditInfo;
		}
		private void CustomizeReportExecute()
		{
				// The template selector picks EditTemplate only while IsChanged is true.
				// RefreshTemplate then rebuilds CurrentReport from the stored selection, so
				// editing starts from the saved definition.
				IsChanged = true;
				RefreshTemplate();
		}

		private bool ShareReportCanExecute()
		{
			// Only the owner of a private, non-built-in report may share it, and only with the
			// share permission read from the root location.
			return mCurrentReportType != null 
			       && mCurrentReportType.Owner != null 
			       && !mCurrentReportType.IsBuiltInReport 
			       && mCurrentReportType.Owner == Info.CurrentEmployee.Id 
			       && CanShare;
		}

		private void ShareReportExecute()
		{
			// Opens the editor if it is not already open. The owner is cleared later, when
			// OnSaveReportConfirm or OnUpdate sees PendingShare.
			if (!IsChanged)
			{
				IsChanged = true;
				RefreshTemplate();
			}
				
			PendingShare = true;

			var overlayVM = new MessageOverlayVM(GUIStrings.ReportShareAreYouSure, Info);
			overlayVM.Launch();
		}

		private bool ScheduleReportCanExecute()
		{
			// Blocked while there are unsaved edits, because the schedule refers to the stored
			// report by mCurrentReportType.Id.
			return CanEditInfo && !IsChanged && mCanSchedule;
		}

		private void ScheduleReportExecute()
		{
			var overlayVM = new ScheduleReportVM(Info, mCurrentReportType.Id, CurrentReport.Name, OnScheduleReportConfirm);
			overlayVM.Launch();
		}

		private void OnScheduleReportConfirm(WcfScheduledReport report)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Scheduled_Report, Info, () =>
			{
				// A null report sends nothing and shows no message. Exceptions go to
				// ExceptionDisplayHandler under Scheduled_Report.
				if (report != null)
				{
					var updater = new ScheduledReportGuiUpdater(report);
					updater.SendUpdateToService(Info);

					var overlayVM = new MessageOverlayVM(GUIStrings.ScheduledReportSuccessfully, Info);
					overlayVM.Launch();
				}

			}, null);
		}

		public override void SelectedObjectChanged(IScreenObject newSelection)
		{
			mCurrentReportType = (ReportSelection)newSelection;
			// On a null selection the field is cleared and the method returns before the
			// permission check and before base.SelectedObjectChanged.
			if (newSelection == null)
				return;
			// Also refreshes CanShare and mCanSchedule. Without the report's permission,
			// CurrentReport and IsChanged are cleared so Run and Customize stay disabled.
			CanEditInfo = VerifyPermission();
			if (CanEditInfo)
				RefreshTemplate();
			else
			{
				CurrentReport = null;
				IsChanged = false;
			}
			
			base.SelectedObjectChanged(newSelection);
		}

		/// <summary>
		/// Reads combined permission flags in one connection, once for the current location and
		/// once for the root location, indexing each array by enum value. Share comes from the root
		/// set; schedule and the report type's required permission come from the current-location
		/// set.
		/// </summary>
		private bool VerifyPermission()
		{
			bool[] perms, globalPerms;

			using (DbConnection cn = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				cn.Open();
				ProfileDb profileDb = new ProfileDb(cn, false);
				perms = profileDb.GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, Info.CurrentLocation.Id);
				globalPerms = profileDb.GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID);
			}

			CanShare = globalPerms[(int) Permissions.Customizable_Reports_Share];
			mCanSchedule = perms[(int) Permissions.Customizable_Reports_Schedule];

			Permissions requiredPerm = mCurrentReportType.ReportType.GetRequiredPermission();
			return perms[(int) requiredPerm];
		}

		protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
		{
			return Info.CurrentLocation.Id;
		}

		public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
		{
			// Reports success at once and builds nothing; new reports are saved through GetUpdate
			// instead.
			OnCreateNewResult(true);
		}


		public override void GetUpdate(Action<IGuiUpdaterManager> callback)
		{
			// Saving works only in the admin client. Elsewhere a message is shown and the callback
			// is neither stored nor called.
			if (Info.GuiType != GuiTypes.AdminClient)
			{
				var msgVM = new MessageOverlayVM(GUIStrings.Save + ": " + GUIStrings.NotSupported, Info);
				msgVM.Launch();
				return;
			}

			mUpdaterCallback = callback;

			// An owned custom report, or any custom report when the user can share, gets Rename,
			// Update and New choices. Built-in reports, and shared ones without share permission,
			// can only be saved as new.
			if (!mCurrentReportType.IsBuiltInReport && (mCurrentReportType.Owner != null || mCanShare))
			{
				var options = new List<ScreenObjectSelectorDisplay>
				{
					new ScreenObjectSelectorDisplay(new NameId(0, GUIStrings.Rename), x => OnRename(), Info),
					new ScreenObjectSelectorDisplay(new NameId(1, GUIStrings.Update), x => OnUpdate(CurrentReport.Name, CurrentReport.Description), Info),
					new ScreenObjectSelectorDisplay(new NameId(2, GUIStrings.New), x => OnNew(), Info)
				};
				var overlayVM = new DialogMultiButtonVM(Info, GUIStrings.Select + ": " + GUIStrings.Change, options);
				overlayVM.Launch();
			}
			
			else
			{
				var overlayVM = new SaveReportOverlayVM(Info, OnSaveReportConfirm);
				overlayVM.Launch();
			}
		}

		private void OnSaveReportConfirm(SaveReportData data)
		{
			// Null data sends nothing. A new report gets id -1 and the current employee as owner,
			// unless a pending share clears the owner.
			if (data != null)
			{
				ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Report_Get_Update, Info, () =>
				{
					IsNewReport = true;
					WcfReport report = new WcfReport(-1, data.ReportName, data.ReportDescription, mCurrentReportType.ReportType, Info.CurrentEmployee.Id, CurrentReport.DataContractSerializeReportNodes(), false);
					if (PendingShare)
					{
						report.Owner = null;
						PendingShare = false;
					}
					mUpdaterCallback?.Invoke(new ReportGuiUpdater(report));

				}, null);
			}
		}

		/// <summary>
		/// Opens the save dialog pre-filled with the current name and description. Confirmed values
		/// go to OnUpdate; a null result does nothing.
		/// </summary>
		private void OnRename()
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Report_Rename, Info, () =>
			{
				IsNewReport = false;
				var overlayVM = new SaveReportOverlayVM(Info, (data) =>
				{
					if (data != null)
						OnUpdate(data.ReportName, data.ReportDescription);
				}) {ReportName =  CurrentReport.Name, ReportDescription = CurrentReport.Description};
				overlayVM.Launch();
			}, null);
		}


		/// <summary>
		/// Overwrites the selected report, keeping its id and owner but taking the given name and
		/// description and the current nodes serialized.
		/// </summary>
		private void OnUpdate(string name, string description)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Report_Name_Update, Info, () =>
			{
				IsNewReport = false;
				WcfReport report = new WcfReport(mCurrentReportType.Id, name, description, mCurrentReportType.ReportType, mCurrentReportType.Owner, CurrentReport.DataContractSerializeReportNodes(), false);
				if (PendingShare)
				{
					report.Owner = null;
					PendingShare = false;
				}
				mUpdaterCallback?.Invoke(new ReportGuiUpdater(report));

			}, null);
		}

		/// <summary>
		/// Save-as-new path from the options dialog, sharing OnSaveReportConfirm with the plain
		/// save.
		/// </summary>
		private void OnNew()
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Report_New, Info, () =>
			{
				var overlayVM = new SaveReportOverlayVM(Info, OnSaveReportConfirm);
				overlayVM.Launch();
			}, null);
		}

		public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
		{
			// Carries the selection's id, type and owner with no node data and the final flag set
			// to true.
			return new ReportGuiUpdater(new WcfReport(mCurrentReportType.Id, CurrentReport.Name, CurrentReport.Description, mCurrentReportType.ReportType, mCurrentReportType.Owner, null, true));
		}

		public override void ClearChanges()
		{
			// Rebuilding from the stored selection drops edits. PendingShare is cleared so an
			// unconfirmed share cannot apply to a later save.
			if(mCurrentReportType != null)
				RefreshTemplate();
			base.ClearChanges();
			PendingShare = false;
		}

		private void RefreshTemplate()
		{
			// A built-in report is requested with id 0 and a custom one with its selection id;
			// culture is the invariant name and the time zone is the local one.
			var data = new WcfReportRequestData(mCurrentReportType.ReportType, Info.DbConnectionString, 
				System.Globalization.CultureInfo.InvariantCulture.Name, TimeZoneInfo.Local.Id, Info.CurrentLocation.Id,
				null, mCurrentReportType.IsBuiltInReport ? 0 : mCurrentReportType.Id);

			// A custom report is rebuilt from its stored serialized node tree and takes its name
			// and description from the selection. If deserializing or building fails, the error is
			// logged and shown, and CurrentReport keeps its previous value.
			if (!mCurrentReportType.IsBuiltInReport)
			{
				try
				{
					ReportTreeNode blueprint = AbstractReport.DataContractDeserializeReportNodes(mCurrentReportType.Data);
					CurrentReport = ReportFactory.CreateReport(data, blueprint, true);
					CurrentReport.Name = mCurrentReportType.Name;
					CurrentReport.Description = mCurrentReportType.Description;
				}
				catch (Exception e)
				{
					Log.Write($"Failed to create custom report and deserialize its data: {e}");
					var overlayVM = new MessageOverlayVM(GUIStrings.ReportCustomLoadFailed, Info);
					overlayVM.Launch();
				}
			}
			else
			{
				CurrentReport = ReportFactory.CreateReport(data, null, true);
			}

		
		}
	}
}
