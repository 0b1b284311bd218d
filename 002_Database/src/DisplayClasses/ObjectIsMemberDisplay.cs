using System;
using ToolControlSystem.Enums;

namespace Database.DisplayClasses
{
    /// <summary>
    /// One employee or group with whether it is a member of the group or employee being edited,
    /// and what the viewer may see and change; changing membership calls the changed callback.
    /// </summary>
    public class ObjectIsMemberDisplay : HotLinkListProviderBase
    {
        private readonly Action mIsChangedCallback;
        private bool mIsMember;

        public ObjectIsMemberDisplay(int objectId, string objectName, int homeLocationId, bool isMember, bool isVisible, bool isEditable, HotLinkTargetTypes type, Action isChangedCallback)
            : base(type, objectId, objectName, homeLocationId)
        {
            mIsMember = isMember;
            IsVisible = isVisible;
            IsEditable = isEditable;
            mIsChangedCallback = isChangedCallback;
        }

        public bool IsMember
        {
            get => mIsMember;
            set
            {
                if (mIsMember == value) return;
                mIsMember = value;
                mIsChangedCallback?.Invoke();
            }
        }

        public bool IsVisible { get; }

        public bool IsEditable { get; }
    }
}
