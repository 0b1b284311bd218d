/*
 * Backs the view that lists the master tools assigned to the selected category, and lets a
 * permitted user add, soft-delete and restore them. Items is filled from the database by a
 * throttled refresh keyed on mSelectedId, and is shown through a filtered view sorted by
 * DisplayName. Removing a tool only sets Deactivated, so removed tools stay in Items and can be
 * restored, and GetUpdate reports only the ids of active tools. ChangeSelection and CreateNew set
 * the selected id and trigger a reload, which clears the changed flag, while user edits set the
 * flag and raise Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Data = System.Windows.Data;
using System.ComponentModel;

using Common;
using GuiShared;
using GuiShared.ViewModels;
using Database;
using Database.Getters;
using Database.Update;

using ToolControlGUI.Shared;
using ToolControlGUI.AdminClient;

using ToolControlOperations;

using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.MasterTools.Categories
{
	/// <summary>
	/// Interaction logic for AssignedMasterToolsEditorView.xaml
	/// </summary>
	public partial class AssignedMasterToolsEditorView : UserControl
	{
		public AssignedMasterToolsEditorView()
		{
			InitializeComponent();
		}
	}
	public class AssignedMasterToolsEditorVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
	{
		/// <summary>
		/// Every tool loaded for the category, including those marked Deactivated; the whole
		/// collection is replaced on each reload.
		/// </summary>
		public ObservableCollectionRange<WcfMasterTool> Items { get; private set; } = new ObservableCollectionRange<WcfMasterTool>();

		#region Vars

		private bool mIsChanged;
		/// <summary>
		/// Category whose tools are shown; -1 stands for a new, unsaved category, and in that state
		/// adding is disabled.
		/// </summary>
		private int mSelectedId;
		private CollectionViewSource mMasterToolsCollection;
		/// <summary>
		/// Created on the first refresh and reused afterwards, so repeated selection changes all go
		/// through one throttler.
		/// </summary>
		private Throttler mRefreshThrottler;

		#endregion

		#region Constructors

		public AssignedMasterToolsEditorVM(IDisplayManagerInfo info)
			: base(info)
		{
			LoadPermissions();
			// The collection view is built inside the UI-thread call, and MasterToolsView has a
			// private setter that raises no notification, so the property change is announced
			// explicitly.
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
				mMasterToolsCollection = new CollectionViewSource()
				{
					Source = Items
				};
				MasterToolsView = mMasterToolsCollection.View;
				MasterToolsView.Filter = FilterPredicate;
				OnPropertyChanged("MasterToolsView");

				MasterToolsView.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
			});

			mSelectedId = -1;
			RefreshDisplay(true);

			AddMasterToolCommand = AddMasterToolCommandCreate();
			RemoveMasterToolCommand = RemoveMasterToolCommandCreate();
			RestoreMasterToolCommand = RestoreMasterToolCommandCreate();

		}
		public override void Dispose()
		{
			if (mRefreshThrottler != null)
			{
				mRefreshThrottler.Dispose();
				mRefreshThrottler = null;
			}
			base.Dispose();
		}
		#endregion

		#region Permissions
		protected Permissions RequiredPermission { get; } = Permissions.CAN_ADD_CATEGORIES;
		private bool mCanUserEdit;
		private void LoadPermissions()
		{
			// Permissions are read once, at construction; perms is indexed by the enum value of
			// RequiredPermission, and a null result leaves editing disabled.
			using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbCon.Open();

				var getter = new ProfileDb(dbCon, false);
				var perms = getter.GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, 1);
				mCanUserEdit = (perms?[(int)RequiredPermission]) ?? false;
			}
		}
		#endregion

		#region Add Master Tool
		public ICommand AddMasterToolCommand { get; }
		protected ConditionLocations AddMasterToolCommandLocation { get; }
		private ICommand AddMasterToolCommandCreate()
		{
			return new AdvancedCommand
				(
					mInfo.ErrorHandlerFactory,
					AddMasterToolCommandLocation,
					HandlerType.DisplayOverlay,
					writeToLog: true
				)
			{
				CanExecuteDelegate = AddCategoryCommonCanExecute,
				ExecuteDelegate = AddCategoryCommonExecute
			};
			// Adding needs a saved category (id not -1) and edit permission.
			bool AddCategoryCommonCanExecute(object parameter)
			{
				return (mSelectedId != -1)
					&& mCanUserEdit;
			}
			void AddCategoryCommonExecute(object parameter)
			{
				var screen = new MasterToolsManager(mInfo, true);

				var overlay = new ScreenManagerOverlayVM
					(
						GUIStrings.NewItemTypeSelectPrompt,
						screen,
						null,
						callback: (selection) =>
						{
							if (selection != null)
							{
								Log.Write($"User input : " + selection.DisplayName);
								// Tools are matched by Id: one not yet listed is appended and
								// marks the editor changed, a listed deactivated one is
								// reactivated, and a listed active one is left as it is.
								var current = Items.FirstOrDefault(item => item.Id == selection.Id);
								if (current is null)
								{
									Items.Add(selection as WcfMasterTool);
									IsChanged = true;
								}
								// If user accidentally deleted the existing tool we still store it. This causes the deleted version to be cloned instead of creating a new version.
								// In this case we re-activate the "deleted" tool so the user can be happy:)
								else if (current.Deactivated)
								{
									current.Deactivated = false;
								}
							}
							else
							{
								Log.Write("Selection was null");
							}
						},
						mInfo
					);
				overlay.Launch();
			}
		}
		#endregion

		#region Remove Master Tool
		public ICommand RemoveMasterToolCommand { get; }
		private ICommand RemoveMasterToolCommandCreate()
		{
			return new AdvancedCommand(
				mInfo.ErrorHandlerFactory,
				ConditionLocations.AdministrativeClient_CategoriesTab_AssignedMasterToolsDeleteButton,
				HandlerType.DisplayOverlay,
				writeToLog: true
				)
			{
				CanExecuteDelegate = DeleteMasterToolCommon_CanExecute,
				ExecuteDelegate = DeleteMasterToolCommon_Execute
			};

			// Enabled only when the command parameter is an active tool and the user has edit
			// permission.
			bool DeleteMasterToolCommon_CanExecute(object parameter)
			{
				var certification = parameter as WcfMasterTool;
				return certification != null &&
					certification.Deactivated == false && mCanUserEdit;
			}

			void DeleteMasterToolCommon_Execute(object parameter)
			{
				var certification = parameter as WcfMasterTool;

				var overlay = new DialogOverlayVM(
					ToolControlSystem.LocalizedText.GUIStrings.AreYouSureDeleteSelectedItem,
					mInfo,
					mInfo.ErrorHandlerFactory.Get<bool>(
						(ans) =>
						{

							Log.Write($"Input {string.Join(",", ans)}");

							// A confirmed delete only flags the tool Deactivated; it stays in
							// Items so Restore can undo it, and GetUpdate leaves it out.
							if (ans)
							{
								certification.Deactivated = true;
								IsChanged = true;
							}
						},
						ConditionLocations.AdministrativeClient_CategoriesTab_AssignedMasterToolsDeleteConfirmation,
						HandlerType.DisplayOverlay
						)
					);
				overlay.Launch();
			}
		}
		#endregion

		#region Restore Master Tool

		public ICommand RestoreMasterToolCommand { get; }
		private ICommand RestoreMasterToolCommandCreate()
		{
			return new AdvancedCommand(
				mInfo.ErrorHandlerFactory,
				ConditionLocations.AdministrativeClient_CategoriesTab_AssignedMasterToolsRestoreButton,
				HandlerType.DisplayOverlay,
				writeToLog: true
				)
			{
				CanExecuteDelegate = RestoreMasterToolCommon_CanExecute,
				ExecuteDelegate = RestoreMasterToolCommon_Execute
			};

			// Mirror of the delete check: only a deactivated tool can be restored, and only with
			// edit permission.
			bool RestoreMasterToolCommon_CanExecute(object parameter)
			{
				var certification = parameter as WcfMasterTool;
				return certification != null &&
					certification.Deactivated == true && mCanUserEdit;
			}

			void RestoreMasterToolCommon_Execute(object parameter)
			{
				var certification = parameter as WcfMasterTool;

				certification.Deactivated = false;
			}
		}
		#endregion

		/// <summary>
		/// Changed is raised only on a false-to-true transition, so a reload that resets the flag
		/// raises nothing.
		/// </summary>
		private bool IsChanged
		{
			get { return mIsChanged; }
			set
			{
				if (mIsChanged != value)
				{
					mIsChanged = value;
					if (mIsChanged) Changed?.Invoke();
				}
			}
		}

		/// <summary>
		/// Null means nothing changed. Otherwise it returns the ids of active tools; for example,
		/// Items 3, 5 and 8 with 5 deactivated gives 3 and 8. The query is deferred, so it reflects
		/// Items at the time it is enumerated.
		/// </summary>
		public IEnumerable<int> GetUpdate()
		{
			if (IsChanged)
			{
				return Items.Where(item => !item.Deactivated).Select(item => item.Id);
			}
			else
			{
				return null;
			}
		}


		#region Display

		public ICollectionView MasterToolsView { get; private set; }

		private void RefreshDisplay(bool immediate = false)
		{
			if (mRefreshThrottler == null)
			{
				// The action reads mSelectedId when it runs rather than when it is requested, so
				// it loads the latest selection; the immediate flag is passed on to RequestAction.
				mRefreshThrottler = new Throttler(() =>
				{
					var id = mSelectedId;

					List<WcfMasterTool> tools;

					using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
					{
						dbCon.Open();

						var sgetter = new WcfMasterToolGetter(dbCon, mInfo.UserDefinedFieldCache);
						tools = sgetter.FilterByCategoryId(id);
					}

					// Replacing the items and then clearing IsChanged discards any unsaved edits
					// made for the previous category.
					Items.ClearAndAddRange(tools);

					IsChanged = false;
				}
				, 5000);
			}

			mRefreshThrottler.RequestAction(immediate);
		}

		/// <summary>
		/// Re-applies the filter to MasterToolsView on the UI thread.
		/// </summary>
		protected override void OnFilterRefresh() =>
			BaseThreadHelper.RefreshOnUIThread(MasterToolsView, true);

		#endregion
		#region IObjectEditorSubUI

		public event Action Changed;
		public event Action ConflictingUpdate;
		/// <summary>
		/// The permissions argument is ignored here; editing rights come only from LoadPermissions.
		/// </summary>
		public void ChangeSelection(int id, bool[] permissions)
		{
			mSelectedId = id;
			RefreshDisplay(true);
		}
		/// <summary>
		/// Resets the id to -1, so adding stays disabled until a saved category is selected.
		/// </summary>
		public void CreateNew(int locationId, bool[] permissions)
		{
			mSelectedId = -1;
			RefreshDisplay(true);
		}

		#endregion

	}
}
