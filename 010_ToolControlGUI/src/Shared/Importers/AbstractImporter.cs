/*
 * Runs a spreadsheet import from start to finish. It checks the required permissions and, if
 * warning lines are set, asks the user to confirm and waits for the answer. It then collects the
 * target fields from the subclass and opens a file picker. The chosen file is loaded into a
 * DataSet, the user picks a sheet when there is more than one, and ImportSpreadsheetOverlayVM is
 * opened for it. That overlay reads and changes Fields, so
 * StartImportProcessWithoutPermissionCheck must fill Fields first. Import asks for confirmation on
 * large row counts, then runs the subclass's ExecuteImport under a please-wait overlay.
 */
using Common;
using Database;
using Database.Update;
using ExcelDataReader;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Data.Common;
using System.Threading;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.Importers
{
	public abstract class AbstractImporter : AbstractImporterGetter, ISpreadsheetImporter
	{
		public abstract ConditionLocations SelectHeaderRowCommandLocation { get; }
		public abstract ConditionLocations HeaderChoiceChangeCommandLocation { get; }
		public abstract ConditionLocations ImportExecuteLocation { get; }
		public abstract String DisplayName { get; }

		protected abstract Int32? GetPermissionLocationId();
		protected abstract List<Permissions> GetImporterSpecificRequiredPermissions();
		protected abstract IEnumerable<NameId> PreLaunchProcessingAndProvideFields();

		protected AbstractImporter(IDisplayManagerInfo info)
			:base(info)
		{ }

		public void StartImportProcessWithPermissionsCheck()
		{
			var permissionLocationId = GetPermissionLocationId();
			// Opens a new connection for each check. With a location id, every permission is
			// checked at that location, otherwise without one. All means every required permission
			// must pass, and an empty list passes.
			StartImportProcessWithPermissionsCheck(requiredPermissions =>
			{
				using(var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
				{
					conn.Open();
					var locTreeDb = new LocationTreeDb(conn);
					return requiredPermissions
						.All(p => permissionLocationId.HasValue ?
							locTreeDb.PermissionCheck(mInfo.CurrentEmployee.Id, 
														permissionLocationId.Value, 
														p)
							: locTreeDb.PermissionCheck(mInfo.CurrentEmployee.Id, 
														p));
				}
			});
		}

		public void StartImportProcessWithPermissionsCheck(
			IReadOnlyList<Boolean> permissions, Action<AbstractImporter> startOverride = null,
			Action<List<Permissions>> invalidPermissionsOverride = null)
		{
			// A null required list fails. Otherwise the decision rests on
			// PermissionHelpers.CheckPermissions comparing the list with the caller's flags.
			StartImportProcessWithPermissionsCheck(
				requiredPermissions => requiredPermissions != null &&
										PermissionHelpers.CheckPermissions(requiredPermissions, 
																			permissions), 
				startOverride, 
				invalidPermissionsOverride);
		}

		/// <summary>
		/// Both public overloads share this path and differ only in the check. The overrides
		/// replace the default start and the default error overlay.
		/// </summary>
		private void StartImportProcessWithPermissionsCheck(Func<List<Permissions>, Boolean> hasPermissions,
			Action<AbstractImporter> startOverride = null, Action<List<Permissions>> invalidPermissionsOverride = null)
		{
			List<Permissions> requiredPermissions = GetRequiredPermissions();
			if(hasPermissions(requiredPermissions))
			{
				if(startOverride != null)
				{
					startOverride(this);
				}
				else
				{
					StartImportProcessWithoutPermissionCheck();
				}
			}
			else
			{
				if(invalidPermissionsOverride != null)
				{
					invalidPermissionsOverride(requiredPermissions);
				}
				else
				{
					new ErrorMessageOverlayVM(
						PermissionHelpers.GetInvalidPermissionsConditionInfo(requiredPermissions, 
																			ImportExecuteLocation), 
						mInfo).Launch();
				}
			}
		}

		public List<Permissions> GetRequiredPermissions()
		{
			return GetImporterSpecificRequiredPermissions().GetMultiObjectEditPermissions();
		}

		public void StartImportProcessWithoutPermissionCheck()
		{
			// With a null list, `?.Count` yields null, and null > 0 is false, so no prompt is
			// shown.
			if(WarningMessageLines?.Count > 0)
			{
				var continueWithImport = true;
				// The event blocks the calling thread until the dialog's answer callback sets it,
				// so continueWithImport is read only after the user has answered.
				using(var resetEvent = new ManualResetEvent(false))
				{
					new DialogOverlayVM(LocalizedText.GUIStrings.Attention + Environment.NewLine + 
						String.Join(Environment.NewLine, WarningMessageLines), 
						mInfo,
						ans =>
						{
							continueWithImport = ans;
							resetEvent.Set();
						},
						yesText: String.Join(Environment.NewLine, 
													WarningContinueLines ?? new List<string>
													{
														LocalizedText.GUIStrings.Continue
													}),
						noText: LocalizedText.GUIStrings.Cancel).Launch();
					resetEvent.WaitOne();
				}
				if(!continueWithImport)
				{
					Common.Log.Write("Import process cancelled by user at warning prompt");
					return;
				}
			}

			// The hook runs before the fields are gathered, so a subclass can prepare state or set
			// the warning lines for a later run.
			PreLaunchProcessing();

			// Sorting happens here, before the spreadsheet overlay inserts its blank entry at
			// index 0, so that entry stays first. Fields is rebuilt on each start.
			Fields = PreLaunchProcessingAndProvideFields()
				.OrderBy(f => f.DisplayName)
				.ToList();
			LaunchFileDialog();
		}

		protected List<String> WarningMessageLines { get; set; }
		protected List<String> WarningContinueLines { get; set; }

		protected virtual void PreLaunchProcessing()
		{}
		
		public List<NameId> Fields { get; private set; }

		protected virtual void LaunchFileDialog()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ImportSpreadSheet,

					mInfo,

					() =>
					{
						new FilePickerOverlayVM(LocalizedText.GUIStrings.Select + ": " + LocalizedText.GUIStrings.Spreadsheet,
								FilePickerTypes.Spreadsheet,
								true,
								OnSpreadsheetSelected,

								mInfo)

							.Launch();
					});
		}

		/// <summary>
		/// A ".csv" extension in any letter case uses the CSV reader; anything else goes to the
		/// format-detecting reader.
		/// </summary>
		protected virtual DataSet LoadDataSetFromFile(string filePath)
		{
			DataSet dataSet = null;
			// FileShare.ReadWrite lets the file be read while another program still has it open
			// for writing.
			using(var stream = 
				File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				if (String.Equals(Path.GetExtension(filePath), ".csv", StringComparison.OrdinalIgnoreCase))
				{
					using (var reader = ExcelReaderFactory.CreateCsvReader(stream))
					{
						dataSet = reader.AsDataSet();
					}
				}
				else
				{
					using(var reader = ExcelReaderFactory.CreateReader(stream))
					{
						dataSet = reader.AsDataSet();
					}
				}
			}
			return dataSet;
		}

		/// <summary>
		/// Null by default, so no sheet name is highlighted in the sheet chooser.
		/// </summary>
		protected virtual String mExpectedSheetName { get { return null; } }

		protected void OnSpreadsheetSelected(String filePath)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ImportSpreadSheet,
				mInfo, () =>
			{
				// A null path means the picker was dismissed.
				if(filePath == null)
				{
					Common.Log.Write("Cancelled by user");
					return;
				}
				var dataSet = LoadDataSetFromFile(filePath);
				// idx comes from Select before the Where filter, so it stays the sheet's position
				// in the DataSet even after hidden sheets are dropped. Each button therefore opens
				// the right table.
				if(dataSet.Tables.Count > 1)
				{
					new DialogMultiButtonVM(mInfo,
						question: LocalizedText.GUIStrings.Select + ": " + LocalizedText.GUIStrings.SpreadsheetSheet,
						choices: dataSet.Tables.Cast<DataTable>()
							.Select((dt, idx) =>
							{
								string fontColorHexCode = null;
								try
								{
									// Returning null hides the sheet, and the Where below removes
									// it.
									if(dt.ExtendedProperties["visiblestate"] as string == "hidden")
									{
										// sheet should be hidden
										return null;
									}
									if(!String.IsNullOrWhiteSpace(mExpectedSheetName) &&
										mExpectedSheetName == dt.TableName)
									{
										fontColorHexCode = "#0000FF"; // blue
									}
								}
								catch(Exception ex)
								{
									// A failure here is only logged; the sheet is still listed,
									// just without highlighting.
									Log.Write(ex);
								}
								return new ScreenObjectSelectorDisplay(new NameId(idx, dt.TableName),
									obj => new ImportSpreadsheetOverlayVM(mInfo, dataSet, this, idx).Launch(),
									mInfo: mInfo, 
									fontColorHexCode: fontColorHexCode);
							})
							.Where(x => x != null)
							.ToList())
						.Launch();
				}
				else
				{
					// With a single table, the overlay's default sheet index 0 is used.
					new ImportSpreadsheetOverlayVM(mInfo, dataSet, this).Launch();
				}
			});
		}

		public void Import(DataTable table, int startingRow, NameId[] mappedColumns, Action callback)
		{
			// The count excludes the rows before startingRow. For example, a 150-row table started
			// at row 1 gives 149 rows, which triggers the prompt.
			LargeImportWarning(table.Rows.Count - startingRow,
				() =>
				{
					new PleaseWaitVM(() => ExecuteImport(table, startingRow, mappedColumns),
						LocalizedText.GUIStrings.Importing + ": " + DisplayName,
						mInfo, 
						ImportExecuteLocation,
						callback).Launch();
				});
		}

		protected virtual void LargeImportWarning(Int32 nRows, Action startImport)
		{
			// Exactly 100 rows start without a prompt. If the user declines, nothing runs,
			// including the callback.
			if(nRows > 100)
			{
				new DialogOverlayVM(LocalizedText.GUIStrings.LongTaskProceedConfirmation,
						mInfo,
						ans =>
						{
							if(ans)
							{
								startImport();
							}
						})
					.Launch();
			}
			else
			{
				startImport();
			}
		}

		protected abstract void ExecuteImport(DataTable table, Int32 startingRow, NameId[] mappedColumns);
	}
}
