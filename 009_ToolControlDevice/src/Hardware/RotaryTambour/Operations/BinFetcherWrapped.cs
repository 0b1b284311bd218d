/*
 * Runs a BinFetcher inside a wait screen and turns its callback into a blocking wait. FetchTheBin
 * invokes the caller's callback only after the fetch has finished, including any calibration
 * retry.
 */
using ToolControlSystem.Enums;
using System;
using System.Threading;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    internal class BinFetcherWrapped
    {
        private readonly IDisplayManagerBase mDeviceInfo;
        private readonly Action<ConditionInfo> mCallback;
        private readonly IRotaryTambourController mTowerController;
        private readonly BinFetcher.RotaryTambourBin mTargetBin;

        public BinFetcherWrapped(IDisplayManagerBase deviceInfo, IRotaryTambourController towerController, BinFetcher.RotaryTambourBin targetBin,
            Action<ConditionInfo> callback)
        {
            mDeviceInfo = deviceInfo;
            mTowerController = towerController;
            mCallback = callback;
            mTargetBin = targetBin;
        }

        public void Start()
        {
            new PleaseWaitVM(FetchTheBin, LocalizedText.GUIStrings.FetchingBin, mDeviceInfo, ConditionLocations.BinFetcherWrapped_Start, null, true).Launch();
        }

        private void FetchTheBin()
        {
            ConditionInfo result = null;

            // A ManualResetEvent stays set, so if BinFetcher calls back before WaitOne is reached,
            // the wait returns at once.
            using (ManualResetEvent resetEvent = new(false))
            {
                new BinFetcher(mDeviceInfo, mTowerController, mTargetBin, (ConditionInfo r) =>
                {
                    result = r;

                    // The empty catch stops a late Set on an already disposed event from throwing
                    // into BinFetcher.
                    try
                    {
                        resetEvent.Set();
                    }
                    catch { }
                }).Start();

                resetEvent.WaitOne();
            }

            // The result captured by the lambda is read only after the wait has returned.
            mCallback?.Invoke(result);
        }
    }
}
