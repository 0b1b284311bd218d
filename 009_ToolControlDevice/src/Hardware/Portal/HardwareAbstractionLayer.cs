/*
 * Holds the portal's hardware interfaces as settable properties and releases them again in
 * Shutdown. GetInitializer returns a fresh Initializer that is bound to this object and the device
 * parameters. That Initializer's task list puts the control board initializer first and the Impinj
 * reader initializer second. A web cam initializer is appended only when security cameras are
 * enabled. The list is then handed to AbstractHardwareInitializer. Shutdown disposes each non-null
 * interface, clears it and then reports Success through the callback it was given.
 */
using System;
using System.Collections.Generic;
using GuiShared.Device;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.PortalControlBoard;
using ToolControlDevice.Hardware.RfidReaders.ImpinjRfidReader;
using ToolControlGUI.HardwareInterfaces.WebCam;
using Common;
using ToolControlDevice.Hardware.WebCam;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Portal
{
    public class HardwareAbstractionLayer : IPortalHAL, IWebCamParent
    {
        /// <summary>
        /// Holds the callback from the most recent Shutdown call. It is invoked at the end of that
        /// same call.
        /// </summary>
        Action<ConditionCodes> mDisposeCallback;

        #region IPortalHAL

		public IPortalControlCommandExecutor DoorControlInterface { get; set; }

        public ITagReader TagReaderInterface { get; set; }

		public IPortalAndonController AndonInterface { get; set; }

        public INumPadInputEventProvider NumPadInputInterface { get; set; }

        public IPortalSwitchReadEventProvider SwitchReadInterface { get; set; }

		public IWebCameraProvider WebCameraInterface { get; set; }

        /// <summary>
        /// This hardware never bypasses the dual badge scanner check.
        /// </summary>
        public bool BypassDualBadgeScannerCheck => false;
		#endregion
        
        /// <summary>
        /// Each call creates a new Initializer. The HAL passes itself, so the sub-initializers
        /// built by GetInitTaskList receive this same object.
        /// </summary>
        public IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters)
        {
            return new Initializer(this, deviceParameters);
        }

        /// <summary>
        /// Each interface is disposed and cleared in turn; the callback always reports Success,
        /// even if the tag reader or camera had failed to start.
        /// </summary>
        public void Shutdown(Action<ConditionCodes> callback)
        {
            mDisposeCallback = callback;
            if (AndonInterface != null)
            {
                AndonInterface.Dispose();
                // Each property is set to null after Dispose, so a repeated Shutdown call skips
                // interfaces that are already disposed instead of disposing them twice.
                AndonInterface = null;
            }

            if (TagReaderInterface != null)
            {
                TagReaderInterface.Dispose();
                TagReaderInterface = null;
            }

            if (DoorControlInterface != null)
            {
                DoorControlInterface.Dispose();
                DoorControlInterface =null;
            }

            if (WebCameraInterface != null)
            {
                WebCameraInterface.Dispose();
                WebCameraInterface = null;
            }
            mDisposeCallback?.Invoke(ConditionCodes.Success);
        }
    }


    internal class Initializer : AbstractHardwareInitializer
    {
        private readonly IPortalHAL mHal;
        private readonly WcfDeviceParameters mDeviceParameters;

        /// <summary>
        /// The base class is given ePortalHardwareDevice as the location for the conditions this
        /// initializer reports.
        /// </summary>
        public Initializer(IPortalHAL hal, WcfDeviceParameters deviceParams) : base(ConditionLocations.ePortalHardwareDevice)
        {
            mHal = hal;
            mDeviceParameters = deviceParams;
        }

        protected override List<Func<IHardwareInitializer>> GetInitTaskList()
        {
            // Tasks are lambdas, so no sub-initializer is built until the base class calls it. The
            // control board entry comes before the RFID reader entry. The reader's network address
            // is a literal here rather than a device parameter.
            var result = new List<Func<IHardwareInitializer>>
            {
                () => new PortalControlBoard.Initializer(mHal),
                () => new RfidReaders.ImpinjRfidReader.Initializer(mHal, mDeviceParameters.RfidReadTimeMilliSecs, mDeviceParameters.RfidReaderConfig, "172.17.2.40")
            };
            // When SecurityCamerasEnabled is false the camera task is left out entirely and only a
            // log line records the skip.
            if (mDeviceParameters.SecurityCamerasEnabled)
            {
                result.Add(() => new WebCamInitializer(mHal, false));
            }
            else
            {
                Log.Write("Skipping web cam initialization because SecurityCamerasEnabled is false");
            }

            return result;
        }
    }
}
