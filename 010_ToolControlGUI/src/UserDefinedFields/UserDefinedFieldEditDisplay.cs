/*
 * Row model for the field table editor; it wraps a field definition together with edit flags. One
 * constructor wraps a loaded field and shows its type as a localized string. The other builds a
 * new definition with an empty name text and an ID the caller chooses, and leaves the type string
 * empty until the name editor sets it. GetUpdate copies the delete flag onto the wrapped Item and
 * returns that same object.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.UserDefinedFields
{
    public class UserDefinedFieldEditDisplay : NotifyPropertyChangedBase
    {
        public WcfUserDefinedField Item { get; }

        public string DataType { get; set; }

        public int ID { get { return Item.ID; } }
        public string Name { get { return Item.NameText.ToString(); } }

        private bool mIsDeleting;

        public bool IsNew { get; }

        public bool IsDeleting
        {
            get
            {
                return mIsDeleting;
            }
            set
            {
                mIsDeleting = value;
                OnPropertyChanged("IsDeleting");
            }
        }

        private bool mIsChanged;
        public bool IsChanged
        {
            get
            {
                return mIsChanged;
            }

            set
            {
                mIsChanged = value;
                // An empty property name makes bindings re-read every property, such as Name after
                // an edit.
                OnPropertyChanged(String.Empty);
            }
        }

        public UserDefinedFieldEditDisplay(WcfUserDefinedField item, TypeConverter dataTypeStringConverter)
        {
            Item = item;
            DataType = dataTypeStringConverter.ConvertToString(null, CultureInfo.CurrentUICulture, item.DataType);
            IsNew = false;
            IsDeleting = false;
            IsChanged = false;
        }

        public UserDefinedFieldEditDisplay(UserDefinedFieldTargets targetTable, int id)
        {
            Item = new WcfUserDefinedField
            {
                ID = id,
                TargetTable = targetTable,
                NameText = new WcfCustomText()
            };

            DataType = String.Empty;
            IsNew = true;
            IsDeleting = false;
            IsChanged = false;
        }

        public WcfUserDefinedField GetUpdate()
        {
            // Each call sets Delete from the current flag, so a row that is not flagged is sent
            // with Delete false.
            Item.Delete = IsDeleting;
            return Item;
        }
    }
}
