/*
 * Drives the overlay that names a user-defined field and, for a new field, picks its data type.
 * The display passed in is edited in place: on finish the chosen type and name are written into
 * its Item, and the result is validated against the database and the sibling fields. The callback
 * then receives that same display, or null on cancel. Finish is enabled only while the name is not
 * blank.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Database.Validators;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.CustomText;

namespace ToolControlGUI.UserDefinedFields
{
    public class UdfNameEditorVM : AbstractStandardDeviceOverlayVM
    {
        private UserDefinedFieldEditDisplay mUdfToEdit;
        private readonly Action<UserDefinedFieldEditDisplay> mCallback;

        private readonly List<WcfUserDefinedField> mExistingItems;

        /// <summary>
        /// Read from the display once, at construction; it decides whether Finish writes the data
        /// type, and an existing field's type is left as it is.
        /// </summary>
        public bool IsNew { get; }

        private UserDefinedFieldDataTypes mSelectedDataType = UserDefinedFieldDataTypes.Text;

        public UserDefinedFieldDataTypes SelectedDataType
        {
            get
            {
                return mSelectedDataType;
            }

            set
            {
                mSelectedDataType = value;
                OnPropertyChanged("SelectedDataType");
            }
        }

        private CustomTextVM mNameText;
        public CustomTextVM NameText
        {
            get
            {
                return mNameText;
            }

            private set
            {
                mNameText = value;
                OnPropertyChanged(nameof(NameText));
            }
        }

        public UdfNameEditorVM(IDisplayManagerInfo info,
            UserDefinedFieldEditDisplay udfToEdit,
            string targetObjectName,
            Action<UserDefinedFieldEditDisplay> callback,
            List<WcfUserDefinedField> existingItems)
            : base(GUIStrings.Editing + ": " + GUIStrings.UserDefinedFields + "\n" +
                    (udfToEdit.IsNew ? GUIStrings.New : udfToEdit.Name) + " (" + targetObjectName + ")",
                  info)
        {
            IsNew = udfToEdit.IsNew;
            // Seeds the text editor with the field's current name text.
            NameText = new CustomTextVM(udfToEdit.Item.NameText, GUIStrings.Name, info, false, 50);
            mExistingItems = existingItems;
            mUdfToEdit = udfToEdit;
            mCallback = callback;
        }

        protected override bool FinishCommandCanExecute()
        {
            return !string.IsNullOrWhiteSpace(NameText.DisplayName);
        }

        protected override void OnFinished()
        {
            base.OnFinished();
        }

        protected override void FinishCommandExecute()
        {
            if (IsNew)
            {
                mUdfToEdit.Item.DataType = SelectedDataType;
                // The display keeps its own localized type string for the list, made with the same
                // converter and UI culture that the table editor uses for loaded fields.
                mUdfToEdit.DataType = TypeDescriptor.GetConverter(typeof(UserDefinedFieldDataTypes))
                    .ConvertToString(null, CultureInfo.CurrentUICulture, mSelectedDataType);
            }

            // The Item is changed in place before validation, so the validator sees the new name
            // and type.
            mUdfToEdit.Item.NameText = NameText.GetResult();

            List<ValidationError> validationErrors;
            using (var conn = Database.DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                // existingItems is the table's full list of items, so for an edit it also holds
                // this field itself.
                validationErrors = WcfUserDefinedFieldValidator.Validate(mUdfToEdit.Item, conn, true, mExistingItems);
            }

            if (validationErrors.Count > 0)
            {
                // The throw skips the base finish and the callback, so the caller gets nothing
                // back for invalid input.
                throw new ToolControlValidationException(ConditionLocations.UdfNameEditorVM_FinishCommandExecute,
                    validationErrors);
            }

            base.FinishCommandExecute();
            mCallback?.Invoke(mUdfToEdit);
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }
    }
}
