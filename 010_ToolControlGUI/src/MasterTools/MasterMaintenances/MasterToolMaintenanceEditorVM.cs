/*
 * Keeps the editable list of maintenance entries for one master tool and reports unsaved edits to
 * its host. ChangeSelection or CreateNew sets the tool id, the dirty flag and the edit right, and
 * then RefreshDisplay reloads Items from the database; the collection view wraps Items for
 * binding. The add command leads the user through two overlays, first choosing a maintenance type
 * and then date-based or issue-count tracking, and then appends a new entry. The delete command
 * removes the entry it is given. Any add, delete or item edit sets the dirty flag and raises
 * Changed, and GetUpdate then returns the whole list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.MasterMaintenances
{
    public class MasterToolMaintenanceEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        /// <summary>
        /// Position in the permissions array passed to ChangeSelection that grants editing of
        /// maintenance entries; a non-null array must be longer than this index or the lookup
        /// throws.
        /// </summary>
        private const int MaintenanceEditPermissionIndex = 384;

        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Dirty flag: cleared by ChangeSelection, set by CreateNew, add, delete or an item's
        /// change callback; GetUpdate returns data only while it is set.
        /// </summary>
        private bool mIsChanged;
        private bool mCanEdit;

        private CollectionViewSource mToolCollection;

        public bool CanEdit
        {
            get { return mCanEdit; }
            set
            {
                if (value == mCanEdit)
                {
                    return;
                }
                mCanEdit = value;
                OnPropertyChanged(nameof(CanEdit));
            }
        }

        /// <summary>
        /// Holds -2 until the first ChangeSelection or CreateNew; CreateNew sets -1, and new
        /// entries copy the current value into MasterToolId.
        /// </summary>
        private int mSelectedId = -2;

        public MasterToolMaintenanceEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            // Items and its view are created inside this delegate; the view comes from a
            // CollectionViewSource over Items, so it follows changes to that collection.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                Items = new ObservableCollectionRange<WcfMasterMaintenance>();

                mToolCollection = new CollectionViewSource {Source = Items};

                MaintenanceCollectionView = mToolCollection.View;

            });

            AddMaintCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolEditorMaintenanceAdd,
                HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => AddMaintCommandCanExecute(),
                ExecuteDelegate = x => AddMaintCommandExecute()
            };

            DeleteMaintCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolEditorMaintenanceDelete,
                HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => DeleteMaintCommandCanExecute(),
                ExecuteDelegate = x => DeleteMaintCommandExecute((WcfMasterMaintenance)x)
            };
        }

        public void Dispose()
        {
        }

        public event Action Changed;
        public event Action ConflictingUpdate;

        /// <summary>
        /// Returns the full current list, including entries with Id -1 added here, or null when
        /// nothing changed since the last ChangeSelection.
        /// </summary>
        public WcfMasterMaintenance[] GetUpdate()
        {
            if (mIsChanged)
            {
                return Items.ToArray();
            }
            return null;
        }

        public ObservableCollectionRange<WcfMasterMaintenance> Items { get; private set; }

        public ICollectionView MaintenanceCollectionView { get; private set; }

        public ICommand AddMaintCommand { get; }
        public ICommand DeleteMaintCommand { get; }

        public void ChangeSelection(int id, bool[] permissions)
        {
            mSelectedId = id;
            mIsChanged = false;

            // A null permissions array means no editing; otherwise the flag at the fixed index
            // decides, and both the add and delete commands follow CanEdit.
            CanEdit = permissions != null
                ? permissions[MaintenanceEditPermissionIndex]
                : false;

            RefreshDisplay();
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            mSelectedId = -1;
            mIsChanged = true;

            CanEdit = true;

            RefreshDisplay();
        }

        private void RefreshDisplay()
        {
            List<WcfMasterMaintenance> list;
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                list = (new MasterMaintenanceDb(dbConnection, false)).GetListForMasterToolId(mSelectedId);
                // Attaching the callback to each loaded entry lets edits made directly on an item
                // mark the list dirty through OnMasterMaintenanceChanged.
                list.ForEach(mm => mm.ChangedCallback = OnMasterMaintenanceChanged);
            }

            // Replaces the whole list in one step after the connection is disposed, so unsaved
            // entries from the previous selection are dropped.
            Items.ClearAndAddRange(list);
        }

        private bool AddMaintCommandCanExecute()
        {
            return CanEdit;
        }

        private void AddMaintCommandExecute()
        {
            new ScreenManagerOverlayVM(GUIStrings.NewItemTypeSelectPrompt,
                new MaintenanceTypesManager(mInfo), null,
                selection =>
                {
                    if (selection!=null)
                    {
                        Log.Write("User input : "+selection.DisplayName);
                        // The answer arrives as useDate: true sets DisplayDays on the new entry,
                        // false sets DisplayIssues.
                        new DialogOverlayVM("*How will maintenance be tracked?", mInfo,
                            useDate =>
                            {
                                if (selection!=null)
                                {
                                    Log.Write("User input : "+selection.DisplayName);

                                    // A new entry gets Id -1, the chosen type's id, its display
                                    // name as custom text, and the callback so that later edits to
                                    // it also mark the list dirty.
                                    WcfMasterMaintenance newMaintenance =
                                    new WcfMasterMaintenance()
                                    {
                                        Id = -1,
                                        MaintenanceTypeId = selection.Id,
                                        CustomText = new WcfCustomText(selection.DisplayName),
                                        MasterToolId = mSelectedId,
                                        ChangedCallback = OnMasterMaintenanceChanged
                                    };

                                    if (useDate)
                                    {
                                        newMaintenance.DisplayDays = true;
                                    }
                                    else { newMaintenance.DisplayIssues = true; }
                                    Items.Add(newMaintenance);
                                    mIsChanged = true;
                                    Changed?.Invoke();
                                }
                                else
                                {
                                    Log.Write("Selection was null");
                                }
                            },
                            "By date",
                            "By number of tool issue/return").Launch();
                    }
                    else
                    {
                        Log.Write("Selection was null");
                    }
                }, mInfo).Launch();
        }

        private bool DeleteMaintCommandCanExecute()
        {
            return CanEdit;
        }

        public void DeleteMaintCommandExecute(WcfMasterMaintenance masterMaint)
        {
            Items.Remove(masterMaint);
            // Unlike OnMasterMaintenanceChanged, add and delete raise Changed every time, even
            // when the list is already dirty.
            mIsChanged = true;
            Changed?.Invoke();
        }

        public void OnMasterMaintenanceChanged()
        {
            // Only the first edit after a reload raises Changed; later item edits keep the flag
            // set without notifying again.
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }
    }
}
