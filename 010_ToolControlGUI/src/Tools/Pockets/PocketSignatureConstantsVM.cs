using System;
using System.Windows.Input;
using Database;
using Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Pockets
{
    /// <summary>
    /// Child editor of a master tool's pocket signature constants: the tool's own constants when
    /// the override is active, else the defaults.
    /// </summary>
    public class PocketSignatureConstantsVM : AbstractPocketSignatureConstantsVM, IObjectEditorSubUI
    {
        private readonly IDisplayManagerInfo mInfo;
        private bool mIsChanged;

        public PocketSignatureConstantsVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            LoadSignatures();
        }

        public bool IsChanged
        {
            get { return mIsChanged; }
            private set
            {
                bool wasChanged = mIsChanged;
                mIsChanged = value;
                OnPropertyChanged(nameof(IsChanged));
                if (value && !wasChanged)
                    Changed?.Invoke();
            }
        }

        /// <summary>
        /// The constants to save; null (the defaults apply) when the override is off.
        /// </summary>
        public string GetUpdate()
        {
            if (!IsOverrideActive)
                return null;
            return SignatureConstantsSerializer.SerializeToString(new PocketSignatureConstants
            {
                Absent = mSignatureMatchConstants_Absent,
                Present = mSignatureMatchConstants_Present
            });
        }

        protected override void IsOverrideSetter_AdditionalAction()
        {
            IsChanged = true;
        }

        public override void KeyPressedInConstant(Key pressedKey)
        {
            if (pressedKey == Key.Return)
                ConstantLostFocus();
        }

        public override void ConstantLostFocus()
        {
            IsChanged = true;
        }

        #region IObjectEditorSubUI
        public event Action Changed;
        public event Action ConflictingUpdate;

        public void ChangeSelection(int id, bool[] permissions)
        {
            WcfMasterToolData data;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                data = new WcfMasterToolDataGetter(connection).GetByPrimaryKey(id);
            }
            UpdateCanEdit(permissions);
            LoadSignatures(data?.SignatureConstants);
            mIsChanged = false;
            OnPropertyChanged(nameof(IsChanged));
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            UpdateCanEdit(permissions);
            LoadSignatures();
            mIsChanged = false;
            OnPropertyChanged(nameof(IsChanged));
        }

        public void Dispose()
        {
        }
        #endregion
    }
}
