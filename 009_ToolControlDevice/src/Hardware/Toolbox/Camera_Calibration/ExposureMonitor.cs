/*
 * Holds the target brightness for the auto-exposure loop and steers the shutter width toward it.
 * The constructor chooses normal or dark mode once, from whether a dark target is given.
 * ReportIntensity takes camera 1's measured brightness per drawer and moves CurrentShutterWidth by
 * a small or large step, clamped to 10..250, while drawer 0 resets it to the starting width. Two
 * UI commands nudge TargetIntensity up or down within the CameraChipConfigEditVM limits for the
 * current mode.
 */
using System.Windows.Input;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class ExposureMonitor
    {
        /// <summary>
        /// Step for the normal target, and also the lowest shutter width ReportIntensity allows.
        /// </summary>
        private const int TARGET_INTENSITY_ADJUSTMENT_STEP_SIZE = 10;
        private const int DARK_TARGET_INTENSITY_ADJUSTMENT_STEP_SIZE = 4;

        private readonly int mTargetIntensityTolerance;
        private readonly int mDarkTargetIntensityTolerance;
        public ICommand IncreaseTargetIntensityCommand { get; }
        public ICommand DecreaseTargetIntensityCommand { get; }
        
        public int CurrentShutterWidth { get; private set; }
        public int TargetIntensity { get; private set; }
        public bool IsDarkMode { get; private set; }
        public int StartingIntensity { get; private set; }
        /// <summary>
        /// Tolerance of the current mode; the defaults are 16 for normal and 5 for dark.
        /// </summary>
        public int TargetIntensityTolerance
        {
            get
            {
                return IsDarkMode ? mDarkTargetIntensityTolerance : mTargetIntensityTolerance;
            }
        }


        public ExposureMonitor(int targetIntensity, int darkTargetIntensity, int startingShutterWidth, IDeviceInfo deviceInfo, int targetIntensityTolerance=16, int darkTargetIntensityTolerance=5)
        {
            // Any non-zero dark target switches to dark mode for the monitor's lifetime, and the
            // dark target then replaces the normal one.
            IsDarkMode = darkTargetIntensity != 0;
            TargetIntensity = IsDarkMode ? darkTargetIntensity : targetIntensity;
            mTargetIntensityTolerance = targetIntensityTolerance;
            mDarkTargetIntensityTolerance = darkTargetIntensityTolerance;
            StartingIntensity = startingShutterWidth;
            CurrentShutterWidth = startingShutterWidth;

            // Both commands can always run; their errors go through the error handler factory with
            // the overlay handler type.
            IncreaseTargetIntensityCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, location: ConditionLocations.Camera_Controller_ExposureMonitor_IncreaseTargetIntensity, handlerTypeOverride: HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = o => true,
                ExecuteDelegate = o => IncreaseTargetIntensityCommandExecute()
            };

            DecreaseTargetIntensityCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, location: ConditionLocations.Camera_Controller_ExposureMonitor_DecreaseTargetIntensity, handlerTypeOverride: HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = o => true,
                ExecuteDelegate = o => DecreaseTargetIntensityCommandExecute()
            };
        }

        /// <summary>
        /// Only reports from camera 1 change the shutter; all others are ignored.
        /// </summary>
        public void ReportIntensity(int camId, int drawerNumber, int intensity, int darkIntensity)
        {
            if(camId != 1)
            {
                return;
            }

            int targetIntensity = TargetIntensity;

            int requestedIntensity;
            int maxNormalPixelValue;
            int minNormalPixelValue;
            int normalAdjustmentSize;
            int largeAdjustmentSize;
            int largeAdjustmentThreshShold;
            int targetTolerance;

            // Dark mode steers on darkIntensity. Readings outside 10 to 200, or more than 16 from
            // target, step by 10, and other readings outside tolerance step by 4. Normal mode uses
            // 80 to 250, 32, 12 and 5.
            if (IsDarkMode)
            {
                requestedIntensity = darkIntensity;
                maxNormalPixelValue = 10;
                minNormalPixelValue = 200;
                normalAdjustmentSize = 4;
                largeAdjustmentSize = 10;
                largeAdjustmentThreshShold = 16;
                targetTolerance = mDarkTargetIntensityTolerance;
            } else
            {
                requestedIntensity = intensity;
                maxNormalPixelValue = 80;
                minNormalPixelValue = 250;
                normalAdjustmentSize = 5;
                largeAdjustmentSize = 12;
                largeAdjustmentThreshShold = 32;
                targetTolerance = mTargetIntensityTolerance;
            }



            // Drawer 0 restarts from the starting shutter width without adjusting.
            if(drawerNumber==0)
            {
                CurrentShutterWidth = StartingIntensity;
                
                return;
            }

            int newShutter = CurrentShutterWidth;

            // The first matching test wins. Readings outside the normal range take a large step,
            // then readings farther from target than the threshold, while readings only outside
            // the tolerance take a normal step. Within tolerance nothing changes. Example, normal
            // mode with target 128 and tolerance 16: 100 is above 96 but below 112, so +5; 90 is
            // below 96, so +12; 120 leaves the shutter as is.
            if(requestedIntensity < maxNormalPixelValue)
            {
                newShutter += largeAdjustmentSize;
            } else if(requestedIntensity > minNormalPixelValue)
            {
                newShutter -= largeAdjustmentSize;
            } else if (requestedIntensity < targetIntensity - largeAdjustmentThreshShold)
            {
                newShutter += largeAdjustmentSize;
            } else if(requestedIntensity < targetIntensity - targetTolerance)
            {
                newShutter += normalAdjustmentSize;
            } else if(requestedIntensity > targetIntensity + largeAdjustmentThreshShold)
            {
                newShutter -= largeAdjustmentSize;
            } else if (requestedIntensity > targetIntensity + targetTolerance)
            {
                newShutter -= normalAdjustmentSize;
            }

            // Clamp: 260 becomes 250 and 3 becomes 10.
            if(newShutter > 250)
            {
                newShutter = 250;
            } else if (newShutter < TARGET_INTENSITY_ADJUSTMENT_STEP_SIZE)
            {
                newShutter = TARGET_INTENSITY_ADJUSTMENT_STEP_SIZE;
            }

            CurrentShutterWidth = newShutter;
        }

        /// <summary>
        /// Steps by 4 in dark mode or 10 otherwise and clamps at the mode's maximum;
        /// ReportIntensity uses the new target on its next call.
        /// </summary>
        private void IncreaseTargetIntensityCommandExecute() 
        {
            if(IsDarkMode)
            {
                TargetIntensity += DARK_TARGET_INTENSITY_ADJUSTMENT_STEP_SIZE;
                if (TargetIntensity > CameraChipConfig.CameraChipConfigEditVM.DARK_TARGET_INTENSITY_MAX)
                {
                    TargetIntensity = CameraChipConfig.CameraChipConfigEditVM.DARK_TARGET_INTENSITY_MAX;
                }
            }
            else
            {
                TargetIntensity += TARGET_INTENSITY_ADJUSTMENT_STEP_SIZE;
                if (TargetIntensity > CameraChipConfig.CameraChipConfigEditVM.TARGET_INTENSITY_MAX)
                {
                    TargetIntensity = CameraChipConfig.CameraChipConfigEditVM.TARGET_INTENSITY_MAX;
                }
            }
        }

        /// <summary>
        /// Same as the increase, but downward and clamped at the mode's minimum.
        /// </summary>
        private void DecreaseTargetIntensityCommandExecute() 
        {
            if(IsDarkMode)
            {
                TargetIntensity -= DARK_TARGET_INTENSITY_ADJUSTMENT_STEP_SIZE;
                if (TargetIntensity < CameraChipConfig.CameraChipConfigEditVM.DARK_TARGET_INTENSITY_MIN)
                {
                    TargetIntensity = CameraChipConfig.CameraChipConfigEditVM.DARK_TARGET_INTENSITY_MIN;
                }
            } else
            {
                TargetIntensity -= TARGET_INTENSITY_ADJUSTMENT_STEP_SIZE;
                if (TargetIntensity < CameraChipConfig.CameraChipConfigEditVM.TARGET_INTENSITY_MIN)
                {
                    TargetIntensity = CameraChipConfig.CameraChipConfigEditVM.TARGET_INTENSITY_MIN;
                }
            }
        }
    }
}
