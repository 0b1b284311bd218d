using System;
using System.Windows.Controls;
using GuiShared;
using GuiShared.ViewModels;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// ViewModel for the overlay to prompt user for password input with touch screen
    /// </summary>
    public class TouchScreenKeyboardOverlayPwBoxVM : TouchScreenKeyboardOverlayVM
    {
        #region Construction...
        /// <summary>
        /// Starts with empty text and passes true to the base, which hides the entered characters.
        /// The default maximum length is 256.
        /// </summary>
        public TouchScreenKeyboardOverlayPwBoxVM(IDisplayManagerBase info, string userPrompt, Action<string> callback, TouchScreenKeyboardKeySets keySet = TouchScreenKeyboardKeySets.FullKeyboard, int maxLength = 256, int inactivityTimeoutSeconds = 0) 
            : base(info, keySet, userPrompt, string.Empty, callback, true, maxLength, inactivityTimeoutSeconds)
        {
        }
        #endregion

        #region Command Implementations...
        /// <summary>
        /// When the text is hidden the command parameter must be the PasswordBox; any other object
        /// makes the cast null and the Password read throws.
        /// </summary>
        protected override void AcceptCommandExecute(object pwBox)
        {            
            //Edge case: User switches to uppercase, enters password, then tries to submit. This ensures they retain uppercase. 
            if (TextIsHidden)
            {
                var passwordBox = pwBox as PasswordBox;
                Text = passwordBox.Password;
            }

            Finish(Text);
        }
        #endregion

    }
}
