/*
 * Base view model for paging through a fixed number of drawer images, each shown with rectangles
 * loaded from the database for that drawer. Derived classes supply UpdateImage, which loads the
 * image at mCurrentImageIndex and returns its drawer number, plus GetRois and the save action.
 * Next and Previous move the index with wrap-around and call UpdateImageAndRois, which loads the
 * image, then that drawer's rectangles, then raises DrawerRois. The scaling hooks do nothing here
 * and scaling commands report they cannot run unless overridden. Setting ScaleFactor calls
 * ApplyScaleFactor before notifying the view.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using GuiShared;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Images;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics
{
    public abstract class AbstractDrawerImageBrowserVM : AbstractStandardDeviceOverlayVM
    {
        private ImageSource mDrawerImage;
        /// <summary>
        /// Zero-based position in the image set; the Next and Previous handlers keep it within 0 to
        /// mImageSetCount - 1.
        /// </summary>
        protected int mCurrentImageIndex;
        /// <summary>
        /// Rectangles for the current drawer, replaced on every UpdateRois call; null until the
        /// first load.
        /// </summary>
        protected List<WcfRoi> mDrawerRois;
        /// <summary>
        /// Shared empty rectangle list; nothing in this class fills or reads it.
        /// </summary>
        protected List<WcfRoi> mNoRois = new List<WcfRoi>();
        /// <summary>
        /// Factor used by ApplyScaleFactor overrides; 1.0 means unscaled.
        /// </summary>
        protected double mScaleFactor = 1.0;
        /// <summary>
        /// First line of UserInstructions, fixed at construction from titleIdText.
        /// </summary>
        protected readonly string FirstLineInfo;
        protected readonly IDeviceInfo mDeviceInfo;
        protected int mImageSetCount;
        /// <summary>
        /// Flipped by ToggleRoiOverlayCommandExecute; this class never reads it, and only a GetRois
        /// override can act on it.
        /// </summary>
        protected bool mEnableDrawerRois;
        /// <summary>
        /// Must load the image for mCurrentImageIndex and return its drawer number, which
        /// UpdateImageAndRois passes on to UpdateRois.
        /// </summary>
        protected abstract int UpdateImage();
        protected abstract IEnumerable<WcfRoi> GetRois();
        public ICommand NextCommand { get; }
        public ICommand PreviousCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand ToggleRoiOverlayCommand { get; }
        public ICommand IncreaseScaleFactorCommand { get; }
        public ICommand DecreaseScaleFactorCommand { get; }
        /// <summary>
        /// False only when the constructor received a count of zero.
        /// </summary>
        public bool HasImages { get; }
        public bool RoiScalingIsEnabled { get; }
        public bool RoiToggleIsEnabled { get; }

        /// <summary>
        /// Builds two-line instructions, for example "Title\nDrawer 3".
        /// </summary>
        protected void UpdateUserText(string detailText)
        {
            UserInstructions = FirstLineInfo + "\n" + detailText;
        }

        public ImageSource DrawerImage
        {
            get { return mDrawerImage; }
            set
            {
                mDrawerImage = value;
                OnPropertyChanged(nameof(DrawerImage));
            }
        }

        /// <summary>
        /// Opens its own connection for each call and replaces mDrawerRois with rows matching this
        /// device's location id and the given drawer; the using block disposes the connection.
        /// </summary>
        protected virtual void UpdateRois(int drawerNumber)
        {
            using (var con = Database.DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                con.Open();
                mDrawerRois = new Database.Getters.WcfRoiGetter(con).FilterByLocationIdAndDrawer(mDeviceInfo.DeviceLocation.Id, drawerNumber);
            }
        }

        /// <summary>
        /// Order matters: UpdateImage runs first because it yields the drawer number, and
        /// DrawerRois is raised last so the view reads the new drawer's rectangles.
        /// </summary>
        protected void UpdateImageAndRois()
        {
            var drawerNumber = UpdateImage();
            UpdateRois(drawerNumber);
            OnPropertyChanged(nameof(DrawerRois));
        }

        /// <summary>
        /// The base receives an empty title, and titleIdText becomes the first instruction line
        /// instead; scaling is off and the toggle is on unless callers say otherwise.
        /// </summary>
        protected AbstractDrawerImageBrowserVM(IDeviceInfo info, string titleIdText, int imageSetCount, bool roiScalingEnabled = false, bool roiToggleEnabled = true)
            : base(string.Empty, info, HelpMenuKey.Undefined)
        {
            mDeviceInfo = info;
            mImageSetCount = imageSetCount;
            RoiScalingIsEnabled = roiScalingEnabled;
            RoiToggleIsEnabled = roiToggleEnabled;
            FirstLineInfo = titleIdText;
            // With zero images the early return leaves every command property null.
            if (imageSetCount == 0)
            {
                UpdateUserText(GUIStrings.ArchiveImage + ": " + GUIStrings.None);
                mCurrentImageIndex = 0;
                HasImages = false;
                return;
            }
            HasImages = true;
            NextCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DrawerImageVM_NextCommand)
            {
                CanExecuteDelegate = _ => true,
                ExecuteDelegate = _ => NextCommandExecute()
            };
            PreviousCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DrawerImageVM_PreviousCommand)
            {
                CanExecuteDelegate = _ => true,
                ExecuteDelegate = _ => PreviousCommandExecute()
            };
            SaveCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DrawerImageVM_SaveCommand)
            {
                CanExecuteDelegate = _ => SaveImageCommandCanExecute(),
                ExecuteDelegate = _ => SaveImageCommandExecute()
            };
            ToggleRoiOverlayCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.TakeLiftoffInventoryVM_SaveCommand)
            {
                CanExecuteDelegate = _ => ToggleRoiOverlayCommandCanExecute(),
                ExecuteDelegate = _ => ToggleRoiOverlayCommandExecute()
            };
            // The command parameter is cast to bool to choose a major or minor step, so a
            // parameter that is not a boxed bool makes the cast throw.
            IncreaseScaleFactorCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DrawerRoiCorrectionVM_ChangeScaleFactorCommand)
            {
                CanExecuteDelegate = _ => ChangeScaleFactorCommandCanExecute(),
                ExecuteDelegate = x => ChangeScaleFactorCommandExecute(true, (bool) x)
            };
            DecreaseScaleFactorCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.DrawerRoiCorrectionVM_ChangeScaleFactorCommand)
            {
                CanExecuteDelegate = _ => ChangeScaleFactorCommandCanExecute(),
                ExecuteDelegate = x => ChangeScaleFactorCommandExecute(false, (bool) x)
            };
            mCurrentImageIndex = 0;
        }

        /// <summary>
        /// Wraps forward: with 3 images, index 2 becomes 3, which resets to 0.
        /// </summary>
        private void NextCommandExecute()
        {
            mCurrentImageIndex++;
            if (mCurrentImageIndex >= mImageSetCount)
            {
                mCurrentImageIndex = 0;
            }
            UpdateImageAndRois();
        }

        /// <summary>
        /// Wraps backward: with 3 images, index 0 becomes -1, which resets to 2.
        /// </summary>
        private void PreviousCommandExecute()
        {
            mCurrentImageIndex--;
            if (mCurrentImageIndex < 0)
            {
                mCurrentImageIndex = mImageSetCount - 1;
            }
            UpdateImageAndRois();
        }
        protected virtual bool SaveImageCommandCanExecute()
        {
            return true;
        }
        protected abstract void SaveImageCommandExecute();

        private void ToggleRoiOverlayCommandExecute()
        {
            mEnableDrawerRois = !mEnableDrawerRois;
            OnPropertyChanged(nameof(DrawerRois));
        }

        protected virtual bool ToggleRoiOverlayCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Re-evaluated on every read, so raising DrawerRois makes the view call GetRois again.
        /// </summary>
        public IEnumerable<WcfRoi> DrawerRois => GetRois();

        /// <summary>
        /// The setter stores the value, lets the override rescale through ApplyScaleFactor, and
        /// only then notifies, and it mirrors the value into ScaleFactorDisplay.
        /// </summary>
        public double ScaleFactor
        {
            get => mScaleFactor;
            set
            {
                mScaleFactor = value;
                ApplyScaleFactor();
                OnPropertyChanged(nameof(ScaleFactor));
                ScaleFactorDisplay = value;
                OnPropertyChanged(nameof(ScaleFactorDisplay));
            }
        }

        /// <summary>
        /// Changed only by the ScaleFactor setter.
        /// </summary>
        public double ScaleFactorDisplay { get; private set; }

        protected virtual void ApplyScaleFactor()
        {
        }

        protected virtual void ChangeScaleFactorCommandExecute(bool increase, bool majorStep)
        {
        }

        protected virtual bool ChangeScaleFactorCommandCanExecute()
        {
            return false;
        }
    }
}
