/*
 * Tracks validation results for data binding through IDataErrorInfo. Every indexer lookup calls
 * ValidateProperty and stores a non-null error under the property name, or drops that name's entry
 * when the result is null. HasValidationErrors, GetValidationErrors and Error read the same
 * dictionary, so they cover only properties the indexer has already been asked about.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common;
using ToolControlSystem;

namespace ToolControlGUI.Shared
{
    public abstract class AbstractDataErrorInfoProvider : NotifyPropertyChangedBase, IDataErrorInfo
    {
        private Dictionary<string, ValidationError> mValidationErrors = new Dictionary<string, ValidationError>();
        
        /// <summary>
        /// The default reports no error, so a subclass that does not override this never records
        /// anything.
        /// </summary>
        protected virtual ValidationError ValidateProperty(string propertyName)
        {
            return null;
        }

        public bool HasValidationErrors()
        {
            return mValidationErrors.Any();
        }

        public List<ValidationError> GetValidationErrors()
        {
            return mValidationErrors.Values.ToList();
        }

        protected void ClearValidationErrors()
        {
            mValidationErrors.Clear();
        }

        public string Error => string.Join("\n", mValidationErrors.Values);
        public string this[string columnName]
        {
            get
            {
                var error = ValidateProperty(columnName);
                if (error != null)
                {
                    if (!mValidationErrors.ContainsKey(columnName))
                    {
                        mValidationErrors.Add(columnName, error);
                    }
                    else
                    {
                        mValidationErrors[columnName] = error;
                    }
                }
                else if (mValidationErrors.ContainsKey(columnName))
                {
                    mValidationErrors.Remove(columnName);
                }

                // Null means the property is valid; otherwise the error's display string is
                // returned, while Error joins the stored errors' plain ToString forms.
                return error?.ToDisplayString();
            }
        }
    }
}
