/*
 * Maps a DialogOverlayOptions value to a configured DialogOverlayVM and passes the caller's
 * callback through. Options without a case throw NotImplementedException.
 */
using ToolControlSystem.LocalizedText;
using GuiShared.ViewModels;
using System;

namespace ToolControlGUI.Shared.SelectorButtons
{
    public static class DialogOverlayVMFactory
    {
        public static DialogOverlayVM Create(DialogOverlayOptions option, IDisplayManagerInfo info, Action<bool> callback)
        {
            switch (option)
            {
                case DialogOverlayOptions.SaveChangesPrompt:
                    // The yes button carries the discard text and the no button the return text,
                    // so the affirmative answer means discarding the changes.
                    return new DialogOverlayVM(
                        question: GUIStrings.UnsavedChangesWarning,
                        info: info,
                        callback: callback,
                        yesText: GUIStrings.UnsavedChangesDiscardOption,
                        noText: GUIStrings.UnsavedChangesReturnOption,
                        messageFontSize: 28);

                case DialogOverlayOptions.CancelConfirm:
                    // Affirmative confirms the cancel.
                    return new DialogOverlayVM(GUIStrings.Cancel + ": " + GUIStrings.AreYouSure, info, callback);

                // Adding a new enum value requires a case here, or this throws.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
