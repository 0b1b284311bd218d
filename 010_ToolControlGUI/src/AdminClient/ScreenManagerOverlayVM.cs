/*
 * Shows a screen-navigation manager inside an overlay, either for picking one object or only for
 * browsing. The constructor taking a callback enables selection and may preselect an ID by sending
 * the manager a hot link. The other constructor turns selection off and has no callback. Select
 * and cancel first check the manager for unsaved changes and, if there are any, ask through a
 * save-changes dialog. Finishing calls OnFinished and then passes the callback either the selected
 * object or null.
 */
namespace ToolControlGUI.AdminClient
{
    using System;
    using System.Windows.Input;

    using Common;
    using GuiShared;
    using GuiShared.ViewModels;
    using ToolControlGUI.Shared;
    using ToolControlGUI.Shared.SelectorButtons;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Interfaces;

    public class ScreenManagerOverlayVM : AbstractOverlayVM
    {
        private readonly Action<IScreenObject> mCallback;

        public ScreenManagerOverlayVM(string userPrompt, IBasicScreenNavigation manager, int? initialSelectedId, Action<IScreenObject> callback, IDisplayManagerInfo info)
            : this(userPrompt, manager, initialSelectedId, callback, true, info)
        {
        }

        public ScreenManagerOverlayVM(string userPrompt, IBasicScreenNavigation manager, IDisplayManagerInfo info)
            : this(userPrompt, manager, null, null, false, info)
        {
        }

        private ScreenManagerOverlayVM(string userPrompt, IBasicScreenNavigation manager, int? initialSelectedId, Action<IScreenObject> callback, bool enableSelection, IDisplayManagerInfo info)
            : base(info)
        {
            mCallback = callback;
            Instructions = userPrompt;
            Manager = manager;
            EnableSelection = enableSelection;

            if (initialSelectedId.HasValue)
            {
                // The preselection goes through the manager's hot link handling, so it uses the
                // same lookup and not-found behaviour as a user-followed link.
                Manager.ExecuteHotLink(new ToolControlSystem.DisplayClasses.DashboardHotLinkNavigationInfo(initialSelectedId.Value, string.Empty, false));
            }

            // Select is allowed only while the manager has a selected object.
            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ScreenManagerOverlayVMSelect, HandlerType.DisplayOverlay_UI, false)
            {
                CanExecuteDelegate = x => Manager.SelectedScreenObject != null,
                ExecuteDelegate = x => SelectExecute(),
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ScreenManagerOverlayVMCancel, HandlerType.DisplayOverlay_UI, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => CancelExecute(),
            };
        }

        public string Instructions { get; }

        public bool EnableSelection { get; }

        public IBasicScreenNavigation Manager { get; }

        /// <summary>
        /// Unsaved state belongs to the manager; with no manager the overlay reports no changes.
        /// </summary>
        public override bool IsChanged => Manager?.IsChanged ?? false;

        public ICommand SelectCommand { get; }

        public ICommand CancelCommand { get; }

        private void CancelExecute()
        {
            if (IsChanged)
            {
                Log.Write("Unsaved changes, asking user to keep or discard");
                // If the user keeps the changes, nothing further happens and the overlay stays
                // open.
                DialogOverlayVMFactory.Create(DialogOverlayOptions.SaveChangesPrompt, Info, OnDiscardChangesDialogResult).Launch();
            }
            else
            {
                Cancel();
            }
        }

        private void Cancel()
        {
            // The overlay is finished before the callback runs. Cancelling reports null, and in
            // browse mode there is no callback to call.
            OnFinished();
            mCallback?.Invoke(null);
        }

        private void OnDiscardChangesDialogResult(bool discardChanges)
        {
            Log.Write($"User response to discard {discardChanges}");
            if (discardChanges)
            {
                Cancel();
            }
        }

        private void SelectExecute()
        {
            if (IsChanged)
            {
                Log.Write("Unsaved changes, asking user to keep or discard");
                // Selection only proceeds once the user agrees to discard the edits; otherwise the
                // overlay stays open with the edits intact.
                DialogOverlayVMFactory.Create(DialogOverlayOptions.SaveChangesPrompt, Info, discardChanges =>
                {
                    if (discardChanges)
                    {
                        Select();
                    }
                }).Launch();
            }
            else
            {
                Select();
            }
        }

        private void Select()
        {
            // The Id part is left blank when nothing is selected.
            Log.Write($"User selected {Manager.SelectedScreenObject?.DisplayName ?? "null"} (Id: {Manager.SelectedScreenObject?.Id})");
            OnFinished();
            mCallback?.Invoke(Manager.SelectedScreenObject);
        }
    }
}
