/*
 * Gathers every board that answers a port probe into a list the caller owns and keeps waiting for
 * more. When the inherited pending list empties, it marks the search complete and finishes with
 * Success.
 */
using System.Collections.Generic;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    internal class RotaryTambourCbiGroupInitializer : RotaryTambourCbInitializer
    {
        private readonly List<PortSearchInfo> mConnectedPortInfo;

        public RotaryTambourCbiGroupInitializer(IDeviceInfo deviceInfo, List<PortSearchInfo> connectedList) : base(null, deviceInfo)
        {
            mConnectedPortInfo = connectedList;
        }
        
        protected override void HandleSuccessfulResponse(PortSearchInfo boardInfo)
        {
            mConnectedPortInfo.Add(boardInfo);
            // The board goes into the shared list before it leaves the pending list, so each
            // responder is counted once.
            mPortSearchList.Remove(boardInfo);
            Common.Log.Write($"Got response on port {boardInfo.PortName}");
            // Finishing waits for every pending port; a single silent port keeps the search open.
            if (mPortSearchList.Count == 0)
            {
                mPortSearchComplete = true;
                FinishProcess(new ToolControlSystem.ConditionInfo(ConditionCodes.Success, TestResponseLocation, null));
            }
        }

        protected override void OnInitSuccess()
        {
        }
    }
}
