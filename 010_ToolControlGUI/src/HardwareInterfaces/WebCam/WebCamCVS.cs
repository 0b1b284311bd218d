/*
 * Wraps up to two DirectShow cameras behind IWebCameraProvider, capturing frames on a background
 * thread that the constructor starts and that runs until Dispose. The static factory first checks
 * that the OpenCvSharp managed assemblies and the x64 and x86 native libraries sit beside this
 * assembly, and throws before any thread starts if one is missing. Each pass of the capture loop
 * grabs from every camera, keeps the frames that have height, updates ActiveCameraCount and builds
 * one image: all frames joined side by side, or the one at TargetImageIndex. That image becomes
 * DebugImage, is announced through DebugImageUpdatedEvent when debug output is on, and goes once
 * to a pending image-ready callback. RescanCameras and Dispose only set volatile flags that the
 * loop reads, so both take effect after the current pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using GuiShared;
using Common;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    public class WebCamCVS : IWebCameraProvider, IDisposable
    {
        public static WebCamCVS CreateWebCam(bool combineAllCameraImages, bool useHighResolution)
        {
            ThrowIfExpectedFilesMissing();

            return new WebCamCVS(combineAllCameraImages, useHighResolution);
        }

        /// <summary>
        /// Every check runs even after a failure; any missing file or folder sets one flag, which
        /// leads to a single warning and one thrown condition. A missing dll folder counts as
        /// missing files.
        /// </summary>
        public static void ThrowIfExpectedFilesMissing()
        {
            bool fileMissing = false;

            string thisFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            List<string> rootFilesExpected = new List<string>()
            {
                "OpenCvSharp.dll",
                "OpenCvSharp.WpfExtensions.dll",
            };

            if (!HasExpectedFiles(thisFolder, rootFilesExpected))
            {
                fileMissing = true;
            }

            string extraFilesFolderName = "dll";
            // Expected layout: the dll folder beside this assembly, holding x64 and x86 subfolders
            // that each contain OpenCvSharpExtern.dll.
            string extraFilesFolderPath = Path.Combine(thisFolder, extraFilesFolderName);

            if (Directory.Exists(extraFilesFolderPath))
            {
                string subFolderName64 = "x64";
                string subFolderPath64 = Path.Combine(extraFilesFolderPath, subFolderName64);
                if (!Directory.Exists(subFolderPath64))
                {
                    fileMissing = true;
                }
                else
                {
                    List<string> files64Expected = new List<string>()
                    {
                        "OpenCvSharpExtern.dll",
                    };
                    if (!HasExpectedFiles(subFolderPath64, files64Expected))
                    {
                        fileMissing = true;
                    }
                }

                string subFolderName86 = "x86";
                string subFolderPath86 = Path.Combine(extraFilesFolderPath, subFolderName86);
                if (!Directory.Exists(subFolderPath86))
                {
                    fileMissing = true;
                }
                else
                {
                    List<string> files86Expected = new List<string>()
                    {
                        "OpenCvSharpExtern.dll",
                    };
                    if (!HasExpectedFiles(subFolderPath86, files86Expected))
                    {
                        fileMissing = true;
                    }
                }
            }
            else
            {
                fileMissing = true;
            }

            if (fileMissing)
            {
                Log.Write(Log.Type.Warning, "Missing expected OpenCVS support files.  Run required installer to fix.");

                ConditionInfo conditionInfo = new ConditionInfo(ConditionCodes.MissingSupportFiles, ConditionLocations.WebCam,
                    "Missing required Camera Support files.\nA separate installer is required for camera support.");

                throw new ToolControlException(conditionInfo);
            }

            // Returns false at the first absent file; an empty list returns true.
            bool HasExpectedFiles(string folder, List<string> expectedFiles)
            {
                foreach (string file in expectedFiles)
                {
                    if (!File.Exists(Path.Combine(folder, file)))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        #region private members

        private bool mCombineAllCameraImages;
        private bool mUseHighResolution;

        /// <summary>
        /// Replaced by a fresh pair of captures on every connection cycle of the loop thread.
        /// </summary>
        private List<VideoCapture> mVideoCaptureList = new List<VideoCapture>();

        /// <summary>
        /// Volatile because callers on other threads write these flags while the capture thread
        /// reads them.
        /// </summary>
        private volatile bool mDispose = false;
        private volatile bool mReconnectCameras = false;

        #endregion // private members


        #region constructor

        private WebCamCVS(bool combineAllCameraImages, bool useHighResolution)
        {
            mCombineAllCameraImages = combineAllCameraImages;
            mUseHighResolution = useHighResolution;

            Thread thread = new Thread(TakeImageLoop);
            // A background thread does not keep the process alive, so a provider that is never
            // disposed still lets the application exit.
            thread.IsBackground = true;
            thread.Name = "WebCamBackgroundThread";
            thread.Start();
        }

        public void Dispose()
        {
            // Clearing the rescan flag first keeps the exit path from taking the two-second
            // reconnect pause.
            mReconnectCameras = false;
            mDispose = true;
        }

        #endregion // constructor

        #region IWebCameraProvider implementation

        /// <summary>
        /// One-shot: the loop clears it after one delivery unless it was replaced in the meantime.
        /// </summary>
        private Action<BitmapSource> mImageReadyCallback;

        /// <summary>
        /// Breaks the inner loop; the captures are disposed, the loop waits two seconds and then
        /// opens them again.
        /// </summary>
        public void RescanCameras()
        {
            mReconnectCameras = true;
        }

        public event Action DebugImageUpdatedEvent;
        
        public bool DebugImageOutEnabled { get; set; } = false;

        /// <summary>
        /// Indexes the list of frames that have height, not camera numbers; if camera 0 delivers
        /// nothing, index 0 shows camera 1.
        /// </summary>
        public int TargetImageIndex { get; set; } = 0;

        public BitmapSource DebugImage { get; private set; } = null;

        public int ActiveCameraCount { get; private set; } = 0;

        #endregion // IWebCameraProvider implementation

        #region webcam instance functionality

        /// <summary>
        /// This method contains the webcam background thread main loop infinite loop.
        /// </summary>
        private void TakeImageLoop()
        {
            try
            {
                // One iteration per connection cycle: list, open, capture until a rescan or
                // dispose, then release.
                while (!mDispose)
                {
                    Log.Write($"Starting web cam background loop, combine images = {mCombineAllCameraImages}, high res mode = {mUseHighResolution}");
                    try
                    {
                        List<string> cameraNames = new List<string>();
                        // The WMI camera names are only logged; any failure here, such as a
                        // missing Caption, is logged and the loop goes on.
                        using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE (PNPClass = 'Camera')"))
                        {
                            foreach (ManagementBaseObject classItem in searcher.Get())
                            {
                                cameraNames.Add(classItem["Caption"].ToString());
                            }
                        }
                        Log.Write(string.Join("\n", cameraNames));
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }

                    // Camera indices 0 and 1 are opened whatever the WMI query found; an absent
                    // camera later yields frames of zero height.
                    mVideoCaptureList = new List<VideoCapture>()
                    {
                        VideoCapture.FromCamera(0, VideoCaptureAPIs.DSHOW),
                        VideoCapture.FromCamera(1, VideoCaptureAPIs.DSHOW),
                    };
                    // 1280 x 720 is only requested; the log line below records the size each
                    // device reports.
                    if (mUseHighResolution)
                    {
                        foreach (var vc in mVideoCaptureList)
                        {
                            vc.Set(VideoCaptureProperties.FrameWidth, 1280);
                            vc.Set(VideoCaptureProperties.FrameHeight, 720);
                        }
                    }
                    Log.Write(string.Join(",", mVideoCaptureList.Select(vc => $"{vc.FrameWidth} x {vc.FrameHeight}")));

                    while (!mDispose && !mReconnectCameras)
                    {
                        // All cameras grab first and are retrieved afterwards, so the frames of
                        // both are taken as close together in time as the loop allows.
                        foreach (VideoCapture vc in mVideoCaptureList)
                        {
                            vc.Grab();
                        }

                        {
                            // Frames of zero height are dropped, so mats.Count is the number of
                            // cameras currently delivering.
                            List<Mat> mats = mVideoCaptureList.Select(vc => vc.RetrieveMat()).Where(m => m.Size().Height > 0).ToList();
                            if (mats.Count != ActiveCameraCount)
                            {
                                Log.Write($"Active camera count changed from {ActiveCameraCount} to {mats.Count}");
                                ActiveCameraCount = mats.Count;
                            }

                            // Building a bitmap is skipped when neither debug output nor a
                            // callback wants it.
                            if (DebugImageOutEnabled || mImageReadyCallback != null)
                            {
                                if (mats.Count > 0)
                                {
                                    if (mCombineAllCameraImages)
                                    {
                                        // HConcat needs equal heights and types: two 640 x 480
                                        // frames give one 1280 x 480 image, while a 640 x 480 and
                                        // a 1280 x 720 give a null DebugImage.
                                        if (mats.All(m => m.Size().Height == mats.First().Size().Height && m.Type() == mats.First().Type()))
                                        {
                                            using (Mat combinedMat = new Mat(
                                                new OpenCvSharp.Size(mats.Sum(i => i.Size().Width), mats.First().Size().Height),
                                                mats.First().Type()
                                            ))
                                            {
                                                OutputArray result = OutputArray.Create(combinedMat);
                                                Cv2.HConcat(mats, result);
                                                BitmapSource bitmapSource = result.GetMat()?.ToBitmapSource();
                                                // Freezing lets the bitmap, built on the capture
                                                // thread, be read from the WPF UI thread.
                                                bitmapSource.Freeze();
                                                DebugImage = bitmapSource;
                                            }
                                        }
                                        else
                                        {
                                            DebugImage = null;
                                        }
                                    }
                                    else if (TargetImageIndex < mats.Count)
                                    {
                                        BitmapSource bitmapSource = mats[TargetImageIndex].ToBitmapSource();
                                        bitmapSource.Freeze();
                                        DebugImage = bitmapSource;
                                    }
                                    else
                                    {
                                        DebugImage = null;
                                    }
                                }
                                else
                                {
                                    DebugImage = null;
                                }

                                // The local copy and CompareExchange clear the callback only if
                                // SetImageReadyCallback did not replace it during the call, so a
                                // newly set callback waits for the next frame.
                                Action<BitmapSource> callback = mImageReadyCallback;
                                if (callback != null)
                                {
                                    callback(DebugImage);
                                    Interlocked.CompareExchange(ref mImageReadyCallback, null, callback);
                                }
                            }

                            // The frames are disposed on every pass; only the frozen bitmap
                            // outlives it.
                            mats.ForEach(i => i.Dispose());

                            // The event is raised even when DebugImage is null, so subscribers
                            // also see a loss of input.
                            if (DebugImageOutEnabled)
                            {
                                DebugImageUpdatedEvent?.Invoke();
                            }
                        }
                    }
                    Log.Write("Disposing web cam background loop");
                    foreach (VideoCapture vc in mVideoCaptureList)
                    {
                        vc.Dispose();
                    }

                    // After a rescan the loop waits two seconds, clears the flag and reopens the
                    // cameras, unless Dispose was called meanwhile.
                    if (mReconnectCameras)
                    {
                        Thread.Sleep(2000);
                        mReconnectCameras = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Replaces any pending callback; passing null cancels it.
        /// </summary>
        public void SetImageReadyCallback(Action<BitmapSource> imageReadyCallback)
        {
            mImageReadyCallback = imageReadyCallback;
        }

        #endregion // webcam instance functionality
    }
}
