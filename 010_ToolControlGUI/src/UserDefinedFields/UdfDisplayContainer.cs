/*
 * Wraps one object's user-defined field definitions as display models that all read and write one
 * shared value array, which Refresh supplies. Each display gets its position in the definition
 * list as its index into that array. The container listens to every display and re-announces any
 * value edit as a change of "Fields". Dispose removes those handlers again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.UserDefinedFields
{
    public class UdfDisplayContainer : NotifyPropertyChangedBase, IDisposable
    {
        public List<AbstractUserDefinedFieldDisplay> UserDefinedFields { get; }

        public UdfDisplayContainer(IEnumerable<WcfUserDefinedField> objectUserDefinedFields)
        {
            UserDefinedFields = objectUserDefinedFields
                .Select((i, index) => UserDefinedFieldDisplayFactory.BuildUdfDisplay(i, index))
                .ToList();

            UserDefinedFields.ForEach(udf => AddPropertyChangeHandler(udf, FieldChanged));
        }

        public void Dispose()
        {
            UserDefinedFields.ForEach(udf => RemovePropertyChangeHandler(udf));
        }

        private void FieldChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UserDefinedFieldDisplay<object>.FieldValue) ||
                e.PropertyName == nameof(UserDefinedFieldDisplayNumeric<object>.FieldValueString))
            {
                OnPropertyChanged("Fields");
            }
        }

        public void Refresh(object[] instanceValues)
        {
            // Every display gets the same array instance, so an edit through any display writes
            // straight into the caller's array.
            UserDefinedFields.ForEach(udf => udf.RefreshValues(instanceValues));
        }
    }
}
