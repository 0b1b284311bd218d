/*
 * Runs the master-tool list and details screen on top of BaseDisplayManager, loading records
 * through WcfMasterToolGetter. It also re-reads newly created items when a MasterToolUpdateEvent
 * arrives on a background thread. Besides the part-number and description text filters, choosing
 * Tag opens a scan prompt that selects the master tool behind a scanned tag. Choosing
 * IssueBehavior opens a multi-select whose picks are kept in mBehaviorFilters. The constructor
 * subscribes to the update event, and Dispose releases that subscription.
 */
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Binding = System.Windows.Data.Binding;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.MasterTools
{
	public class MasterToolsManager : BaseDisplayManager
	{
		/// <summary>
		/// These are the issue behaviors picked in the multi-select. They are read only while the
		/// IssueBehavior choice is selected and are cleared when another choice is made.
		/// </summary>
		List<IssueBehavior> mBehaviorFilters = new List<IssueBehavior>();

		public MasterToolsManager(IDisplayManagerInfo info, bool allowEdits)
			: base(info, new AdminDisplayManagerConfig
			{
				DetailsControl = new MasterToolMainEditorVM(info, allowEdits),
				FilterChoices = new List<string> { GUIStrings.PartNumber, GUIStrings.Description, GUIStrings.Tag, GUIStrings.IssueBehavior },
				AddPermission = Permissions.MasterToolsEdit,
			}, ConditionLocations.MasterToolsManager_ExecuteSave, ConditionLocations.MasterToolsManager_ExecuteClear, ConditionLocations.MasterToolsManager_ExecuteNew,
			  ConditionLocations.MasterToolsManager_DeleteIfTrue, ConditionLocations.MasterToolsManager_SelectedObjectChanged, ConditionLocations.MasterToolsManager_RestoreCommand,
			  null, allowEdits)
		{
			((CompositePresentationEvent<(List<int> Created, List<int> Updated)>)mInfo.EventManager.GetEvent<MasterToolUpdateEvent>()).Subscribe(OnMasterToolUpdated, ThreadOption.BackgroundThread, true);
		}

		/// <summary>
		/// Only the Created ids are passed on; the tuple's Updated list is not used here.
		/// </summary>
		void OnMasterToolUpdated((List<int> Created, List<int> Updated) update)
		{
			OnItemBatchUpdated(update.Created);
		}

		/// <summary>
		/// This undoes the constructor's Subscribe before base disposal, so later events no longer
		/// reach this manager.
		/// </summary>
		public override void Dispose()
		{
			((CompositePresentationEvent<(List<int> Created, List<int> Updated)>)mInfo.EventManager.GetEvent<MasterToolUpdateEvent>()).Unsubscribe(OnMasterToolUpdated);
			base.Dispose();
		}

		protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
		{
			return new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetAll().Cast<IScreenObject>().ToList();
		}

		protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
		{
			return new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(itemId);
		}

		protected override void FilterChoiceIndexChanged(int newIndex)
		{
			var tagIndex = FilterDropDownChoices.IndexOf(GUIStrings.Tag);
			var behaviorIndex = FilterDropDownChoices.IndexOf(GUIStrings.IssueBehavior);

			//	Clear any issue behavior filter if selecting another filter type
			if (newIndex != behaviorIndex && mBehaviorFilters.Count > 0)
			{
				// Switching away from IssueBehavior drops the picked behaviors and the joined
				// names that were shown as filter text.
				mBehaviorFilters.Clear();
				FilterText = null;
			}

			if (newIndex == tagIndex)
			{
				// OnTagScanReceived receives the scanned tag and then sets the choice back to
				// PartNumber.
				new UserScanRequestVM(GUIStrings.TagScanPrompt, OnTagScanReceived, mInfo).Launch();
				FilterText = string.Empty;
			}
			else if (newIndex == behaviorIndex)
			{
				// Behavior filtering takes no typed text, so the box is locked;
				// OnBehaviorsSelectedCallback later fills it with the picked names.
				FilterTextDisabled = true;
				List<NameId> behaviors = GetSelectableIssueBehaviors();
				new MultiItemSelectVM(mInfo, GUIStrings.Select + " " + GUIStrings.IssueBehavior, behaviors.Select(b => new SelectableScreenObject(b)), OnBehaviorsSelectedCallback).Launch();
			}
			else
			{
				FilterTextDisabled = false;
				base.FilterChoiceIndexChanged(newIndex);
			}
		}

		protected virtual List<NameId> GetSelectableIssueBehaviors()
		{
			// By default every IssueBehavior enum value is offered; the method is virtual so a
			// subclass can narrow the list.
			return NameId.ConvertEnumeration<IssueBehavior>();
		}

		void OnBehaviorsSelectedCallback(List<IScreenObject> behaviors)
		{
			// A null or empty selection leaves the filter unchanged. Otherwise the ids are cast
			// back to IssueBehavior and added to any already held, and the names are joined with
			// commas into the filter text without the usual delay.
			if (behaviors?.Count > 0)
			{
				mBehaviorFilters.AddRange(behaviors.Select(b => (IssueBehavior)b.Id));
				SetFilterTextWithoutDelay(string.Join(", ", behaviors.Select(b => b.DisplayName).ToArray()));
			}
		}

		void OnTagScanReceived(string tag)
		{
			if (tag != null)
			{
				int? masterToolId = null;
				int? toolId = null;
				var hasValidTool = false;
				var outsideFilter = false;
				using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
				{
					dbConnection.Open();

					var wcfTag = new TagDb(dbConnection).GetByTag(tag);
					if (wcfTag != null)
					{
						// A tag may name a master tool directly or a tool instance; when both ids
						// are set, the master tool id is used.
						if (wcfTag.MasterToolID != null)
						{
							masterToolId = wcfTag.MasterToolID;
						}
						else if (wcfTag.ToolId != null)
						{
							var wcfTool = new WcfToolGetter(dbConnection).GetByPrimaryKey(wcfTag.ToolId.Value);
							if (wcfTool != null)
							{
								masterToolId = wcfTool.MasterToolID;
								// The permission is checked at the tool's home location.
								// outsideFilter is set when IsDescendant reports false for the
								// current location (Id1) and that home location (Id2).
								hasValidTool = new LocationTreeDb(dbConnection).PermissionCheck(mInfo.CurrentEmployee.Id, wcfTool.HomeLocationID, Permissions.GenuineToolView);
								toolId = wcfTool.ID;
								outsideFilter = !new LocationTreeDb(dbConnection).IsDescendant(new WcfIdRelation { Id1 = mInfo.CurrentLocation.Id, Id2 = wcfTool.HomeLocationID });
							}
						}
					}
				}
			
				if (masterToolId != null)
				{
					// The selection comes from the loaded CollectionItems, so a master tool
					// missing from the list leaves SelectedScreenObject null.
					SelectedScreenObject = CollectionItems.FirstOrDefault(item => item.Id == masterToolId.Value);
					// The instance sub-tab and commit overlay open only for a tag resolved through
					// a tool, and only when the details control is a MasterToolMainEditorVM.
					if (toolId != null && DetailsControl is MasterToolMainEditorVM vm)
					{
						vm.InstanceSubTabSelected = true;
						if (hasValidTool)
						{
							new CommitToolOverlayVM(mInfo, mInfo.CurrentEmployee, toolId.Value).Launch();
							if (outsideFilter)
							{
								new MessageOverlayVM(GUIStrings.LocationFilterExcludesItem, mInfo).Launch();
							}
						}
						else
						{
							new MessageOverlayVM(GUIStrings.InsufficientPermissions + ": " + GUIStrings.View + " " + GUIStrings.Tool, mInfo).Launch();
						}
					}
				}
				else
				{
					// This is reached for an unknown tag, a tag with neither id, or a tool id that
					// finds no tool.
					SelectedScreenObject = null;
				}
			}
			// This also runs for a null tag, so every path returns the filter choice to
			// PartNumber.
			SelectedFilterChoiceIndex = FilterDropDownChoices.IndexOf(GUIStrings.PartNumber);
		}

		protected bool MasterToolsListViewFilter(object item)
		{
			// An item is hidden whenever its Deactivated flag differs from ShowDeactivated, so the
			// list shows active or deactivated tools but not both.
			if (item is WcfMasterTool wcfMasterTool && wcfMasterTool.Deactivated == ShowDeactivated)
			{
				//	Filter for issue behaviors
				if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.IssueBehavior))
				{
					// For IssueBehavior, only membership counts; an empty mBehaviorFilters hides
					// every item.
					return mBehaviorFilters.Contains(wcfMasterTool.IssueBehavior);
				}
				
				//	Perform multi-text filtering
				if (mMultiFilter?.IsActive == true)
				{
					if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.PartNumber))
					{
						return mMultiFilter.IsMatch(wcfMasterTool.PartNumber);
					}
					if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Description))
					{
						return mMultiFilter.IsMatch(wcfMasterTool.Description);
					}
					// An active multi-filter on any other choice, such as Tag, matches nothing.
					return false;
				}
				
				//	No explicit filter, all items pass
				return true;
			}
			return false;
		}

		protected override void ExecuteClearFilterText()
		{
			if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.IssueBehavior))
			{
				// For IssueBehavior, clearing switches the choice to PartNumber instead of
				// emptying text, since the locked text holds behavior names.
				SelectedFilterChoiceIndex = FilterDropDownChoices.IndexOf(GUIStrings.PartNumber);
			}
			else
			{
				base.ExecuteClearFilterText();
			}
		}

		protected override void HotLinkSpecialHandler(HotLinkNavigationInfo hotLink)
		{
			if (hotLink.Type == HotLinkTargetTypes.ToolsTabMaintenanceSubTab)
			{
				(DetailsControl as MasterToolMainEditorVM).MaintenanceSubTabSelected = true;
			}
		}
	}
}
