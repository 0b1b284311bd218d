/*
 * Shows one sheet of a loaded DataSet. The user double-clicks a row to make it the header row and
 * picks a target field for each column from a dropdown. Setting HeaderRow renames the table's
 * columns from that row's cells and rebinds the view. MappedColumns holds one slot per column
 * ordinal, with null meaning unmapped. Changing the header row clears all of it, and no mapping
 * changes are taken once finishing starts.
 */
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Input;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.Importers
{
	public class ImportSpreadsheetOverlayVM : AbstractStandardDeviceOverlayVM
	{
		private Boolean mFinishing;
		private readonly DataSet mDataSet;
		private DataView mImportDataView;
		private Int32 mHeaderRow;
		private readonly Int32 mSheet;
		private readonly ISpreadsheetImporter mImporter;

		public override Boolean IsChanged { get { return true; } }

		public List<NameId> HeaderChoices { get {return mImporter.Fields;} }

		public DataView ImportDataView
		{
			get { return mImportDataView; }
			protected set
			{
				mImportDataView = value;
				OnPropertyChanged();
			}
		}

		public Int32 HeaderRow
		{
			get { return mHeaderRow; }
			set
			{
				mHeaderRow = value;
				OnPropertyChanged();
				RefreshSpreadsheet();
			}
		}

		public NameId[] MappedColumns { get; }

		public ImportSpreadsheetOverlayVM(IDisplayManagerInfo info, DataSet dataSet, ISpreadsheetImporter importer,
			Int32 sheetNum = 0)
			: base(LocalizedText.GUIStrings.HeaderRowSelect + " (" + LocalizedText.GUIStrings.DoubleClick + ")" + "\n" +
				LocalizedText.GUIStrings.ColumnIdentify + " (" + LocalizedText.GUIStrings.DropDownMenu + ")", info)
		{
			mDataSet = dataSet;
			mImporter = importer;
			mSheet = sheetNum;
			// The blank entry with Id -1 goes into the importer's own Fields list. Choosing it
			// clears a mapping.
			mImporter.Fields.Insert(0, new NameId(-1, String.Empty));

			MappedColumns = new NameId[mDataSet.Tables[mSheet].Columns.Count];
			// Setting HeaderRow inside the guess already renames the columns before the view is
			// bound.
			GetHeaderRowGuess(mDataSet.Tables[mSheet]);
			ImportDataView = mDataSet.Tables[mSheet].DefaultView;

			SelectHeaderRowCommand = new AdvancedCommand(Info.ErrorHandlerFactory, importer.SelectHeaderRowCommandLocation,
					HandlerType.DisplayOverlay)
			{
				ExecuteDelegate = x => SelectHeaderRowCommandExecute((DataRowView)x),
				CanExecuteDelegate = x => true
			};

			HeaderChoiceChangeCommand = new AdvancedCommand(Info.ErrorHandlerFactory, importer.HeaderChoiceChangeCommandLocation,
					HandlerType.DisplayOverlay)
			{
				ExecuteDelegate = x => HeaderChoiceChangeCommandExecute((Object[])x),
				CanExecuteDelegate = x => true
			};
		}

		public ICommand SelectHeaderRowCommand { get; }
		private void SelectHeaderRowCommandExecute(DataRowView selectedRowView)
		{
			if(selectedRowView == null)
			{
				Common.Log.Write("User selected NULL row");
				return;
			}
			// IndexOf returns -1 for a row not in this table, and that case is ignored.
			var idx = mDataSet.Tables[mSheet].Rows.IndexOf(selectedRowView.Row);
			Common.Log.Write(String.Format("User selected row {0}", idx));
			if(idx >= 0)
			{
				// The mappings are cleared because the column names are about to change.
				for(Int32 i = 0; i < MappedColumns.Length; ++i)
				{
					MappedColumns[i] = null;
				}
				HeaderRow = idx;
			}
		}

		public ICommand HeaderChoiceChangeCommand { get; }
		private void HeaderChoiceChangeCommandExecute(Object[] parameters)
		{
			// Once finishing has started, selection events are ignored and the mappings stay as
			// they were.
			if(mFinishing)
			{
				return;
			}
			Int32 columnIdx = (Int32)parameters[0];
			if(columnIdx < 0)
			{
				return;
			}
			NameId valueId = (NameId)parameters[1];
			if(valueId.Id < 0)
			{
				Common.Log.Write(String.Format("User Selected no mapping for column {0}", columnIdx));
				MappedColumns[columnIdx] = null;
			}
			else
			{
				Common.Log.Write(String.Format("User Selected field {0} / {1} for column {2}", valueId.DisplayName,
					valueId.Id, columnIdx));
				MappedColumns[columnIdx] = valueId;
			}
			OnPropertyChanged("MappedColumns");
		}

		private void RefreshSpreadsheet()
		{
			foreach(var obj in mDataSet.Tables[mSheet].Columns)
			{
				DataColumn column = obj as DataColumn;
				Int32 idx = column.Ordinal;
				// A blank header cell gives the localized "Column" text plus the ordinal, such as
				// Column3. A duplicate name gets the ordinal appended, such as "Name (4)".
				String name = mDataSet.Tables[mSheet].Rows[HeaderRow].ItemArray[idx].ToString();
				if(String.IsNullOrWhiteSpace(name))
				{
					name = string.Format("{0}{1}", LocalizedText.GUIStrings.Column, idx);
				}
				try
				{
					column.ColumnName = name;
				}
				catch(DuplicateNameException)
				{
					column.ColumnName = string.Format("{0} ({1})", name, idx);
				}
				
			}
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
				// Setting null first makes the binding see a change, even though DefaultView is
				// the same instance.
				ImportDataView = null;
				ImportDataView = mDataSet.Tables[mSheet].DefaultView;
			});
		}

		private void GetHeaderRowGuess(DataTable table)
		{
			Int32 partial = -1;
			Int32 best = -1;
			Int32 bestIdx = -1;
			// Only the first 10 rows are scanned. The first row with no blank cell wins; otherwise
			// the row with the most filled cells wins, the earliest on ties because of the strict
			// >. For example, filled counts of 2, 4 and then a full row pick row 2. An empty table
			// falls back to row 0.
			for(Int32 i = 0; i < Math.Min(10, table.Rows.Count); ++i)
			{
				object[] row = table.Rows[i].ItemArray;
				if(row.All(r => !String.IsNullOrWhiteSpace(r.ToString())))
				{
					partial = i;
					break;
				}
				Int32 count = row.Count(r => !String.IsNullOrWhiteSpace(r.ToString()));
				if(count > best)
				{
					best = count;
					bestIdx = i;
				}
			}
			if(partial >= 0)
			{
				HeaderRow = partial;
			}
			else if(bestIdx >= 0)
			{
				HeaderRow = bestIdx;
			}
			else
			{
				HeaderRow = 0;
			}
		}

		protected override Boolean FinishCommandCanExecute()
		{
			return true;
		}

		protected override void OnFinished()
		{
			mFinishing = true;
			base.OnFinished();
		}
	}
}
