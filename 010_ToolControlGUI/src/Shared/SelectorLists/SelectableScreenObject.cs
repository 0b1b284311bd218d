/*
 * Wraps a screen object so it can carry an IsSelected flag with change notification, passing Id
 * and DisplayName through to the wrapped object.
 */
using Common;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    public class SelectableScreenObject : NotifyPropertyChangedBase, IScreenObject
    {
        private bool mIsSelected;

        public string DisplayName => WrappedScreenObject.DisplayName;

        public int Id => WrappedScreenObject.Id;

        public bool IsSelected
        {
            get => mIsSelected;

            set
            {
                // PropertyChanged is raised only on an actual change; the initial value set by the
                // constructor raises nothing.
                if (mIsSelected != value)
                {
                    mIsSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Gets the screen object that was wrapped to be selectable.
        /// </summary>
        public IScreenObject WrappedScreenObject { get; }

        public SelectableScreenObject(IScreenObject screenObject, bool initiallySelected = false)
        {
            WrappedScreenObject = screenObject;
            mIsSelected = initiallySelected;
        }

        /// <summary>
        /// Builds a NameId from the id and name and wraps it.
        /// </summary>
        public SelectableScreenObject(int id, string name, bool initiallySelected = false)
            : this(new NameId(id, name), initiallySelected)
        {
        }
    }
}
