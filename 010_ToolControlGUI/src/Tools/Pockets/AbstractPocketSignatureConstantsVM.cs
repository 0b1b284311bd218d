/*
 * Backs an editor for a pocket's absent and present signature constants. Edit rights come from a
 * permission list that the subclass supplies. LoadSignatures fills both constant sets from a
 * serialized string, or from defaults, and marks an override as active whenever a string was
 * given. Changing IsOverrideActive through its public setter also runs a hook that subclasses can
 * override. Subclasses must handle key presses and focus loss in the constant fields.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Pockets
{
    public abstract class AbstractPocketSignatureConstantsVM : NotifyPropertyChangedBase
    {
        public const Permissions EditPermission = Permissions.PocketFeaturesAdmin;

        private bool mCanEdit;
        public bool CanEdit
        {
            get => mCanEdit;
            private set
            {
                if (mCanEdit != value)
                {
                    mCanEdit = value;
                    OnPropertyChanged("CanEdit");
                }
            }
        }

        protected IReadOnlyList<bool> mPermissions;
        protected void UpdateCanEdit(IReadOnlyList<bool> permissions)
        {
            mPermissions = permissions;
            // The list is indexed by the enum's integer value, and a null list gives false, so
            // editing stays off until permissions arrive.
            CanEdit = permissions?[(int)EditPermission] ?? false;
        }

        protected SignatureConstants mSignatureMatchConstants_Absent;
        public SignatureConstants SignatureMatchConstants_Absent
        {
            get => mSignatureMatchConstants_Absent;
            protected set
            {
                mSignatureMatchConstants_Absent = value;
                OnPropertyChanged("SignatureMatchConstants_Absent");
            }
        }

        protected SignatureConstants mSignatureMatchConstants_Present;
        public SignatureConstants SignatureMatchConstants_Present
        {
            get => mSignatureMatchConstants_Present;
            protected set
            {
                mSignatureMatchConstants_Present = value;
                OnPropertyChanged("SignatureMatchConstants_Present");
            }
        }

        protected void LoadSignatures(string signatureConstantsSerialized = null)
        {
            // The flag follows whether a string was passed, not whether it deserialized, and it
            // raises a change notice even when the value is unchanged.
            UpdateIsOverrideActive(signatureConstantsSerialized != null);
            // A null result from deserializing falls back to the default constants, so both
            // properties are always set.
            PocketSignatureConstants sigs = SignatureConstantsSerializer.DeserializeFromString(signatureConstantsSerialized) ?? PocketSignatureConstants.Default();
            SignatureMatchConstants_Absent = sigs.Absent;
            SignatureMatchConstants_Present = sigs.Present;
        }

        private bool mIsOverrideActive;
        public bool IsOverrideActive
        {
            get => mIsOverrideActive;
            set
            {
                if (mIsOverrideActive != value)
                {
                    // Only real changes get here; LoadSignatures sets the flag directly and never
                    // runs the hook.
                    UpdateIsOverrideActive(value);
                    IsOverrideSetter_AdditionalAction();
                }
            }
        }

        /// <summary>
        /// Runs only from the public setter, after the flag and its notice are updated.
        /// </summary>
        protected virtual void IsOverrideSetter_AdditionalAction() { }

        private void UpdateIsOverrideActive(bool value)
        {
            mIsOverrideActive = value;
            OnPropertyChanged("IsOverrideActive");
        }

        public abstract void KeyPressedInConstant(Key pressedKey);
        public abstract void ConstantLostFocus();
    }
}
