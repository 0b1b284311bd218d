/*
 * A generic two-list picker view model: items move between a not-selected and a selected
 * observable collection, and each collection is shown through its own CollectionViewSource view.
 * The constructor copies the input sequences into lists, builds the collections and views through
 * ThreadHelper, and reads a primary header getter from a ToolDisplayCache built over a connection
 * that is disposed right after. It then wires commands whose execute delegates call protected
 * virtual methods, so subclasses can change how items move. Finishing passes a fresh list of the
 * selected items to the accept callback, and cancelling passes null instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Database;
using Database.DisplayClasses;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.InProcess;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Selectors
{
    public class ToolSelectVM<T> : AbstractToolSelectVM where T : class, IToolDisplay
    {
        /// <summary>
        /// Called with a new list on finish and with null on cancel. It may itself be null, which
        /// is why every call uses ?.Invoke.
        /// </summary>
        private readonly Action<List<T>> mAcceptCallback;
        private readonly bool mSpeakUserInstructions;

        /// <summary>
        /// Backing field for ItemsIsEmpty. It is set once in the constructor, and Activate reads it
        /// to choose which text to speak.
        /// </summary>
        private bool mItemsIsEmpty;

        public override bool DesktopMode { get; }

        /// <summary>
        /// Taken from the ToolDisplayCache inside the constructor's using block. It is invoked on
        /// every read of PrimaryHeader, so it runs after that connection has been disposed.
        /// </summary>
        private Func<string> mPrimaryHeaderGetter;

        /// <summary>
        /// Together with SelectedCollection, this holds the items. The move methods below remove an
        /// item from one list and add it to the other, and the views are built over these exact
        /// instances.
        /// </summary>
        protected ObservableCollectionRange<T> NotSelectedCollection;
        private CollectionViewSource mNotSelectedCollectionViewSource;

        protected ObservableCollectionRange<T> SelectedCollection;
        private CollectionViewSource mSelectedCollectionViewSource;

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info">Info reference</param>
        /// <param name="title">Title label</param>
        /// <param name="notSelectedLabel">Not selected tools list label</param>
        /// <param name="selectedLabel">Selected tools list label</param>
        /// <param name="finishLabel">Finish button Label</param>
        /// <param name="notSelectedTools">Source of not selected tools - we use strong types not because we care (because we obvisouly don't) but so that unknown and anonymous types don't compile</param>
        /// <param name="selectedTools">Source of selected tools</param>
        /// <param name="acceptCallback">Accept callback. NOTE: should include null checks for parameters</param>
        /// <param name="selectAllEnabled">Show select/clear all options</param>
        /// <param name="canSelectCallback">Selection callback</param>
        /// <param name="speakUserInstructions">Speak tool select instructions when this window is activated, if sound is enabled</param>
        /// <param name="noItemsToFilterText">Display this text instead of some instructions when not tools available to select/filter</param>
        /// <param name="onFinishedCallback">Action to callback when finished</param>
        /// <param name="emphasizeLocationDisplay">Use LocationFormatter instead of LocationPreformatter for tool display</param>
        /// <param name="inactivityTimeoutSeconds">Optional inactivity timeout length to display with instructions</param>
        public ToolSelectVM(
            IDisplayManagerInfo info,
            string title,
            string notSelectedLabel,
            string selectedLabel,
            string finishLabel,
            IEnumerable<T> notSelectedTools,
            IEnumerable<T>? selectedTools = null,
            Action<List<T>>? acceptCallback = null,
            Func<T, Boolean>? canSelectCallback = null,
            Boolean selectAllEnabled = false,
            Boolean speakUserInstructions = false,
            String? noItemsToFilterText = null,
            Action<OverlayFinishTypes>? onFinishedCallback = null,
            Boolean emphasizeLocationDisplay = false,
            Int32 inactivityTimeoutSeconds = default)
            : base(title, info, onFinishedCallback, inactivityTimeoutSeconds)
        {
            // Besides being exposed to the view, this is read by SpecialFunctionCommand, which
            // stays disabled in desktop mode.
            DesktopMode = info.GuiType.UseToolSelectDesktopMode();

            this.SelectAllEnabled = selectAllEnabled;
            this.mSpeakUserInstructions = speakUserInstructions;

            // True only when both sequences are null or empty. For example, an empty
            // notSelectedTools with two selected tools gives false. Count() enumerates each
            // sequence here, and ToList below enumerates it again.
            this.ItemsIsEmpty =
                ((null == notSelectedTools) || (notSelectedTools.Count() <= 0)) &&
                ((null == selectedTools) || (selectedTools.Count() <= 0));
            // A null argument falls back to the shared "none available" text, so NoItemsToFilter
            // is never null from this path.
            this.NoItemsToFilter = noItemsToFilterText ?? GUIStrings.NoneAvailable;

            this.NotSelectedLabel = notSelectedLabel;
            this.SelectedLabel = selectedLabel;
            this.FinishLabel = finishLabel;

            // The connection exists only to build the cache. The using block closes it before the
            // collections are created.
            using (var connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                ToolDisplayCache tolDisplayCache = new ToolDisplayCache(
                                        connection,
                                        info.UserDefinedFieldCache);
                mPrimaryHeaderGetter = tolDisplayCache.PrimaryHeaderGetter;
            }

            this.EmphasizeLocationDisplay = emphasizeLocationDisplay;

            // Null inputs become empty lists, so both collections are always created with a
            // non-null source.
            List<T> selectedToolsList = selectedTools?.ToList() ?? new List<T>();
            List<T> notSelectedToolsList = notSelectedTools?.ToList() ?? new List<T>();

            // Each view is read from its CollectionViewSource only after Source is assigned, so
            // the exposed view wraps the ObservableCollectionRange. Later changes to the
            // collection therefore reach any bound list.
            void InitCollectionTasks()
            {
                this.SelectedCollection = new ObservableCollectionRange<T>(selectedToolsList);
                this.mSelectedCollectionViewSource = new CollectionViewSource() { Source = this.SelectedCollection };
                this.SelectedCollectionView = this.mSelectedCollectionViewSource.View;

                this.NotSelectedCollection = new ObservableCollectionRange<T>(notSelectedToolsList);
                this.mNotSelectedCollectionViewSource = new CollectionViewSource() { Source = this.NotSelectedCollection };
                this.NotSelectedCollectionView = this.mNotSelectedCollectionViewSource.View;
            }

            // The collection and view fields stay unassigned until this local function has run.
            // The command delegates below only read them when they execute.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(InitCollectionTasks);

            this.mAcceptCallback = acceptCallback;

            // SelectAll and ClearAll share one enable rule, SelectAllEnabled, and that value is
            // fixed at construction.
            this.SelectAllCommand = new AdvancedCommand(
                this.Info.ErrorHandlerFactory,
                ConditionLocations.ToolSelectSelectAll,
                HandlerType.DisplayOverlay,
                writeToLog: true)
                {
                    CanExecuteDelegate     = x => this.SelectAllEnabled,
                    ExecuteDelegate        = _ => this.SelectAllCommandExecute()
                };

            // The parameter is cast with 'as', so a null or non-T parameter reaches
            // canSelectCallback as null. Without a callback, the command is always enabled.
            this.SelectCommand = new AdvancedCommand(
                this.Info.ErrorHandlerFactory,
                ConditionLocations.ToolSelectSelect,
                HandlerType.DisplayOverlay,
                writeToLog: true)
                {
                    CanExecuteDelegate     = x => canSelectCallback?.Invoke(x as T) ?? true,
                    ExecuteDelegate        = x => this.SelectCommandExecute(x as T)
                };

            this.ClearAllCommand = new AdvancedCommand(
                this.Info.ErrorHandlerFactory,
                ConditionLocations.ToolSelectClearAll,
                HandlerType.DisplayOverlay,
                writeToLog: true)
                {
                    CanExecuteDelegate     = x => this.SelectAllEnabled,
                    ExecuteDelegate        = _ => this.ClearAllCommandExecute()
                };

            this.ClearCommand = new AdvancedCommand(
                this.Info.ErrorHandlerFactory,
                ConditionLocations.ToolSelectClear,
                HandlerType.DisplayOverlay,
                writeToLog: true)
                {
                    CanExecuteDelegate     = x => true,
                    ExecuteDelegate        = x => this.ClearCommandExecute(x as T)
                };

            // Unlike the other item commands, execute here uses a direct cast. A parameter of
            // another type throws InvalidCastException, while null still passes through as null.
            this.EditNotSelectedInstanceCommand = new AdvancedCommand(
                this.Info.ErrorHandlerFactory,
                ConditionLocations.ToolSelectEditNotSelectedInstance,
                HandlerType.DisplayOverlay,
                writeToLog: true)
                {
                    CanExecuteDelegate     = x => canSelectCallback?.Invoke(x as T) ?? true,
                    ExecuteDelegate        = x => this.EditNotSelectedInstanceCommandExecute((T)x)
                };

            this.EditSelectedInstanceCommand = new AdvancedCommand(
                this.Info.ErrorHandlerFactory,
                ConditionLocations.ToolSelectEditSelectedInstance,
                HandlerType.DisplayOverlay,
                writeToLog: true)
                {
                    CanExecuteDelegate     = x => canSelectCallback?.Invoke(x as T) ?? true,
                    ExecuteDelegate        = x => this.EditSelectedInstanceCommandExecute(x as T)
                };

            // Disabled in desktop mode. Otherwise it is enabled only when a subclass overrides
            // SpecialFunctionCommandCanExecute to return true, since the base property returns
            // false.
            this.SpecialFunctionCommand = new AdvancedCommand(
                this.Info.ErrorHandlerFactory,
                ConditionLocations.ToolSelectSpecialFunction,
                HandlerType.DisplayOverlay,
                writeToLog: true)
                {
                    CanExecuteDelegate     = x => !this.DesktopMode && this.SpecialFunctionCommandCanExecute,
                    ExecuteDelegate        = _ => this.SpecialFunctionCommandExecute()
                };
        }

        #endregion

        #region Overrides

        /// <summary>
        /// When requested, the instructions are published as a one-time sound request before base
        /// activation. The no-items text replaces the instructions when ItemsIsEmpty is true.
        /// </summary>
        public override void Activate()
        {
            if (mSpeakUserInstructions)
            {
                this.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(
                    soundFile : SoundFiles.None,
                    customText : ItemsIsEmpty ? this.NoItemsToFilter : this.UserInstructions,
                    playOption: SoundInfo.PlayOptions.Once));
            }

            base.Activate();
        }

        #endregion

        #region View Properties-Commands

        public String NoItemsToFilter { get; }

        public Boolean ItemsIsEmpty
        {
            get { return this.mItemsIsEmpty; }
            set
            {
                if (this.mItemsIsEmpty != value)
                {
                    this.mItemsIsEmpty = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public override String NotSelectedLabel { get; }

        public override String SelectedLabel { get; }

        /// <summary>
        /// Evaluated on every read, with no cached value.
        /// </summary>
        public override String PrimaryHeader { get => mPrimaryHeaderGetter(); }

        public override Boolean EmphasizeLocationDisplay { get; }

        public override ICollectionView NotSelectedCollectionView { get; protected set; }

        public override ICollectionView SelectedCollectionView { get; protected set; }

        public Boolean SelectAllEnabled { get; }

        public override ICommand SelectAllCommand { get; }

        protected virtual void SelectAllCommandExecute()
        {
            // Except uses default equality and also drops duplicates. For example, not-selected
            // {A, B} and selected {B} give selected {B, A}, and then not-selected is emptied.
            this.SelectedCollection.AddRange(this.NotSelectedCollection.Except(this.SelectedCollection).ToList(), false);
            this.NotSelectedCollection.Clear();
        }

        public override ICommand SelectCommand { get; }

        /// <summary>
        /// A null tool is ignored. Otherwise the tool is removed from not-selected (a no-op if
        /// absent) and added to selected only if missing, so repeated calls never create
        /// duplicates.
        /// </summary>
        protected virtual void SelectCommandExecute(T tool)
        {
            if (null != tool)
            {
                this.NotSelectedCollection.Remove(tool);
                if (!this.SelectedCollection.Contains(tool))
                {
                    this.SelectedCollection.Add(tool);
                }
            }
        }

        public override ICommand ClearAllCommand { get; }

        protected virtual void ClearAllCommandExecute()
        {
            // Mirrors SelectAllCommandExecute. Selected items missing from not-selected are
            // appended, then the selected list is emptied.
            this.NotSelectedCollection.AddRange(this.SelectedCollection.Except(this.NotSelectedCollection).ToList(), false);
            this.SelectedCollection.Clear();
        }

        public override ICommand ClearCommand { get; }

        /// <summary>
        /// Mirrors SelectCommandExecute in the other direction, with the same null and duplicate
        /// handling.
        /// </summary>
        protected virtual void ClearCommandExecute(T tool)
        {
            if (null != tool)
            {
                this.SelectedCollection.Remove(tool);
                if (!this.NotSelectedCollection.Contains(tool))
                {
                    this.NotSelectedCollection.Add(tool);
                }
            }
        }

        public override String FinishLabel { get; }

        protected override void FinishCommandExecute()
        {
            this.AcceptResults();
        }

        /// <summary>
        /// The callback receives a snapshot list, so later changes to SelectedCollection do not
        /// affect it. The callback runs before OnFinished.
        /// </summary>
        protected virtual void AcceptResults()
        {
            this.mAcceptCallback?.Invoke(this.SelectedCollection.ToList());
            
            base.OnFinished();
        }

        /// <summary>
        /// Finish is always enabled. With nothing selected, the callback receives an empty list
        /// rather than null.
        /// </summary>
        protected override Boolean FinishCommandCanExecute()
        {
            return true;
        }

        protected override void CancelCommandExecute()
        {
            // Null is the cancel signal, which is why the accept callback must handle a null
            // parameter.
            this.mAcceptCallback?.Invoke(null);
            base.CancelCommandExecute();
        }

        public override ICommand EditNotSelectedInstanceCommand { get; }

        protected virtual void EditNotSelectedInstanceCommandExecute(T tool)
        {
            this.DefaultEditInstance(tool, itemSelected: false);
        }

        public override ICommand EditSelectedInstanceCommand { get; }

        protected virtual void EditSelectedInstanceCommandExecute(T tool)
        {
            this.DefaultEditInstance(tool, itemSelected: true);
        }

        /// <summary>
        /// Dispatches on the runtime type of the item, and the first matching case wins. Bags and
        /// drop-off personal tools simply move between the lists. A ToolDisplay opens a session
        /// overlay and stays where it is. Null is only logged. Any other type is logged as an error
        /// and then moved.
        /// </summary>
        private void DefaultEditInstance(T item, Boolean itemSelected)
        {
            // itemSelected true means the item sits in the selected list, so editing clears it.
            // Otherwise editing selects it.
            void SelectOrClear()
            {
                if (itemSelected)
                {
                    this.ClearCommandExecute(item);
                }
                else
                {
                    this.SelectCommandExecute(item);
                }
            }

            switch (item)
            {
                case DropOffPersonalTool _:
                case ToolDisplayBag _:
                {
                    // Nothing to edit (for now)
                    SelectOrClear();
                    return;
                }

                case ToolDisplay tool:
                {
                    // The item is not moved here, and it stays in whichever list it was in.
                    new SessionToolOverlayVM(this.Info, this.Info.CurrentEmployee, tool).Launch();
                    return;
                }

                case null:
                {
                    Log.Write(Log.Type.Error, "Unexpected NULL value");
                    return;
                }

                default:
                {
                    Log.Write(Log.Type.Error, "NotImplemented IToolDisplay type");
                    SelectOrClear();
                    return;
                }
            }
        }

        /// <summary>
        /// No label, which matches the base SpecialFunctionCommandCanExecute returning false.
        /// </summary>
        public override String SpecialFunctionLabel => null;

        public override ICommand SpecialFunctionCommand { get; }

        /// <summary>
        /// Subclasses override this to turn SpecialFunctionCommand on outside desktop mode.
        /// </summary>
        protected virtual Boolean SpecialFunctionCommandCanExecute
        {
            get { return false; }
        }

        /// <summary>
        /// Intentionally empty. Subclasses supply the behaviour together with
        /// SpecialFunctionCommandCanExecute.
        /// </summary>
        protected virtual void SpecialFunctionCommandExecute()
        { }

        #endregion
    }
}
