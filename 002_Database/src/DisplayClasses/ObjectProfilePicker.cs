using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace Database.DisplayClasses
{
    /// <summary>
    /// One employee, group or location with the profile it holds at a location; changing the
    /// selected profile calls the changed callback.
    /// </summary>
    public class ObjectProfilePicker : HotLinkListProviderBase, IProfilePicker
    {
        private readonly Action mIsChangedCallback;
        private NameId mSelectedProfile;

        public ObjectProfilePicker(int objectId, string objectName, int homeLocationId, NameId selectedProfile, Action isChangedCallback, HotLinkTargetTypes type)
            : base(type, objectId, objectName, homeLocationId)
        {
            mSelectedProfile = selectedProfile;
            mIsChangedCallback = isChangedCallback;
        }

        public string DisplayName => ObjectName;

        public NameId SelectedProfile
        {
            get => mSelectedProfile;
            set
            {
                if (Equals(mSelectedProfile, value)) return;
                mSelectedProfile = value;
                mIsChangedCallback?.Invoke();
            }
        }

        public List<NameId> GrantableProfiles { get; set; } = new List<NameId>();

        public List<InheritedProfileDisplay> InheritedProfiles { get; private set; } = new List<InheritedProfileDisplay>();

        public void SetInheritedProfiles(List<InheritedProfileDisplay> inheritedProfiles)
        {
            InheritedProfiles = inheritedProfiles;
        }

        public bool IsEditable => GrantableProfiles.Any(gp => gp.Id != -1) && (SelectedProfile.Id == -1 || GrantableProfiles.Contains(SelectedProfile));
    }
}
