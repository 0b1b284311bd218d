using ToolControlSystem.LocalizedText;
using GuiShared.ViewModels;
using System;

namespace ToolControlGUI.Shared.SelectorButtons
{
    public static class DialogOverlayVMFactory
    {
        /// <summary>
        /// Builds the dialog model for the given option; any option without a case throws
        /// NotImplementedException, so each new option needs its own case here.
        /// </summary>
        public static DialogOverlayVM Create(DialogOverlayOptions option, IDisplayManagerInfo info, Action<bool> callback)
        {
            switch (option)
            {
                case DialogOverlayOptions.UnsavedChanges:
                    // Affirmative means discard the unsaved changes and negative returns to
                    // editing; the callback receives the user's choice.
                    return new DialogOverlayVM(
                        message: GUIStrings.UnsavedChangesWarning,
                        info: info,
                        callback: callback,
                        affirmativeText: GUIStrings.UnsavedChangesDiscardOption,
                        negativeText: GUIStrings.UnsavedChangesReturnOption,
                        flashingDuration: 0,
                        flipAffirmativeAndNegativeButtons: false,
                        displayTransparentOverlay: false,
                        messageFontSize: 28);

                default:
                    throw new NotImplementedException();
            }
        }
    }
}
