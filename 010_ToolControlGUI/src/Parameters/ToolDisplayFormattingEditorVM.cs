/*
 * Edits two tool display format strings, primary and details. Each is held by a
 * FormattingEditorDisplay that offers either free text (advanced mode) or a few field slots
 * (simple mode). Slot edits are rebuilt into the advanced string as brace-wrapped field references
 * joined by "; ". A loaded or restored string is parsed back into slots when it has exactly that
 * shape; otherwise the display switches to advanced mode. Any change to a string marks the editor
 * changed; the base class loads both strings from the service parameters, and GetUpdate sends them
 * back.
 */
using Common;
using Database;
using Database.DisplayClasses;
using Database.UserDefinedFields;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlSystem.EventLog.EventLog;
using static Database.DisplayClasses.ToolDisplayFormatting;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// Tool display formatting configuration
    /// </summary>
    public class ToolDisplayFormattingEditorVM : AbstractServiceParametersEditorVM
    {
        /// <summary>
        /// Maximum number of bespoke primary items to display within a simple mode display
        /// </summary>
        public const int PRIMARY_FORMATTING_DISPLAY_MAX_SIMPLE_ITEMS = 1;

        /// <summary>
        /// Maximum number of bespoke details items to display within a simple mode display
        /// </summary>
        public const int DETAILS_FORMATTING_DISPLAY_MAX_SIMPLE_ITEMS = 3;

        protected override Permissions CanEditPermission => Permissions.ToolDisplayFormatting;

        internal ToolDisplayFormattingEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback)
                             : base(info, isChangedCallback)
        {
            // Both displays share one field choice list built from the tool user-defined fields;
            // it must not be empty, because every slot's add command starts from its first entry.
            List<FieldChoice> fieldChoices = ToolDisplayFormatting.GetFieldChoices(info.UserDefinedFieldCache.GetUserDefinedFieldCache(UserDefinedFieldTargets.Tool));
            PrimaryFormattingDisplay = new FormattingEditorDisplay(info, GUIStrings.Primary, GUIStrings.ToolDisplayFormattingPrimaryExplanation, PRIMARY_FORMATTING_DISPLAY_MAX_SIMPLE_ITEMS,
                                                                   fieldChoices, ToolDisplayFormatting.GetPrimaryFormattingDefault(), () => IsChanged = true);
            DetailsFormattingDisplay = new FormattingEditorDisplay(info, GUIStrings.Details, GUIStrings.ToolDisplayFormattingDetailsExplanation, DETAILS_FORMATTING_DISPLAY_MAX_SIMPLE_ITEMS,
                                                                   fieldChoices, ToolDisplayFormatting.GetDetailsFormattingDefault(), () => IsChanged = true);
            // Loads the stored strings only now that both displays exist, since the RefreshDisplay
            // override below uses them.
            RefreshDisplay();
        }

        public FormattingEditorDisplay PrimaryFormattingDisplay { get; }

        public FormattingEditorDisplay DetailsFormattingDisplay { get; }

        protected override void OnSettingsUpdate(WcfServiceParameters update)
        {
            // Updates that carry neither tool display string concern other settings and are
            // ignored, so they can't reload or discard edits in this editor.
            if (update.ToolDisplayFormattingPrimary == null && update.ToolDisplayFormattingDetails == null)
                return;

            base.OnSettingsUpdate(update);
        }

        /// <summary>
        /// An update to these strings while the user has edits reloads them anyway, after the
        /// warning shown by the base class.
        /// </summary>
        protected override bool DiscardUserEditsOnUpdate => true;

        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            PrimaryFormattingDisplay.Update(serviceParams.ToolDisplayFormattingPrimary);
            DetailsFormattingDisplay.Update(serviceParams.ToolDisplayFormattingDetails);
        }

        /// <summary>
        /// Only the two formatting fields are set; the advanced strings are sent whatever mode is
        /// showing, because slot edits are always written back into them.
        /// </summary>
        protected override WcfServiceParameters GetUpdate() => new WcfServiceParameters
        {
            ToolDisplayFormattingPrimary = PrimaryFormattingDisplay.AdvancedFormatting,
            ToolDisplayFormattingDetails = DetailsFormattingDisplay.AdvancedFormatting
        };

        public class FormattingEditorDisplay : NotifyPropertyChangedBase
        {
            private readonly int mMaxSimpleItems;
            private readonly string mFormattingDefault;
            private readonly Action mIsChangedCallback;

            //"Simple formatting" strings are delimited by this value as a list of values displayed within the "Advanced formatting"
            private const string SIMPLE_FORMATTING_DELIMITER = "; ";
            /// <summary>
            /// Slot changes rebuild the string from background tasks, so concurrent rebuilds are
            /// serialised through this lock.
            /// </summary>
            private readonly object mUpdateAdvancedFormattingLock = new object();
            private string mAdvancedFormatting;

            private bool mAdvancedMode;
            private readonly List<SimpleFormattingItem> mSimpleFormattingItems;
            public string FormattingTitle { get; }
            public string FormattingExplanation { get; }
            public List<FieldChoice> FieldChoices { get; }

            public FormattingEditorDisplay(IDisplayManagerInfo info, string formattingTitle, string formattingExplanation,
                                           int maxSimpleItems, List<FieldChoice> fieldChoices, string formattingDefault,
                                           Action isChangedCallback)
            {
                FormattingTitle = formattingTitle;
                FormattingExplanation = formattingExplanation;
                // Capped at DETAILS_FORMATTING_DISPLAY_MAX_SIMPLE_ITEMS because only three slot
                // properties are exposed; primary gets 1 slot, details 3.
                mMaxSimpleItems = Math.Min(ToolDisplayFormattingEditorVM.DETAILS_FORMATTING_DISPLAY_MAX_SIMPLE_ITEMS, maxSimpleItems);
                FieldChoices = fieldChoices;
                mFormattingDefault = formattingDefault;
                mIsChangedCallback = isChangedCallback;

                // Lists \n and each field as {Reference} - DisplayName, one per line, as syntax
                // help for free text editing.
                this.AdvancedFormattingToolTip = @"\n - New Line" + Environment.NewLine +
                                                string.Join(Environment.NewLine, fieldChoices.Select(c => "{" + c.Reference + @"} - " + c.DisplayName));
                // Each slot gets two rules by index. It may be added only when the slot before
                // holds a field, and cleared only when it is the last slot or the slot after is
                // empty, so slots fill and empty from the end. Slot 0 can be neither added nor
                // cleared by command. With three slots holding A, B and nothing, only slot 1 may
                // be cleared and only slot 2 may be added.
                mSimpleFormattingItems = Enumerable.Range(0, mMaxSimpleItems)
                                                   .Select(idx => new SimpleFormattingItem(info, UpdateAdvancedFormatting, FieldChoices[0],
                                                                                           () => idx != 0 && mSimpleFormattingItems[idx - 1].SimpleFormatting != null,
                                                                                           () => idx != 0 &&
                                                                                                 (mMaxSimpleItems == idx + 1 || mSimpleFormattingItems[idx + 1].SimpleFormatting == null))).ToList();
                //Commands
                this.RestoreDefaultCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Admin_ToolDisplay_Clear)
                {
                    CanExecuteDelegate = _ => true,
                    ExecuteDelegate = _ => RestoreDefaultCommandExecute()
                };
                this.SimpleModeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Admin_ToolDisplay_SimpleMode)
                {
                    CanExecuteDelegate = _ => SimpleModeCommandCanExecute(),
                    ExecuteDelegate = _ => SimpleModeCommandExecute()
                };
                this.AdvancedModeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Admin_ToolDisplay_AdvancedMode)
                {
                    CanExecuteDelegate = _ => !AdvancedMode,
                    ExecuteDelegate = _ => AdvancedModeCommandExecute()
                };
            }

            /// <summary>
            /// Loads a stored string without calling the changed callback, so reading from the
            /// database doesn't mark the editor changed, then chooses the mode from the string's
            /// shape.
            /// </summary>
            public void Update(string displayFormatting)
            {
                mAdvancedFormatting = displayFormatting;
                OnPropertyChanged("AdvancedFormatting");
                RefreshDisplay();
            }

            private void RefreshDisplay() => RefreshSimpleFormatting();

            public ICommand RestoreDefaultCommand { get; }

            private void RestoreDefaultCommandExecute()
            {
                // Goes through the property, so restoring the default counts as a user edit, then
                // re-derives the slots and mode.
                this.AdvancedFormatting = mFormattingDefault;
                RefreshDisplay();
            }

            public string AdvancedFormatting
            {
                get => mAdvancedFormatting;
                set
                {
                    // Only a real change notifies, so a slot rebuild that yields the same string
                    // doesn't mark the editor changed.
                    if (mAdvancedFormatting != value)
                    {
                        mAdvancedFormatting = value;
                        mIsChangedCallback?.Invoke();
                        this.OnPropertyChanged();
                    }
                }
            }

            public string AdvancedFormattingToolTip { get; }

            private void UpdateAdvancedFormatting()
            {
                lock (mUpdateAdvancedFormattingLock)
                {
                    // Empty slots are skipped, so slots A, empty, C give "{A}; {C}".
                    AdvancedFormatting = string.Join(SIMPLE_FORMATTING_DELIMITER,
                                                     mSimpleFormattingItems.Select(item => item?.SimpleFormatting)
                                                                           .Where(f => f != null)
                                                                           .Select(f => "{" + f.Reference + "}"));
                }
            }

            public bool AdvancedMode
            {
                get => mAdvancedMode;
                set
                {
                    if (mAdvancedMode != value)
                    {
                        mAdvancedMode = value;
                        this.OnPropertyChanged();
                    }
                }
            }

            public ICommand AdvancedModeCommand { get; }

            private void AdvancedModeCommandExecute() => AdvancedMode = true;

            public ICommand SimpleModeCommand { get; }

            /// <summary>
            /// Switching back to simple mode is offered only when the current text parses into
            /// slots.
            /// </summary>
            private bool SimpleModeCommandCanExecute() => this.AdvancedMode && GetSimpleFormattings(mAdvancedFormatting) != null;

            private void SimpleModeCommandExecute() => RefreshSimpleFormatting();

            public SimpleFormattingItem SimpleFormatting_First => mSimpleFormattingItems[0];

            /// <summary>
            /// Null when the display has fewer slots, as the second and third are for primary.
            /// </summary>
            public SimpleFormattingItem SimpleFormatting_Second => mSimpleFormattingItems.Skip(1).FirstOrDefault();

            public SimpleFormattingItem SimpleFormatting_Third => mSimpleFormattingItems.Skip(2).FirstOrDefault();

            private void RefreshSimpleFormatting()
            {
                var simpleFormattings = GetSimpleFormattings(mAdvancedFormatting);
                if (simpleFormattings != null) //simple format is viable
                {
                    for (int idx = 0; idx < mSimpleFormattingItems.Count; idx++)
                        mSimpleFormattingItems[idx].SimpleFormattingUpdate(simpleFormattings.Count > idx ? simpleFormattings[idx] : null);

                    AdvancedMode = false;
                }
                else
                    AdvancedMode = true;
            }

            //Return the equivalent simple formatting items or null if not viable
            private List<FieldChoice> GetSimpleFormattings(string formatting)
            {
                var fieldList = ToolDisplayFormatting.GetFormatItems(mAdvancedFormatting).ToList();
                // Rejects strings with no fields or with more fields than slots before checking
                // their exact layout.
                if (fieldList.Count > mMaxSimpleItems || fieldList.Count == 0)
                    return null;

                // The text must be nothing but the field references joined by the delimiter: "{A};
                // {B}" passes, while "{A};{B}" fails the piece count and "Tool {A}" fails the
                // per-piece comparison.
                var updatedFormattings = formatting.Split(new string[] { SIMPLE_FORMATTING_DELIMITER }, StringSplitOptions.None);
                if (updatedFormattings.Length != fieldList.Count)
                    return null;

                if (fieldList.Zip(updatedFormattings, (item, format) => (item, format)).Any(x => x.format != "{" + x.item + "}"))
                    return null;

                // A reference with no matching choice yields a null entry, which leaves that slot
                // empty.
                return fieldList.Select(item => FieldChoices.FirstOrDefault(fc => fc.Reference == item)).ToList();
            }

            /// <summary>
            /// One simple mode slot holding a single field choice; the parent supplies its rebuild
            /// action plus the add and clear rules.
            /// </summary>
            public class SimpleFormattingItem : NotifyPropertyChangedBase
            {
                private Action mChangedCallback;
                private FieldChoice mSimpleFormatting;

                public SimpleFormattingItem(IDisplayManagerInfo info, Action changedCallback, FieldChoice defaultChoice, Func<bool> allowAdd, Func<bool> allowClear)
                {
                    mChangedCallback = changedCallback;
                    SimpleFormattingAddCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Admin_ToolDisplay_SimpleFormattingAdd)
                    {
                        CanExecuteDelegate = _ => allowAdd() && SimpleFormatting == null,
                        ExecuteDelegate = _ => SimpleFormatting = defaultChoice
                    };
                    SimpleFormattingClearCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Admin_ToolDisplay_SimpleFormattingClear)
                    {
                        CanExecuteDelegate = _ => allowClear() && SimpleFormatting != null,
                        ExecuteDelegate = _ => SimpleFormatting = null
                    };
                }

                public ICommand SimpleFormattingAddCommand { get; }

                public ICommand SimpleFormattingClearCommand { get; }

                public FieldChoice SimpleFormatting
                {
                    get => mSimpleFormatting;
                    set
                    {
                        // User changes go through here: the slot updates at once and the advanced
                        // string is rebuilt on a background task, which is why the rebuild takes a
                        // lock.
                        if (mSimpleFormatting != value)
                        {
                            SimpleFormattingUpdate(value);
                            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => mChangedCallback?.Invoke());
                        }
                    }
                }

                /// <summary>
                /// Also called directly by the parent when parsing, which skips the rebuild;
                /// command availability is refreshed because the neighbouring slots' add and clear
                /// rules read this value.
                /// </summary>
                public void SimpleFormattingUpdate(FieldChoice choice)
                {
                    mSimpleFormatting = choice;
                    OnPropertyChanged("SimpleFormatting");
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }
    }
}
