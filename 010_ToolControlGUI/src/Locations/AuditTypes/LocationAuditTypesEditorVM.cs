/*
 * Edits which audit types are assigned directly to a location and lists the ones it inherits.
 * ChangeSelection (for an existing location) and CreateNew (for a new one) first clear
 * AuditTypesFilter. They then query AuditTypesLocationsDb on a short-lived connection, fill
 * InheritedTypes with grouped labels, and recompute LocationTypeSupported and CanEditInfo from the
 * location type and a permissions array. GetUpdateData hands back the selected audit type ids. The
 * filter's change callback raises Changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.AuditTypes
{
	public class LocationAuditTypesEditorVM
		: AbstractDataErrorInfoProvider
		, IObjectEditorSubUI
		, IDisposable
		, ILocationChildEditor
	{
		public event Action Changed;
		public event Action ConflictingUpdate;

		private readonly IDisplayManagerInfo mInfo;
		public ObservableCollectionRange<NameId> InheritedTypes { get; private set; }
		public AbstractComboBoxFilterVM AuditTypesFilter { get; }

		private bool mCanEditInfo;
		private bool mLocationTypeSupported;


		public LocationAuditTypesEditorVM(IDisplayManagerInfo info)
		{
			mInfo = info;

			// The collection is built through ThreadHelper on the UI thread, which is where the
			// bound view reads it.
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
				 {
					 InheritedTypes = new ObservableCollectionRange<NameId>();
				 });

			AuditTypesFilter = new AuditTypesFilterVM(mInfo, () => Changed());
		}


		public void Dispose() { }
		

		public List<int> GetUpdateData()
		{
			// Null means "nothing to save" and is distinct from an empty list, which is returned
			// when the user changed the filter and left nothing selected.
			if (!AuditTypesFilter.IsChanged)
				return null;
			return AuditTypesFilter.SelectedItems.Select(i => i.Id).ToList();
		}

		public void ChangeSelection(int id, bool[] permissions)
		{
			AuditTypesFilter.Clear();
			// A negative id means no location is selected, so only the inherited list is emptied;
			// the filter was already cleared above.
			if (id < 0)
			{
				InheritedTypes.Clear();
				return;
			}

			WcfLocation item;
			List<NameId> types;
			List<int> directTypes;
			using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				conn.Open();
				item = new WcfLocationGetter(conn, null, null).GetByPrimaryKey(id);
				var updater = new AuditTypesLocationsDb(conn);
				// Rows sharing an audit type id collapse into one entry labelled "DisplayName (a,
				// b)", where the rows' string forms are joined with commas. For example, two rows
				// for id 5 become one item. Every id must exist in AuditTypesFilter.Items, or
				// First throws.
				types = updater.GetAuditTypeIdsForLocation_Inherited(id)
					.GroupBy(t => t.Id)
					.Select(g => new NameId(g.Key, $"{AuditTypesFilter.Items.First(i => i.Id == g.Key).DisplayName} ({string.Join(", ", g)})"))
					.ToList();
				directTypes = updater.GetAuditTypesForLocation_Direct(id);
			}
			InheritedTypes.ClearAndAddRange(types);
			// The direct assignments become the filter's selection, applied after the connection
			// is closed.
			AuditTypesFilter.Preselect(directTypes, false);
			// The loaded location's type, not the caller, decides whether editing is allowed.
			RefreshCanEditInfo(item.LocationType, permissions);
		}

		public void CreateNew(int homeLocationId, bool[] permissions)
		{
			// Callers must use the overload that takes a LocationTypes value, since the type is
			// needed for permission checks.
			throw new NotSupportedException("CreateNew requires LocationTypes parameter, use that method instead");
		}

		public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
		{
			AuditTypesFilter.Clear();
			List<NameId> types;
			using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				conn.Open();
				var updater = new AuditTypesLocationsDb(conn);
				// A new location has no direct assignments yet, so all audit types of its home
				// location are shown as inherited and nothing is preselected.
				types = updater.GetAuditTypeIdsForLocation_All(homeLocationId)
					.GroupBy(t => t.Id)
					.Select(g => new NameId(g.Key, $"{AuditTypesFilter.Items.First(i => i.Id == g.Key).DisplayName} ({string.Join(", ", g)})"))
					.ToList();
			}
			InheritedTypes.ClearAndAddRange(types);
			RefreshCanEditInfo(type, permissions);
		}



		public bool CanEditInfo
		{
			get { return mCanEditInfo; }
			private set
			{
				// PropertyChanged is raised only when the value actually changes.
				if (mCanEditInfo != value)
				{
					mCanEditInfo = value;
					OnPropertyChanged(nameof(CanEditInfo));
				}
			}
		}

		public bool LocationTypeSupported
		{
			get { return mLocationTypeSupported; }
			private set
			{
				if (mLocationTypeSupported != value)
				{
					mLocationTypeSupported = value;
					OnPropertyChanged(nameof(LocationTypeSupported));
				}
			}
		}

		private void RefreshCanEditInfo(LocationTypes type, bool[] permissions)
		{
			LocationTypeSupported = SupportsDirectAuditAssignments(type);
			// An unsupported type is never editable. For example, WorkLocation maps to the storage
			// permission but is unsupported, so CanEditInfo stays false.
			CanEditInfo = LocationTypeSupported && GetCanEditInfoPermission(type, permissions);
		}

		/// <summary>
		/// The permissions array is indexed by the Permissions enum cast to int, so it must cover
		/// those indices. Types not listed here throw.
		/// </summary>
		public static bool GetCanEditInfoPermission(LocationTypes type, bool[] permissions)
		{
			switch (type)
			{
				case LocationTypes.LockerHub:
					return permissions[(int)Permissions.HubEditAuditTypes];
				case LocationTypes.OpticalToolBox:
				case LocationTypes.RfidCabinet:
				case LocationTypes.ToolCrib:
				case LocationTypes.ToolCribSub:
				case LocationTypes.WorkLocation:
				case LocationTypes.Portal:
				case LocationTypes.KeylessEntry:
					return permissions[(int)Permissions.StorageEditAuditTypes];
				case LocationTypes.RotaryTambour:
					return permissions[(int)Permissions.ToolBinEditAuditTypes];
				case LocationTypes.OrgLocation:
					return false;
				default:
					throw new NotImplementedException($"Location type {type} not implemented");
			}
		}

		public static bool SupportsDirectAuditAssignments(LocationTypes type)
		{
			// A new location type must be added both here and in GetCanEditInfoPermission, or it
			// hits NotImplementedException.
			switch (type)
			{
				case LocationTypes.LockerHub:
				case LocationTypes.RotaryTambour:
				case LocationTypes.OpticalToolBox:
				case LocationTypes.RfidCabinet:
				case LocationTypes.ToolCrib:
				case LocationTypes.ToolCribSub:
				case LocationTypes.Portal:
				case LocationTypes.KeylessEntry:
					return true;
				case LocationTypes.OrgLocation:
				case LocationTypes.WorkLocation:
					return false;
				default:
					throw new NotImplementedException($"Location type {type} not implemented");
			}
		}
	}
}
