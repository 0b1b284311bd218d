/*
 * Lists the tool instances of one selected master tool at the current location and offers commands
 * to add, edit, deactivate and reactivate them. The employee's permissions for the current
 * location and for its tool-home child locations are loaded from the database, and they decide
 * which commands are enabled. Every reload goes through RefreshDisplay and one shared Throttler.
 * The throttled action queries the instances and rebuilds the view on the UI thread. Selection
 * changes, location changes and tool or master tool update events all trigger reloads. Dispose
 * removes the event subscriptions made in the constructor.
 */
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace ToolControlGUI.MasterTools
{
	public class MasterToolInstancesVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI, IDisposable
	{
		public event Action Changed;
		public event Action ConflictingUpdate;

		public ICollectionView ToolInstanceView { get; private set; }

		/// <summary>
		/// Setting the same value does nothing. A new value starts an immediate reload on a
		/// background task, so the setter does not wait for the query.
		/// </summary>
		public bool ShowDeactivated
		{
			get { return mShowDeactivated; }
			set
			{
				if (mShowDeactivated != value)
				{
					mShowDeactivated = value;
					OnPropertyChanged("ShowDeactivated");
					ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => RefreshDisplay(true));
				}
			}
		}

		public ICommand AddInstanceCommand { get; }

		public ICommand EditInstanceCommand { get; }

		public ICommand DeactivateInstanceCommand { get; }

		public ICommand ReactivateInstanceCommand { get; }

		public string UserDefinedField01Title
		{
			get { return mUserDefinedField01Title; }
			set
			{
				mUserDefinedField01Title = value;
				OnPropertyChanged("UserDefinedField01Title");
			}
		}

		public string UserDefinedField02Title
		{
			get { return mUserDefinedField02Title; }
			set
			{
				mUserDefinedField02Title = value;
				OnPropertyChanged("UserDefinedField02Title");
			}
		}

		private bool[] mPermissions;
		/// <summary>
		/// Maps each location id (the current location plus its valid tool-home children) to a
		/// permission array indexed by the Permissions enum; instance commands look up a tool's
		/// home location here.
		/// </summary>
		private Dictionary<int, bool[]> mToolLocationPermissions;
		/// <summary>
		/// Called before add and edit; when it returns true the user is told to save the kit first
		/// and nothing else happens.
		/// </summary>
		private readonly Func<bool> mIsKitTemplateEdited;
		/// <summary>
		/// Inventory location of the device this client runs on, or null when no device record is
		/// found; it is passed on to instance adds and tool updates.
		/// </summary>
		private readonly int? mLocalLocationId;
		/// <summary>
		/// Ids of the instances in the last loaded list, replaced as a whole by each refresh and
		/// read by OnToolUpdate.
		/// </summary>
		private List<int> mToolInstanceIds = new List<int>();
		private bool mShowDeactivated;
		private CollectionViewSource mToolInstanceCollection;
		/// <summary>
		/// -1 means no master tool is selected, which disables adding instances.
		/// </summary>
		private int mSelectedId;
		private string mUserDefinedField01Title;
		private string mUserDefinedField02Title;
		/// <summary>
		/// Created on the first RefreshDisplay call and disposed in Dispose.
		/// </summary>
		private Throttler mRefreshThrottler;

		public MasterToolInstancesVM(IDisplayManagerInfo info, Func<bool> isKitTemplateEdited)
			: base(info)
		{
			mIsKitTemplateEdited = isKitTemplateEdited;

			// Permissions are loaded before anything else, so the commands have arrays to check.
			LoadPermissions();

			using (var db = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				db.Open();
				var localDevice = new WcfDeviceGetter(db).GetForCurrentDevice();
				mLocalLocationId = localDevice?.InventoryLocationId;
			}

			// Starts with no selection, so the first load queries master tool id -1.
			mSelectedId = -1;
			RefreshDisplay(true);

			// All four handlers are invoked on a background thread.
			mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdate, ThreadOption.BackgroundThread, true);
			mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdate, ThreadOption.BackgroundThread, true);
			mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdate, ThreadOption.BackgroundThread, true);
			mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(OnServiceParametersUpdated, ThreadOption.BackgroundThread, true);

			LoadUserDefinedFieldTitles();

			AddInstanceCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.MASTER_TOOL_INSTANCES_VM_OnAddInstance, 
				HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => AddInstanceCommandCanExecute(),
				ExecuteDelegate = x => AddInstanceCommandExecute()
			};

			// Editing is always enabled; the row arrives as the command parameter and is cast to
			// ToolDisplay.
			EditInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MASTER_TOOL_INSTANCES_VM_OnEditInstance, 
				HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => EditInstanceCommandExecute((ToolDisplay) x)
			};

			DeactivateInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MASTER_TOOL_INSTANCES_VM_OnDeactivateInstance, 
				HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => DeactivateInstanceCommandCanExecute((ToolDisplay) x),
				ExecuteDelegate = x => DeactivateInstanceCommandExecute((ToolDisplay) x)
			};

			ReactivateInstanceCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.MASTER_TOOL_INSTANCES_VM_OnReactivateInstance, 
				HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => ReactivateInstanceCommandCanExecute((ToolDisplay) x),
				ExecuteDelegate = x => ReactivateInstanceCommandExecute((ToolDisplay) x)
			};
		}

		private void OnServiceParametersUpdated(WcfServiceParameters update)
		{
			// If either title is present, both are taken from the update, so a null one overwrites
			// the old title. For example, 01 = "Size" and 02 = null clears the second title. When
			// both are null, nothing changes.
			if (update.UserDefinedFieldTitleTool01 != null || update.UserDefinedFieldTitleTool02 != null)
			{
				UserDefinedField01Title = update.UserDefinedFieldTitleTool01;
				UserDefinedField02Title = update.UserDefinedFieldTitleTool02;
			}
		}

		private bool AddInstanceCommandCanExecute()
		{
			// Adding needs a selected master tool and the edit-info permission at the current
			// location itself.
			return mSelectedId != -1 && mPermissions[(int) Permissions.ToolCanEditInfo];
		}

		public void AddInstanceCommandExecute()
		{
			if (mIsKitTemplateEdited())
			{
				new MessageOverlayVM(GUIStrings.SaveChangesFirst + ": " + GUIStrings.Kit, mInfo, null).Launch();
			}
			else
			{
				new ToolInstanceAddManager(mInfo, mSelectedId, mInfo.CurrentLocation.Id, mLocalLocationId);
			}
		}

		private void EditInstanceCommandExecute(ToolDisplay tool)
		{
			if (mIsKitTemplateEdited())
			{
				new MessageOverlayVM(GUIStrings.SaveChangesFirst + ": " + GUIStrings.Kit, mInfo, null).Launch();
			}
			else
			{
				new CommitToolOverlayVM(mInfo, mInfo.CurrentEmployee, tool.Id).Launch();
			}
		}

		private bool DeactivateInstanceCommandCanExecute(ToolDisplay tool)
		{
			// Tools already deactivated, or with a PocketID set, cannot be deactivated.
			if (tool == null || tool.ToolInfo.Deactivated || tool.ToolInfo.PocketID != null)
				return false;

			return CanUserDeactivateReactivate(tool);
		}

		/// <summary>
		/// Checks permissions at the tool's home location. A home missing from
		/// mToolLocationPermissions, or a null array there, yields false. Consumable master tools
		/// are never deactivated or reactivated here.
		/// </summary>
		private bool CanUserDeactivateReactivate(ToolDisplay tool)
		{
			bool[] permissions = null;
			return (mToolLocationPermissions?.TryGetValue(tool.ToolInfo.HomeLocationID, out permissions) ?? false)
			       && permissions != null
			       && permissions[(int) Permissions.ToolCanEditInfo]
			       && tool.MasterTool.IssueBehavior != IssueBehavior.Consumable;
		}

		private void DeactivateInstanceCommandExecute(ToolDisplay tool)
		{
			// Asks for confirmation first; the answer reaches DeleteIfTrue through an error
			// handler that shows failures as an overlay.
			new DialogOverlayVM(GUIStrings.AreYouSureDeleteSelectedItem, mInfo,
				mInfo.ErrorHandlerFactory.Get<bool>(
					ans => DeleteIfTrue(ans, tool),
					ConditionLocations.MASTER_TOOL_INSTANCES_VM_ShowDeleteOverlay, 
					HandlerType.DisplayOverlay)).Launch();
		}

		private void DeleteIfTrue(bool answer, ToolDisplay tool)
		{
			Log.Write(String.Format("Input: answer {0}", answer));
			if (answer)
			{
				// Instances homed in a tool crib are scrapped. Any other home gets a change update
				// carrying a copy of the tool with Deactivated set.
				if (tool.HomeLocation.LocationType == LocationTypes.ToolCrib)
				{
					new ToolScrapGuiUpdater(new List<int> {tool.ToolInfo.ID}).Execute(mInfo);
				}
				else
				{
					var depTool = new WcfTool(tool.ToolInfo) {Deactivated = true};
					var updaters = new List<WcfToolChangeUpdate>
					{
						new WcfToolChangeUpdate(tool.ToolInfo.ID, depTool, null, null, null)
					};

					// Kit children are checked against the update list before it runs; the update
					// then executes for the tool's device location and the local location.
					ToolChangeUpdaterFactory.CheckUpdatesForDeactivatingKitChildren(mInfo, updaters);
					ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, updaters, tool.ToolInfo.DeviceLocationID, mLocalLocationId);
				}
			}
		}

		private bool ReactivateInstanceCommandCanExecute(ToolDisplay tool)
		{
			// Offered only for a non-null, deactivated tool whose home location grants the edit
			// permission.
			return tool is {ToolInfo: {Deactivated: true}} && CanUserDeactivateReactivate(tool);
		}

		private void ReactivateInstanceCommandExecute(ToolDisplay tool)
		{
			// Unlike deactivation, reactivation runs without confirmation and without the
			// kit-children check.
			var updated = new WcfTool(tool.ToolInfo) {Deactivated = false};
			ToolChangeUpdaterFactory.ExecuteUpdater(
				mInfo,
				new WcfToolChangeUpdate(tool.Id, updated, null, null, null),
				tool.ToolInfo.DeviceLocationID,
				mLocalLocationId);
		}

		public override void Dispose()
		{
			mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdate);
			mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdate);
			mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdate);
			mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersUpdated);

			mRefreshThrottler?.Dispose();
			mRefreshThrottler = null;

			base.Dispose();
		}

		private void OnCurrentLocationUpdate(WcfLocation location)
		{
			// A location change can alter every permission, so permissions are reloaded before the
			// immediate rebuild.
			LoadPermissions();
			RefreshDisplay(true);
		}

		private void OnMasterToolUpdate((List<int> added, List<int> removed) update)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.MasterToolInstancesVM_OnMasterToolUpdate, mInfo, () =>
			{
				// Only additions that include the selected master tool trigger a reload; the
				// removed list is ignored, and the request is not immediate.
				if (update.added != null && update.added.Contains(mSelectedId))
				{
					RefreshDisplay();
				}
			});
		}

		private void OnToolUpdate(List<int> toolIds)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.MasterToolInstancesVM_OnToolUpdate, mInfo, () =>
			{
				// Copied to a local because a refresh can replace the list meanwhile. A reload
				// happens only when an updated id is displayed; for example, update {7, 9} against
				// instances {3, 9} reloads.
				var instanceIds = mToolInstanceIds;
				if (instanceIds != null && toolIds?.Any(tId => instanceIds.Contains(tId)) == true)
				{
					RefreshDisplay();
				}
			});
		}

		private void LoadUserDefinedFieldTitles()
		{
			using (var db = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				db.Open();
				var names = new ServiceParametersDb(db).GetUserDefinedFieldTitles();
				// Entries 0 and 1 fill the titles of fields 01 and 02.
				UserDefinedField01Title = names[0];
				UserDefinedField02Title = names[1];
			}
		}

		private void LoadPermissions()
		{
			using var db = DalFactory.GetDbConnection(mInfo.DbConnectionString);
			db.Open();
			var schedDb = new ProfileDb(db, false);
			mPermissions = schedDb.GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, mInfo.CurrentLocation.Id);

			// Each child location that is a valid tool home gets its own permission array. The
			// current location is then added with the array just loaded.
			var locations = new LocationTreeDb(db).GetListOfChildrenIds(
				mInfo.CurrentLocation.Id, x => x.IsValidToolHome());

			mToolLocationPermissions = locations.ToDictionary(x => x, x => schedDb.GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, x));
			mToolLocationPermissions.Add(mInfo.CurrentLocation.Id, mPermissions);
		}

		public void ChangeSelection(int id, bool[] permissions)
		{
			// Sets the master tool whose instances are listed and reloads immediately.
			mSelectedId = id;
			RefreshDisplay(true);
		}

		public void CreateNew(int locationId, bool[] permissions)
		{
			// Back to no selection, which empties the query and disables adding.
			mSelectedId = -1;
			RefreshDisplay(true);
		}

		private void RefreshDisplay(bool immediate = false)
		{
			if (mRefreshThrottler == null)
			{
				// Built once. Its action reads mSelectedId when it runs, so a delayed reload uses
				// the latest selection rather than the one current at the request.
				mRefreshThrottler = new Throttler(() =>
				{
					List<ToolDisplay> items;
					int id = mSelectedId;
					using (var db = DalFactory.GetDbConnection(mInfo.DbConnectionString))
					{
						db.Open();
						// With no current location, the query uses location -1. Deactivated
						// instances come back only while ShowDeactivated is set.
						items = new ToolDisplayGetter(db, mInfo.UserDefinedFieldCache)
							.FilterByMasterToolIdAndLocationId(id, mInfo.CurrentLocation?.Id ?? -1, ShowDeactivated);
					}

					// Updated before the UI work, so OnToolUpdate compares against the fresh ids.
					mToolInstanceIds = items.Select(t => t.Id).ToList();

					ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
					{
						// The first sort of the previous view is carried over. On the first build
						// there is no view, so HomeLocationPath ascending is used.
						var currentSorting = ToolInstanceView?.SortDescriptions.FirstOrDefault();

						// A new CollectionViewSource is created for every load, and the base class
						// filter predicate is attached to its view.
						mToolInstanceCollection = new CollectionViewSource {Source = items};
						ToolInstanceView = mToolInstanceCollection.View;

						ToolInstanceView.Filter = FilterPredicate;

						OnPropertyChanged("ToolInstanceView");
						if (currentSorting != null)
						{
							ToolInstanceView.SortDescriptions.Add(currentSorting.Value);
						}
						else
						{
							ToolInstanceView.SortDescriptions.Add(new SortDescription("HomeLocationPath", ListSortDirection.Ascending));
						}
					});
				}, 5000);
			}

			// User actions, the constructor and location changes pass true; event-driven reloads
			// pass false.
			mRefreshThrottler.RequestAction(immediate);
		}

		protected override void OnFilterRefresh()
		{
			// Reapplies the filter to the existing view on the UI thread without querying the
			// database.
			ThreadHelper.RefreshOnUIThread(ToolInstanceView, true);
		}
	}
}
