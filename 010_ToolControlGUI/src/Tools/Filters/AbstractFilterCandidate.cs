/*
 * Base for toggleable tool display filters. Each instance holds a key and a predicate, and it
 * registers the predicate with the filter manager under that key when it turns on and removes it
 * when it turns off. Two commands drive the state: Modify flips it and Clear switches it off.
 * IsActive raises change notifications so bound views follow. Caption, colour and a lazily
 * resolved image resource supply what is shown. Subclasses provide the predicate and may override
 * both commands.
 */
using ToolControlGUI.Shared;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Filters
{
    public abstract class AbstractFilterCandidate : NotifyPropertyChangedBase
    {
        private ImageSource mDisplayImage;
        private string mImagePath;
        protected bool mIsActive;
        protected readonly FilterKeys mKey;
        protected IFilterManager mBoss;

        public string Caption { get; }

        public bool IsActive
        {
            get { return mIsActive; }
            set
            {
                if (mIsActive != value)
                {
                    mIsActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        public ICommand ModifyCommand { get; }
        public ICommand ClearCommand { get; }

        public ImageSource DisplayImage
        {
            get
            {
                // The image is looked up in the application resources on the first read and then
                // cached; FindResource throws if the key is missing.
                if (mDisplayImage == null)
                {
                    mDisplayImage = (ImageSource) Application.Current.FindResource(mImagePath);
                }

                return mDisplayImage;
            }
        }

        public Brush BackgroundColor { get; }

        /// <summary>
        /// This predicate is what the manager receives under mKey while the filter is active.
        /// </summary>
        protected abstract bool FilterDelegate(object item);

        protected AbstractFilterCandidate(IFilterManager boss, IDisplayManagerInfo info, FilterKeys key,
            string caption, Brush color, string imagePath, bool activate)
        {
            mImagePath = imagePath;
            BackgroundColor = color;
            Caption = caption;

            mKey = key;
            mBoss = boss;

            ModifyCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolFilterModifyCommand)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => { ModifyCommandExecute(); }
            };

            ClearCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolFilterClearCommand)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => { ClearCommandExecute(); }
            };

            // This calls the virtual Modify. Subclasses that override Modify pass false here, so
            // only the plain toggle ever runs during construction.
            if (activate)
                ModifyCommandExecute();
        }

        /// <summary>
        /// The filter toggles rather than sets its state. Because mIsActive starts false,
        /// constructing with activate true turns the filter on and registers it.
        /// </summary>
        protected virtual void ModifyCommandExecute()
        {
            IsActive = !mIsActive;

            if (IsActive)
                mBoss.AddFilter(mKey, FilterDelegate);
            else
                mBoss.RemoveFilter(mKey);
        }

        /// <summary>
        /// It unregisters only while active, so a repeated clear does nothing.
        /// </summary>
        protected virtual void ClearCommandExecute()
        {
            if (IsActive)
            {
                IsActive = false;
                mBoss.RemoveFilter(mKey);
            }
        }
    }
}
