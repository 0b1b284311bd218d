/*
 * Drives a bulk custody transfer of issued tools from their current holder to a recipient, as a
 * progress-logged dialog flow. Each public TransferCustody overload calls
 * TransferCustody_Internal. That method checks which values are still missing: the from-employee,
 * the candidate tools, the chosen tools and the recipient. It launches the picker for the first
 * missing one. Each picker callback fills in that value and re-enters TransferCustody_Internal on
 * a background task through TransferCustodyAsyncHandler. Once tools and recipient are both known,
 * the recipient's certifications are checked and the issued-tool records are updated one device
 * location at a time, with results gathered in ToolsTransferred and ToolsNotTransferred.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Windows;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Task = System.Threading.Tasks.Task;

namespace ToolControlGUI.Tools.IssuedTools
{
	public class CustodyBulkTransferVM : AbstractProgressLogVM
	{
		#region ---------- properties ------------
		/// <summary>
		/// Filled one device-location group at a time during the update pass; its count drives the
		/// progress bar.
		/// </summary>
		public List<ToolDisplay> ToolsTransferred { get; } = new List<ToolDisplay>();

		/// <summary>
		/// Tools whose whole device-location group failed to update; any entry here switches the
		/// final report to the partial-failure message.
		/// </summary>
		public List<ToolDisplay> ToolsNotTransferred { get; } = new List<ToolDisplay>();
		#endregion

		#region -------------- fields -----------
		private readonly IDisplayManagerInfo mInfo;


		/// <summary>
		/// Tools the user may choose from. Null until given to the constructor or loaded for the
		/// chosen from-employee; while it is null and no tools are chosen, the flow asks for the
		/// from-employee first.
		/// </summary>
		private List<ToolDisplay> mToolTransferCandidates;
		/// <summary>
		/// -1 means no local device, so the current location becomes the transfer location.
		/// </summary>
		private readonly int mLocalDeviceId;
		/// <summary>
		/// Cleared after its first call in OnFinished, so it runs at most once.
		/// </summary>
		private Action mFinishedCallback;
		#endregion

		#region ----------- constructor ---------
		public CustodyBulkTransferVM(IDisplayManagerInfo info,
			Action finishedCallback,
			List<ToolDisplay> toolTransferCandidates = null,
			int localDeviceId = -1)
			: base(GUIStrings.CustodyTransfer, info)
		{
			mInfo = info;
			mToolTransferCandidates = toolTransferCandidates;
			mLocalDeviceId = localDeviceId;
			mFinishedCallback = finishedCallback;
		}
		#endregion

		#region -------------- methods ----------

		/// <summary>
		/// Offers only employees holding issued tools whose home location is the transfer location,
		/// and hands the chosen one to callback.
		/// </summary>
		private void LaunchXfrFromEmployeePicker(WcfLocation xfrLocation, Action<WcfEmployee> callback)
		{
			LaunchEmployeePicker(ConditionLocations.BulkTransferCustodyGetXfrFromEmployee,
				GUIStrings.SelectTransferCustodyFromEmployee,
				dbConnection => new WcfEmployeeGetter(dbConnection).FilterByIssuedToolAndToolHomeLocationId(xfrLocation.Id),
				GUIStrings.IssuedTools + ": " + GUIStrings.NotFound +
				" (" + xfrLocation.DisplayName + ")",
				callback);
		}

		/// <summary>
		/// Lists recipients who hold device access at every home location of the chosen tools and,
		/// where needed, every certification those tools require.
		/// </summary>
		private void LaunchXfrToEmployeePicker(List<ToolDisplay> toolsToTransfer, IScreenObject xfrFromEmployee, Action<WcfEmployee> callback)
		{
			var toolsWithCertifications = new List<ToolDisplay>();
			var requiredCertIds = new List<int>();
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				var mtGetter = new MasterTools_CertificationsGetter(dbConnection);
				foreach (var t in toolsToTransfer)
				{
					// Certifications count only where the home location's type supports them;
					// other tools add no requirement.
					if (t.HomeLocation.LocationType.SupportsCertification())
					{
						var requiredCerts = t.RequiredCertifications(mtGetter);
						if (requiredCerts.Any())
						{
							toolsWithCertifications.Add(t);
							requiredCertIds.AddRange(requiredCerts.Select(c=> c.Id2));
						}
					}
				}
				// Distinct so each certification filters the list once in the getter below; two
				// tools both needing cert 7 give a single pass for 7.
				requiredCertIds = requiredCertIds.Distinct().ToList();
			}
			// The empty-list message mentions certifications only when some are required.
			var certDescriptionAddendum = requiredCertIds.Any()
				? GUIStrings.ToolCustodyTransferToEmployeeMustHaveDeviceAccessForAllAndCertifications
				: GUIStrings.ToolCustodyTransferToEmployeeMustHaveDeviceAccessForAll;
			LaunchEmployeePicker(ConditionLocations.BulkTransferCustodyGetXfrTo,
				GUIStrings.Select + ": " + GUIStrings.Recipient,
				dbConnection =>
				{
					var homeLocationIds = toolsToTransfer.Select(t => t.HomeLocation.Id).Distinct().ToList();
					// The recipient must hold device access at every distinct home
					// location of the selected tools. The current holder is excluded. When
					// xfrFromEmployee is null, nobody is excluded.
					var employees = new WcfEmployeeGetter(dbConnection).FilterByPermissionAtAllLocations(Permissions.DeviceAccess,
						homeLocationIds).Where(e => e.Id != xfrFromEmployee?.Id).ToList();
					// Each required certification narrows the list in turn, stopping once nobody
					// is left. Example: 4 permitted employees and certs 7 and 9; 3 hold cert 7 and
					// 2 of those hold cert 9, so 2 remain.
					if (employees.Any() && requiredCertIds.Any())
					{
						var permittedCount = employees.Count;
						var employeeCertificationsGetter = new EmployeeCertificationsGetter(dbConnection);
						foreach (var certId in requiredCertIds)
						{
							var employeesWithCert = employeeCertificationsGetter.FilterByCertificationId(certId).Select(ec => ec.Id1);
							employees = employees.Where(e => employeesWithCert.Contains(e.Id)).ToList();
							if (!employees.Any())
							{
								break;
							}
						}
						// The notice appears only when certifications removed some but not all
						// candidates. With none left, the picker shows its empty-list message
						// instead.
						if (employees.Any() && employees.Count < permittedCount)
						{
							using (var resetEvent = new ManualResetEvent(false))
							{
								new MessageOverlayVM(GUIStrings.SelectedToolsRequireEmployeeCertification + Environment.NewLine +
									GUIStrings.Tools + ": " + string.Join(", ", toolsWithCertifications.Select(t => t.PrimaryGridData)),
									mInfo, () => resetEvent.Set(), 0, false, true).Launch();
								// Blocks the thread running this getter until the overlay's
								// callback sets the event, so the picker appears only after the
								// notice is dismissed.
								resetEvent.WaitOne();
							}
						}
					}
					return employees;
				},
				GUIStrings.Employees + ": " + GUIStrings.NotFound +
				" (" + GUIStrings.InsufficientPermissions + ")" + Environment.NewLine + certDescriptionAddendum,
				callback);
		}

		/// <summary>
		/// Shared picker: logs the prompt and runs employeeGetter on a freshly opened connection.
		/// It then either reports an empty result and cancels, or shows a single-choice list sorted
		/// by display name.
		/// </summary>
		private void LaunchEmployeePicker(ConditionLocations conditionLocation, 
			string userPrompt, 
			Func<DbConnection, IEnumerable<WcfEmployee>> employeeGetter, 
			string zeroItemsErrorMessage, 
			Action<WcfEmployee> callback)
		{
			UpdateProgress(userPrompt);
			mInfo.ErrorHandlerFactory.Invoke(() =>
			{
				using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
				{
					dbConnection.Open();
					var employees = employeeGetter(dbConnection);

					// No candidates ends the flow, because the overlay's close action is
					// CancelCommandExecute.
					if (employees.Count() == 0)
					{
						RefreshProgressBar(zeroItemsErrorMessage, true);
						new MessageOverlayVM(zeroItemsErrorMessage, mInfo, CancelCommandExecute, 0, false, true).Launch();
						return;
					}

					(new MultiItemSelectVM(mInfo,
						userPrompt,
						employees.Select(e => new SelectableScreenObject(e)).OrderBy(e => e.DisplayName),
						items =>
						{
							ExceptionHelper.ExceptionDisplayHandler(conditionLocation, mInfo, () =>
							{
								// Only the first selected item is used; anything that is not a
								// WcfEmployee, including a null result, is treated as a cancel.
								if (items?.FirstOrDefault() is WcfEmployee selectedEmp)
								{
									RefreshProgressBar(": " + selectedEmp.DisplayName, true);
									callback(selectedEmp);
								}
								else
								{
									RefreshProgressBar(": " + GUIStrings.Cancelled, true);
									CancelCommandExecute();
								}
							});
						},
						allowSearchBar: mInfo.GuiType.DisplayIsLarge())).Launch();
				}
			}, conditionLocation);
		}

		/// <summary>
		/// Shows the candidate tools split into those the current employee may move and those shown
		/// but not selectable, then passes the chosen ones to callback.
		/// </summary>
		private void LaunchToolPicker(string xfrSummary, IScreenObject xfrFromEmployee, WcfEmployee xfrToEmployee, Action<List<ToolDisplay>> callback)
		{
			mInfo.ErrorHandlerFactory.Invoke(() =>
			{
				var userPrompt = GUIStrings.Confirm + ": " + GUIStrings.CustodyTransfer + " (" + xfrSummary + ")";
				UpdateProgress(userPrompt);
				var canAdvanceHomeLocationIds = new List<int>();
				// Without a connection string the allowed list stays empty, so every candidate is
				// shown but none can be chosen.
				if (mInfo.DbConnectionString != null)
				{
					using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
					{
						dbConnection.Open();
						var locationTreeDb = new LocationTreeDb(dbConnection);
						// A candidate tool can be chosen only if the current employee may change the
						// issued state of tools at the tool's home location.
						// The remaining tools are passed as the first list and are refused by the
						// selection predicate below.
						canAdvanceHomeLocationIds.AddRange(mToolTransferCandidates.Select(t => t.HomeLocation.Id).Distinct().Where(
							locId => locationTreeDb.PermissionCheck(mInfo.CurrentEmployee.Id, locId,
								Permissions.AdminOverrideToolIssuedState)));
					}
				}
				(new ToolSelectVM<ToolDisplay>(mInfo, userPrompt,
					GUIStrings.From + ": " + (xfrFromEmployee?.DisplayName??GUIStrings.MultipleEmployees) + " 🡆", "🡆 " + GUIStrings.To + ": " + (xfrToEmployee?.DisplayName??GUIStrings.Recipient), 
					GUIStrings.Continue,
					mToolTransferCandidates.Where(tc=>!canAdvanceHomeLocationIds.Contains(tc.HomeLocation.Id)),
					mToolTransferCandidates.Where(tc => canAdvanceHomeLocationIds.Contains(tc.HomeLocation.Id)),
					(selectedItems) =>
					{
						ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BulkTransferCustodyToolSelection, mInfo, () => 
						{
							// A null selection means the user backed out, and the flow is
							// cancelled.
							if (selectedItems != null)
							{
								RefreshProgressBar(string.Format(": {0} = {1}", GUIStrings.Tools, selectedItems.Count), true);
								callback(selectedItems.Cast<ToolDisplay>().ToList());
							}
							else
							{
								RefreshProgressBar(": " + GUIStrings.Cancelled, true);
								CancelCommandExecute();
							}
						});
					},
					tool => tool != null && canAdvanceHomeLocationIds.Contains(tool.HomeLocation.Id))).Launch();		
			}, ConditionLocations.BulkTransferCustodyToolSelection);
		}

		/// <summary>
		/// Starts from nothing: the from-employee is picked first, unless candidates were passed to
		/// the constructor, in which case the tool picker comes first.
		/// </summary>
		public void TransferCustody()
		{
			if (mInfo.DbConnectionString == null)
			{
				throw new NotSupportedException("A database connection is required!");
			}
			TransferCustody_Internal();
		}

		/// <summary>
		/// Starts with a known holder, whose issued tools at the transfer location become the
		/// candidates unless candidates were given to the constructor.
		/// </summary>
		public void TransferCustody(IScreenObject xfrFromEmployee)
		{
			if (mInfo.DbConnectionString == null)
			{
				throw new NotSupportedException("A database connection is required!");
			}
			TransferCustody_Internal(null, xfrFromEmployee); 
        }

        /// <summary>
        /// With both tools and recipient given, the internal pass goes straight to the
        /// certification check and the update.
        /// </summary>
        public void TransferCustody(List<ToolDisplay> toolsToTransfer, WcfEmployee xfrToEmployee)
        {
            TransferCustody_Internal(null, null, toolsToTransfer, xfrToEmployee);
        }

        /// <summary>
        /// One pass of the flow: derives the transfer location, builds a summary text, then either
        /// performs the transfer or launches the picker for the first missing value. Every picker
        /// callback re-enters here with one more argument set, and xfrLocation is passed as null
        /// each time, so it is derived again on every pass.
        /// </summary>
        private void TransferCustody_Internal(WcfLocation xfrLocation = null, IScreenObject xfrFromEmployee = null, List<ToolDisplay> toolsToTransfer = null, WcfEmployee xfrToEmployee = null)
        {
            if (xfrLocation == null)
            {
                // The current location is used when it is the local device or when no local device
                // was given. It is also used when LocationTreeDb.IsDescendant holds for the pair
                // (current location, local device); otherwise the local device's own location
                // record is loaded.
                if (mInfo.CurrentLocation.Id == mLocalDeviceId || mLocalDeviceId == -1)
                {
                    xfrLocation = mInfo.CurrentLocation;
                }
                else
                {
                    using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        dbConnection.Open();
                        var locationTreeDb = new LocationTreeDb(dbConnection);
                        if (locationTreeDb.IsDescendant(new WcfIdRelation { Id1 = mInfo.CurrentLocation.Id, Id2 = mLocalDeviceId }))
                        {
                            xfrLocation = mInfo.CurrentLocation;
                        }
                        else
                        {
                            var locationGetter = new WcfLocationGetter(dbConnection);
                            xfrLocation = locationGetter.GetByPrimaryKey(mLocalDeviceId);
                        }
                    }
                }
            }
            var xfrSummaryBuilder = new System.Text.StringBuilder();
            if (xfrFromEmployee != null)
            {
                xfrSummaryBuilder.Append(xfrFromEmployee.DisplayName + " ");
            }
			else if (toolsToTransfer?.GroupBy(t => t.IssuedTool.Employee.Id).Count() > 1)
			{
				xfrSummaryBuilder.Append(GUIStrings.MultipleEmployees + " ");
			}
			else
			{
				xfrSummaryBuilder.Append(GUIStrings.ResponsibleEmployee + " (" + GUIStrings.Current + ") ");
			}
			if (xfrToEmployee != null)
            {
                xfrSummaryBuilder.Append("🡆 " + xfrToEmployee.DisplayName);
            }
            else
            {
                xfrSummaryBuilder.Append("🡆 " + GUIStrings.Recipient);
			}
			xfrSummaryBuilder.Append(" @ " + xfrLocation.DisplayName);

			var xfrSummary = xfrSummaryBuilder.ToString();
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                try
                {
                    if (toolsToTransfer != null && xfrToEmployee != null)
                    {
                        using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            dbConnection.Open();
                            var employeeCertificationsGetter = new EmployeeCertificationsGetter(dbConnection);
                            var employeeCertIds = employeeCertificationsGetter.FilterByEmployeeId(xfrToEmployee.Id).Select(ec => ec.Id2).ToList();

                            var masterToolCertificationsGetter = new MasterTools_CertificationsGetter(dbConnection);
                            // Every tool is checked before any update is made, so one missing
                            // certification aborts the whole transfer with a validation exception.
                            foreach (var t in toolsToTransfer)
                            {
                                if (t.HomeLocation.LocationType.SupportsCertification())
                                {
                                    var requiredCertIds = t.RequiredCertifications(masterToolCertificationsGetter).Select(mtc => mtc.Id2);
                                    // Fails if the recipient lacks any required id; required {7,
                                    // 9} with held {7} leaves 9, so the tool is rejected.
                                    if (requiredCertIds.Except(employeeCertIds).Any())
                                    {
                                        var validationError = new List<ValidationError>();
                                        validationError.Add(new ValidationError(t.Id, ValidationErrorTypes.UserInputCheck, FieldTypes.EmployeeId, xfrToEmployee.Id.ToString(), xfrToEmployee.DisplayName + " does not have required certification(s) for " + t.PrimaryGridData));
                                        throw new ToolControlValidationException(ConditionLocations.BulkTransferCustodyMain, validationError);
                                    }
                                }
                            }
                        }
                        UpdateProgress(GUIStrings.Start + ": " + xfrSummary);
                        UpdateProgress(GUIStrings.CustodyTransfer);
                        RefreshProgressBar(0, toolsToTransfer.Count, true);
                        // One updater call per device location; a failure moves that whole group
                        // to ToolsNotTransferred and the loop continues. Example: 5 tools, 3 on
                        // device A and 2 on device B; if B fails, the report shows success 3/5 and
                        // failed 2/5.
                        var groupedToolsByLocationId = toolsToTransfer.GroupBy(t => t.ToolInfo.DeviceLocationID);
                        // A single timestamp is shared by every record in this transfer.
                        var logTime = DateTime.UtcNow;
                        foreach (var toolGroup in groupedToolsByLocationId)
                        {
                            try
                            {
                                var toolChangeUpdates = toolGroup.Select(t =>
                                {
                                    // Each update starts from Copy() of the current issued record,
                                    // with only the employee and issued time replaced, and records
                                    // the current employee as the one making the change.
                                    var issuedTool = t.IssuedTool.IssuedTool.Copy();
                                    issuedTool.EmployeeId = xfrToEmployee.Id;
                                    issuedTool.IssuedTime = logTime;
                                    return new WcfToolChangeUpdate(t.Id, issuedTool: new WcfIssuedToolUpdate(issuedTool, mInfo.CurrentEmployee.Id));
                                }).ToList();
                                ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, toolChangeUpdates, toolGroup.Key, mLocalDeviceId);
                                ToolsTransferred.AddRange(toolGroup.Select(t => t));
                                RefreshProgressBar(ToolsTransferred.Count, toolsToTransfer.Count, true);
                            }
                            catch (Exception)
                            {
                                ToolsNotTransferred.AddRange(toolGroup.Select(t => t));
							}
						}

						if (ToolsNotTransferred.Count == 0)
						{
							UpdateProgress(GUIStrings.Complete + ": " + GUIStrings.Success + " (" + xfrSummary + ")");
							new MessageOverlayVM(GUIStrings.Complete + ": " + GUIStrings.Success, mInfo, CancelCommandExecute).Launch();
						}
						else
						{
							// One name per failed device location, taken from the first tool in
							// its group.
							var failedLocationNames = ToolsNotTransferred.GroupBy(t => t.ToolInfo.DeviceLocationID).Select(d => d.First().HomeLocationPathRoot);
							UpdateProgress(GUIStrings.Finished + " (" + GUIStrings.CommunicationFailure + "): " + GUIStrings.OperationMustBeCompletedLocally + Environment.NewLine + string.Join(Environment.NewLine, failedLocationNames.Select(d => "   " + GUIStrings.Failed + " - " + d)));
							new MessageOverlayVM(GUIStrings.CustodyTransfer + ": (" + xfrSummary + ")"
								+ (ToolsTransferred.Count == 0 ? string.Empty : $"{Environment.NewLine} - {GUIStrings.Success} = {ToolsTransferred.Count}/{toolsToTransfer.Count}")
								+ $"{Environment.NewLine} - {GUIStrings.Failed} = {ToolsNotTransferred.Count}/{toolsToTransfer.Count} ({GUIStrings.OperationMustBeCompletedLocally}){Environment.NewLine}      " + 
								string.Join(", ", failedLocationNames),
								mInfo).Launch();
						}
					}
					else
					{
						// No tools chosen and no candidates yet, so the candidates must come from
						// a from-employee.
						if (toolsToTransfer == null && mToolTransferCandidates == null)
						{
							if (xfrFromEmployee == null)
							{
								LaunchXfrFromEmployeePicker(xfrLocation, selectedEmp =>
								{
									xfrFromEmployee = selectedEmp;
									TransferCustodyAsyncHandler(xfrLocation, xfrFromEmployee, toolsToTransfer, xfrToEmployee);
								});
							}
							else
							{
								using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
								{
									dbConnection.Open();
									mToolTransferCandidates = new ToolDisplayGetter(dbConnection,
										userDefinedFieldCache: mInfo.UserDefinedFieldCache)
										.FilterByIssuedToEmployeeAndLocationId(xfrFromEmployee.Id, xfrLocation.Id);
								}
								// With no issued tools at this location the flow stops, and
								// closing the message cancels it.
								if (mToolTransferCandidates.Count() > 0)
								{
									TransferCustodyAsyncHandler(xfrLocation, xfrFromEmployee, toolsToTransfer, xfrToEmployee);

								}
								else
								{
									new MessageOverlayVM(GUIStrings.IssuedTools + ": " + GUIStrings.NotFound + " (" + xfrLocation.DisplayName + ")", mInfo, 
										CancelCommandExecute).Launch();
								}
							}
						}
						else if (toolsToTransfer == null)
						{
							// Candidates exist but none are chosen yet, so the user picks tools
							// and the flow re-enters with them.
							LaunchToolPicker(xfrSummary, xfrFromEmployee, xfrToEmployee, selectedTools => 
							{
								toolsToTransfer = selectedTools;
								TransferCustodyAsyncHandler(xfrLocation, xfrFromEmployee, toolsToTransfer, xfrToEmployee);
							});
						}
						else if (xfrToEmployee == null)
						{
							// Tools are chosen but there is no recipient; the current holder is
							// excluded from the choice.
							LaunchXfrToEmployeePicker(toolsToTransfer, xfrFromEmployee, selectedEmp =>
							{
								xfrToEmployee = selectedEmp;
								TransferCustodyAsyncHandler(xfrLocation, xfrFromEmployee, toolsToTransfer, xfrToEmployee);
							});
						}
					}
				}
				catch (Exception)
				{
					// Any failure in this pass cancels the dialog before the exception is rethrown
					// out of the lambda given to ErrorHandlerFactory.Invoke.
					CancelCommandExecute();
					throw;
				}
			}, ConditionLocations.BulkTransferCustodyMain, null);
		}

		/// <summary>
		/// Re-enters the flow on a background task with exception logging, so the picker callback
		/// returns at once; the location is left null to be derived again.
		/// </summary>
		private void TransferCustodyAsyncHandler(WcfLocation xfrLocation, IScreenObject xfrFromEmployee, List<ToolDisplay> toolsToTransfer, WcfEmployee xfrToEmployee)
		{
			BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(()=>TransferCustody_Internal(null, xfrFromEmployee, toolsToTransfer, xfrToEmployee));
        }

		#endregion

		/// <summary>
		/// Runs the caller's callback at most once, then the base completion.
		/// </summary>
		protected override void OnFinished()
		{
			mFinishedCallback?.Invoke();
			mFinishedCallback = null;
			base.OnFinished();
		}
	}
}
