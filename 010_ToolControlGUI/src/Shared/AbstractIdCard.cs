using System;
using System.Windows.Media;
using Common;
using GuiShared;
using ToolControlGUI.AdminClient;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// View model of an identification card: an image, a name, a sub name, a line of additional
    /// information and a small image. Derived cards load their object by id; the images are built
    /// on first read after each change.
    /// </summary>
    public abstract class AbstractIdCard : NotifyPropertyChangedBase, IAbstractIdCard, IDeviceIdCard, IObjectEditorSubUI
    {
        #region DataMembers
        protected readonly IDisplayManagerInfo mInfo;
        private string mAdditionalInfo;
        private ImageSource mDisplayImage;
        private ImageSource mMiniImage;
        #endregion

        protected AbstractIdCard(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        #region Derived cards
        public abstract string DisplayName { get; }

        public abstract string SubName { get; }

        protected abstract ImageSource GetImage();

        protected abstract ImageSource GetMiniImage();

        /// <summary>
        /// Loads the object with the given id; the card is refreshed afterwards.
        /// </summary>
        protected abstract void ChangeSelection(int id);

        /// <summary>
        /// Shows a blank new object; the card is refreshed afterwards.
        /// </summary>
        protected abstract void CreateNew(int homeLocationId);
        #endregion

        #region Properties
        public string AdditionalInfo
        {
            get { return mAdditionalInfo; }
            protected set
            {
                mAdditionalInfo = value;
                OnPropertyChanged(nameof(AdditionalInfo));
            }
        }

        /// <summary>
        /// The card's image; setting null makes the next read build it again.
        /// </summary>
        public ImageSource DisplayImage
        {
            get { return mDisplayImage ?? (mDisplayImage = GetImage()); }
            protected set
            {
                mDisplayImage = value;
                OnPropertyChanged(nameof(DisplayImage));
            }
        }

        public ImageSource MiniImage
        {
            get { return mMiniImage ?? (mMiniImage = GetMiniImage()); }
        }
        #endregion

        #region Selection
        /// <summary>
        /// Shows the object with the given id.
        /// </summary>
        public void ChangeSelectionId(int id)
        {
            ChangeSelection(id);
            Refresh();
        }

        /// <summary>
        /// Tells the view that everything on the card may have changed; the images are built again.
        /// </summary>
        public void Refresh()
        {
            mDisplayImage = null;
            mMiniImage = null;
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(SubName));
            OnPropertyChanged(nameof(AdditionalInfo));
            OnPropertyChanged(nameof(DisplayImage));
            OnPropertyChanged(nameof(MiniImage));
        }
        #endregion

        #region IObjectEditorSubUI
        /// <summary>
        /// Never raised: a card has nothing to edit.
        /// </summary>
        public event Action Changed { add { } remove { } }

        public event Action ConflictingUpdate { add { } remove { } }

        void IObjectEditorSubUI.ChangeSelection(int id, bool[] permissions)
        {
            ChangeSelectionId(id);
        }

        void IObjectEditorSubUI.CreateNew(int homeLocationId, bool[] permissions)
        {
            CreateNew(homeLocationId);
            Refresh();
        }

        public virtual void Dispose()
        {
        }
        #endregion
    }
}
