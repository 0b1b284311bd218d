using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace Database.DisplayClasses
{
    /// <summary>
    /// A location of the tree with the profile one employee or group holds there. Children are
    /// filled by the caller once the tree is built, so Traverse sees the hierarchy.
    /// </summary>
    public class LocationTreeProfilePicker : LocationTreeDisplay, IProfilePicker
    {
        private readonly Action mIsChangedCallback;
        private NameId mSelectedProfile;

        public LocationTreeProfilePicker(int id, string name, LocationTypes type, int parentId, NameId selectedProfile, Action isChangedCallback)
            : base(id, name, parentId, type, null)
        {
            mSelectedProfile = selectedProfile;
            mIsChangedCallback = isChangedCallback;
        }

        public NameId SelectedProfile
        {
            get => mSelectedProfile;
            set
            {
                if (Equals(mSelectedProfile, value)) return;
                mSelectedProfile = value;
                OnPropertyChanged();
                mIsChangedCallback?.Invoke();
            }
        }

        public List<NameId> GrantableProfiles { get; set; } = new List<NameId>();

        public List<InheritedProfileDisplay> InheritedProfiles { get; set; } = new List<InheritedProfileDisplay>();

        public List<LocationTreeProfilePicker> Children { get; set; } = new List<LocationTreeProfilePicker>();

        public bool IsEditable => GrantableProfiles.Any(gp => gp.Id != -1) && (SelectedProfile.Id == -1 || GrantableProfiles.Contains(SelectedProfile));

        /// <summary>
        /// This picker followed by all its descendants, depth first.
        /// </summary>
        public IEnumerable<LocationTreeProfilePicker> Traverse()
        {
            yield return this;
            foreach (var child in Children.Where(c => c != null))
            {
                foreach (var descendant in child.Traverse())
                    yield return descendant;
            }
        }
    }
}
