/*
 * Represents one generic item linked to a template as a bindable row. The id and name are fixed at
 * construction; the work-location flag and the selection flag can change. Each flag setter returns
 * early when the value is unchanged. Otherwise it stores the value, calls the change callback
 * passed to the constructor, and then raises property change. ToWcf sends only the id and the
 * work-location flag, so the selection flag is not included. Equality and hashing use Id alone.
 */
using System;
using Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    public class GenericForTemplateDisplay : NotifyPropertyChangedBase, IScreenObject, I_IdObject
    {
        /// <summary>
        /// May be null; both setters call it through ?. and skip it in that case.
        /// </summary>
        private readonly Action mIsChangedCallback;
        
        private bool mWorkLocationEnabled;
        private bool mIsSelected;

        public GenericForTemplateDisplay(int id, string name, bool workLocationEnabled, bool isSelected, Action isChangedCallback)
        {
            Id = id;
            DisplayName = name;
            mWorkLocationEnabled = workLocationEnabled;
            mIsSelected = isSelected;
            mIsChangedCallback = isChangedCallback;
        }

        public string DisplayName { get; }

        public int Id { get; }

        public bool WorkLocationEnabled
        {
            get
            {
                return mWorkLocationEnabled;
            }

            set
            {
                if (mWorkLocationEnabled == value)
                {
                    return;
                }

                mWorkLocationEnabled = value;
                // Runs before OnPropertyChanged, so the callback already sees the stored value.
                mIsChangedCallback?.Invoke();
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }

            set
            {
                if (mIsSelected == value)
                {
                    return;
                }

                mIsSelected = value;
                mIsChangedCallback?.Invoke();
                OnPropertyChanged();
            }
        }

        public WcfTemplateGenericJunction ToWcf()
        {
            return new WcfTemplateGenericJunction(Id, mWorkLocationEnabled);
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public override bool Equals(object obj)
        {
            GenericForTemplateDisplay test = obj as GenericForTemplateDisplay;
            // Two rows with Id 5 count as equal even if their names or flags differ, which matches
            // GetHashCode returning the Id.
            return test != null && test.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id;
        }
    }
}
