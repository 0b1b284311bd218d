/*
 * Filters employee lists by a case-insensitive substring typed on the on-screen keyboard. The text
 * is matched against the display name and the customer id. Entering text registers FilterDelegate
 * with the filter manager under this filter's key. Cancelling the keyboard or clearing the filter
 * removes it.
 */
using System;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Filters
{
    public class EmployeeTextFilter : AbstractFilterCandidate
    {
        #region class fields

        private string mFilterTargetText;
        private IDisplayManagerInfo mInfo;

        #endregion // class fields

        #region constructor

        public EmployeeTextFilter(IFilterManager boss, IDisplayManagerInfo info, bool activated) : base(boss, info, FilterKeys.EmployeeTextFilter,
            GUIStrings.Employee, System.Windows.Media.Brushes.White, "Employee_Image", activated)
        {
            mInfo = info;
        }

        #endregion // constructor

        #region base class overrides

        /// <summary>
        /// An empty or null filter text lets every item through. Otherwise only employees, whether
        /// bare or wrapped in a SelectableScreenObject, can match. For example, "smi" matches the
        /// display name "John Smith", and it also matches a customer id containing "SMI".
        /// </summary>
        protected override bool FilterDelegate(object item)
        {
            if (!string.IsNullOrEmpty(mFilterTargetText))
            {
                WcfEmployee candidate;
                if(item is SelectableScreenObject screenObj)
                {
                    candidate = screenObj.WrappedScreenObject as WcfEmployee;
                }
                else
                {
                    candidate = item as WcfEmployee;
                }
                if (candidate == null) return false;
                if (candidate.DisplayName.IndexOf(mFilterTargetText, StringComparison.OrdinalIgnoreCase) >= 0 || (!string.IsNullOrEmpty(candidate.CustomerId) && candidate.CustomerId.IndexOf(mFilterTargetText, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    return true;   
                }

                return false; 
            }

            return true;
        }

        protected override void ModifyCommandExecute()
        {
            var touchKeyboard = new TouchScreenKeyboardOverlayVM(
                mInfo,
                TouchScreenKeyboardKeySets.FullKeyboard,
                GUIStrings.EnterFilterText,
                mFilterTargetText ?? string.Empty,
                OnFilterTextChanged);
            touchKeyboard.Launch();
        }

        /// <summary>
        /// A null result, from a cancelled keyboard, deactivates the filter. Activity follows the
        /// raw result while the stored text is trimmed, so whitespace-only input leaves the filter
        /// active but matching everything.
        /// </summary>
        private void OnFilterTextChanged(string result)
        {
            mFilterTargetText = result?.Trim();
            IsActive = result != null;
            if (IsActive)
            {
                mBoss.AddFilter(mKey, FilterDelegate);
            }
            else
            {
                mBoss.RemoveFilter(mKey);
            }
        }

        /// <summary>
        /// The text is cleared before the base clear logic runs.
        /// </summary>
        protected override void ClearCommandExecute()
        {
            mFilterTargetText = null;
            base.ClearCommandExecute();
        }
        #endregion // base class overrides
    } // end class EmployeeTextFilter
} // end namespace ToolControlGUI.Employees.Filters
