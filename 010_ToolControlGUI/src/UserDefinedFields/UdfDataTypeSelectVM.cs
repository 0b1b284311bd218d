/*
 * Lets the user pick a data type for a new user-defined field on one target table and reports the
 * outcome through the callback given to the constructor. Finishing passes a new field with ID -1,
 * the chosen type and an empty name text. Cancelling passes null, so the caller must read null as
 * no field created. Both commands run the base handler before the callback.
 */
using System;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.UserDefinedFields
{
    public class UdfDataTypeSelectVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<WcfUserDefinedField> mCallback;
        private readonly UserDefinedFieldTargets mTargetTable;
        /// <summary>
        /// Starts as Text, so finishing without touching the selector yields a Text field.
        /// </summary>
        private UserDefinedFieldDataTypes mSelectedDataType = UserDefinedFieldDataTypes.Text;

        public UdfDataTypeSelectVM(UserDefinedFieldTargets targetTable, IDisplayManagerInfo info, Action<WcfUserDefinedField> callback) : base(string.Empty, info)
        {
            mCallback = callback;
            mTargetTable = targetTable;
        }

        protected override bool FinishCommandCanExecute()
        {
            // Always enabled, because some data type is always selected.
            return true;
        }

        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();
            mCallback?.Invoke(new WcfUserDefinedField
            {
                ID = -1,  // this is "new"
                TargetTable = mTargetTable,
                DataType = SelectedDataType,
                NameText = new WcfCustomText()  // the "New" UDF has no Text
            });
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }

        public UserDefinedFieldDataTypes SelectedDataType
        {
            get => mSelectedDataType;
            set
            {
                mSelectedDataType = value;
                OnPropertyChanged(nameof(SelectedDataType));
            }
        }
    }
}
