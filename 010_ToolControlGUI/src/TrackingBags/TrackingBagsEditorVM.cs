/*
 * Editor for tracking bags. It lists them through a filtered collection view and lets the user add
 * a bag by scanning a tag, delete a bag, view the tools and personal tools held in a bag, and
 * toggle the auto-create service parameter. Every add or delete reloads the whole list through
 * DbSyncer and rebuilds the view on the UI thread. Add and delete depend on CanEditInfo, and
 * viewing tools depends on the tool display cache being available.
 */
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.TrackingBags
{
	public class TrackingBagsEditorVM : AbstractFilteredDataGridColumns, IStandardOverlayContent, IDisposable
	{
		/// <summary>
		/// Stays null when no cache is passed in and no connection string is available; EditCommand
		/// is then disabled.
		/// </summary>
		private readonly Database.DisplayClasses.ToolDisplayCache mToolDisplayCache;
		private bool mAutoCreateAllowed;
		private CollectionViewSource mTrackingBagsCollection;
		private List<WcfTrackingBag> mTrackingBags;

		public bool CanEditInfo { get; }

		public event System.Action UpdateInfoRequested;

		public TrackingBagsEditorVM(IDisplayManagerInfo info, bool canEdit, WcfServiceParameters parameters = null,
			Database.DisplayClasses.ToolDisplayCache toolDisplayCache = null, bool launchInOverlay = false,
			System.Action overlayCallback = null)
			: base(info)
		{
			CanEditInfo = canEdit;

			// A supplied cache is used first; otherwise one is built from the database when a
			// connection string exists.
			if (toolDisplayCache != null)
			{
				mToolDisplayCache = toolDisplayCache;
			}
			else if (info.DbConnectionString != null)
			{
				using (DbConnection conn = Database.DalFactory.GetDbConnection(info.DbConnectionString))
				{
					conn.Open();
					mToolDisplayCache = new Database.DisplayClasses.ToolDisplayCache(conn, info.UserDefinedFieldCache);
				}
			}

			if (parameters == null)
				parameters = new DbSyncer(info).StreamParameters();

			mAutoCreateAllowed = parameters.TrackingBagsAutoCreate.Value;

			AddCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory,
				ConditionLocations.GUI__TRACKING_BAGS__ADD, HandlerType.DisplayOverlay_UI)
			{
				CanExecuteDelegate = x => AddCommandCanExecute(),
				ExecuteDelegate = x => AddCommandExecute()
			};

			DeleteCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory,
				ConditionLocations.GUI__TRACKING_BAGS__DELETE, HandlerType.DisplayOverlay_UI)
			{
				CanExecuteDelegate = x => DeleteCommandCanExecute(),
				ExecuteDelegate = x => DeleteCommandExecute((WcfTrackingBag)x)
			};

			EditCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory,
				ConditionLocations.GUI__TRACKING_BAGS__TOOLS, HandlerType.DisplayOverlay_UI)
			{
				CanExecuteDelegate = x => mToolDisplayCache != null,
				ExecuteDelegate = x => EditCommandExecute((WcfTrackingBag)x)
			};

			// The list is loaded before the optional overlay is launched, so the overlay opens
			// with data.
			UpdateCollectionView();
			if (launchInOverlay)
			{
				new StandardOverlayVM(info, GUIStrings.TrackingBags, this, false, default(HelpMenuKey), false, 0, false,
						r =>
						{
							overlayCallback?.Invoke();
						})
					.Launch();
			}
		}

		public bool AutoCreateAllowed
		{
			get
			{
				return mAutoCreateAllowed;
			}
			set
			{
				// Assigning the current value sends nothing to the service.
				if (mAutoCreateAllowed != value)
					AutoCreateAllowedUpdate(value);
			}
		}

		/// <summary>
		/// Only TrackingBagsAutoCreate is filled in the parameters sent to the service. The backing
		/// field changes only after the send succeeds. PropertyChanged is raised in the finally
		/// block in every case, so a bound control reads the stored value again and shows the old
		/// state if the send failed.
		/// </summary>
		private void AutoCreateAllowedUpdate(bool update)
		{
			mInfo.ErrorHandlerFactory.Invoke(() =>
			{
				try
				{
					new ServiceParameterGuiUpdater(new WcfServiceParameters() { TrackingBagsAutoCreate = update }).SendUpdateToService(mInfo);
					mAutoCreateAllowed = update;
				}
				finally
				{
					OnPropertyChanged(nameof(AutoCreateAllowed));
				}
			}, ConditionLocations.GUI__TRACKING_BAGS__AUTO_CREATE);
		}

		public ICollectionView TrackingBagsView { get; private set; }

		private void UpdateCollectionView()
		{
			mTrackingBags = new DbSyncer(mInfo).StreamTrackingBags();
			// A new CollectionViewSource is built on each reload, so the filter predicate has to
			// be set again. PropertyChanged makes bindings switch to the new view.
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
				mTrackingBagsCollection = new CollectionViewSource
				{
					Source = mTrackingBags
				};
				TrackingBagsView = mTrackingBagsCollection.View;
				TrackingBagsView.Filter = FilterPredicate;
				OnPropertyChanged(nameof(TrackingBagsView));
			});
		}

		protected override void OnFilterRefresh()
		{
			// Re-applies FilterPredicate on the UI thread after the filter inputs change.
			BaseThreadHelper.RefreshOnUIThread(TrackingBagsView);
		}

		public System.Windows.Input.ICommand AddCommand { get; }

		private bool AddCommandCanExecute()
		{
			return CanEditInfo;
		}

		private void AddCommandExecute()
		{
			new UserScanRequestVM(GUIStrings.TagScanPrompt, OnAddTagScanned, mInfo, 10000, false).Launch();
		}

		private void OnAddTagScanned(string tag)
		{
			// A null tag returns silently, while an empty or whitespace tag is reported as a
			// missing TrackingBagTag validation error.
			if (tag == null)
				return;

			mInfo.ErrorHandlerFactory.Invoke(() =>
			{
				if (string.IsNullOrWhiteSpace(tag))
					throw new ToolControlValidationException(ConditionLocations.GUI__TRACKING_BAGS__INDIVIDUAL_ADD,
						new List<ValidationError>
						{
							new ValidationError(-1, ValidationErrorTypes.Missing, FieldTypes.TrackingBagTag)
						});
				new TrackingBagGuiUpdater(tag, false).SendUpdateToService(mInfo);
				// The list is reloaded only after the service accepted the new bag.
				UpdateCollectionView();
			}, ConditionLocations.GUI__TRACKING_BAGS__INDIVIDUAL_ADD);
		}

		public System.Windows.Input.ICommand DeleteCommand { get; }

		private bool DeleteCommandCanExecute() => CanEditInfo;

		private void DeleteCommandExecute(WcfTrackingBag item)
		{
			// The bag is deleted by its tag, not by its id; a null row does nothing.
			if (item == null)
				return;
			new TrackingBagGuiUpdater(item.Tag, true).SendUpdateToService(mInfo);
			UpdateCollectionView();
		}

		public System.Windows.Input.ICommand EditCommand { get; }

		private void EditCommandExecute(WcfTrackingBag bag)
		{
			// Tools and personal tools for the bag are fetched together while a wait screen shows,
			// and both go into one display list. The list view is then created through a
			// background task handler under the same condition location.
			new PleaseWaitVM(() =>
			{
				var tools = new List<Database.DisplayClasses.IToolDisplay>();
				mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.GUI__TRACKING_BAGS__TOOLS, () =>
				{
					tools.AddRange(
						mInfo.ServiceInterface.GetToolsByTrackingId(bag.Id)
							.Select(t =>
								ToolDisplayFactory.CreateDropOffToolDisplay(t, mToolDisplayCache, null)
							)
					);
					tools.AddRange(
						mInfo.ServiceInterface.PersonalToolsGetByTrackingId(bag.Id)
							.Select(pt =>
								new DropOffPersonalTool(pt, mToolDisplayCache, null)
							)
					);
				}, false);
				ThreadHelper.BackgroundTaskWithDisplayHandler(
					ConditionLocations.GUI__TRACKING_BAGS__TOOLS, mInfo, () =>
					{
						new ToolDisplayListVM(tools, mInfo, GUIStrings.TrackingBag + " (" + bag.Tag + "): " + GUIStrings.Tools);
					});
			}, GUIStrings.Downloading, mInfo, ConditionLocations.GUI__TRACKING_BAGS__TOOLS).Launch();
		}

		#region IStandardOverlayContent

		/// <summary>
		/// The overlay can always finish and offers no cancel.
		/// </summary>
		public bool CanFinish => true;

		public bool FinishRequest()
		{
			return true;
		}

		public bool CanCancel => false;

		public bool CancelRequest()
		{
			return true;
		}

		#endregion
	}
}
