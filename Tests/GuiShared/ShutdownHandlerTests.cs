using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using GuiShared;
using GuiShared.Device;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.GuiShared
{
    /// <summary>
    /// The shared shutdown handler with a hardware layer that holds its Shutdown call, as one
    /// waiting for a user session to close does.
    /// </summary>
    public class ShutdownHandlerTests
    {
        private class Handler : AbstractShutdownHandler
        {
            public Handler(IDeviceInfoBase deviceInfo, IStateManagerBase hardwareLayer)
                : base(deviceInfo, new ShutdownRequestInfo(ShutdownTypes.BatteryLow, nameof(ShutdownHandlerTests)), hardwareLayer, null)
            {
            }
        }

        /// <summary>
        /// Answers the members the handler reads; every other member answers null.
        /// </summary>
        private class DeviceInfo : RealProxy
        {
            public DeviceInfo() : base(typeof(IDeviceInfoBase)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(call.MethodName == "get_GuiType" ? (object)GuiTypes.Device : null, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Its Shutdown sends a battery cancel to the handler from another thread and waits up to
        /// 30 s for that cancel to reach it.
        /// </summary>
        private class HardwareLayer : RealProxy
        {
            private readonly ManualResetEventSlim mCancelled = new ManualResetEventSlim();
            public Handler Handler;
            public bool CancelReachedWhileWaiting;

            public HardwareLayer() : base(typeof(IStateManagerBase)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object value = null;
                switch (call.MethodName)
                {
                    case "get_IsSimulatedHardware":
                        value = true;
                        break;
                    case "CancelShutdown":
                        mCancelled.Set();
                        value = true;
                        break;
                    case "Shutdown":
                        new Thread(() => Handler.CancelShutdown(new ShutdownRequestInfo(ShutdownTypes.BatteryShutdownCancel, nameof(ShutdownHandlerTests)))) { IsBackground = true }.Start();
                        CancelReachedWhileWaiting = mCancelled.Wait(30000);
                        break;
                }
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void CancelReachesTheHardwareLayerWhileItsShutdownWaits()
        {
            var hardware = new HardwareLayer();
            hardware.Handler = new Handler((IDeviceInfoBase)new DeviceInfo().GetTransparentProxy(), (IStateManagerBase)hardware.GetTransparentProxy());

            hardware.Handler.Shutdown();

            Assert.True(hardware.CancelReachedWhileWaiting);
        }
    }
}
