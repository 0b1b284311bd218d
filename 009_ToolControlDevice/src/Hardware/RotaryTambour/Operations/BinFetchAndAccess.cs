/*
 * Moves the tambour to the target bin behind a wait screen, then runs the door transaction with
 * the caller's display message and LED setting. The caller receives the door transaction's result.
 * If the move failed, the caller receives the fetch result instead and the door is not touched.
 */
using System;
using GuiShared;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    internal class BinFetchAndAccess
    {
        private readonly string mDoorOpenDisplayMessage;

        private readonly IDeviceInfoBase mDeviceInfo;
        private readonly Action<ConditionInfo> mCallback;
        private readonly IRotaryTambourTower mTowerInterface;
        private readonly BinFetcher.RotaryTambourBin mTargetBin;
        private readonly bool mSendLedCommandsForOpenDoor;

        public BinFetchAndAccess(IDeviceInfoBase deviceInfo, IRotaryTambourTower towerInterface, BinFetcher.RotaryTambourBin targetBin,
            Action<ConditionInfo> callback, string doorOpenDisplayMessage = null, bool sendLedCommandsForOpenDoor = true)
        {
            mDeviceInfo = deviceInfo;
            mTowerInterface = towerInterface;
            mCallback = callback;
            mTargetBin = targetBin;
            mDoorOpenDisplayMessage = doorOpenDisplayMessage;
            mSendLedCommandsForOpenDoor = sendLedCommandsForOpenDoor;
        }

        public void Start()
        {
            // A null tower gives BinFetcherWrapped a null controller, which BinFetcher reports as
            // InvalidArgument through this same callback path.
            new BinFetcherWrapped(mDeviceInfo, mTowerInterface?.RotaryControlInterface, mTargetBin, OnBinFetcherResult).Start();
        }

        private void OnBinFetcherResult(ConditionInfo info)
        {
            if (info.Condition == ConditionCodes.Success)
            {
                    // The door step starts only after the tambour has reached the bin, so the door
                    // is opened at the fetched position.
                    new DoorTransaction(mDeviceInfo, mTowerInterface, OnDoorTransactionResult, mDoorOpenDisplayMessage, mSendLedCommandsForOpenDoor).Start();
            }
            else
            {
                mCallback?.Invoke(info);
            }
        }

        private void OnDoorTransactionResult(ConditionInfo info)
        {
            mCallback?.Invoke(info);
        }
    }
}
