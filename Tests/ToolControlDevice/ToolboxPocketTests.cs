using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ToolControlDevice;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.ToolControlDevice
{
    /// <summary>
    /// The toolbox's pocket score view, which re-runs detection on the camera data it last received.
    /// </summary>
    public class ToolboxPocketTests
    {
        /// <summary>
        /// A device whose every member answers null: no edit rights and no error display.
        /// </summary>
        private class DeviceInfo : RealProxy
        {
            public DeviceInfo() : base(typeof(IDeviceInfo))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void TypedSignatureOverrideLeavesTheReceivedColoursForLaterRuns()
        {
            var vmType = typeof(PocketSignature).Assembly.GetType("ToolControlDevice.Hardware.Toolbox.Pockets.ScoreAlgorithmVM", true);
            var vm = Activator.CreateInstance(vmType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { new DeviceInfo().GetTransparentProxy(), new WcfPocket { ID = 5 }, null }, null);
            var pocketSignature = new PocketSignature
            {
                Cache = new PocketDetectionCache(5),
                Regions = new List<RegionSignature> { new RegionSignature { CameraRegionID = 3, CameraNumber = 1, NumPixels = 100, StoredSignatures = new List<ColorSignature>
                {
                    new ColorSignature { Colors = new List<ColorData> { new ColorData(10, 5, 100, 200) } },
                    new ColorSignature { Colors = new List<ColorData> { new ColorData(90, 20, 50, 200) } },
                } } }
            };
            var data = new ToolDetectionSummaryData(1);
            data.Signatures.Add(new SignatureData(10) { CameraRegionID = 3, Colors = { new ColorData(10, 5, 100, 200) } });

            vmType.GetProperty("CurrentSignatureOverride").SetValue(vm, "200,90,20,50");
            vmType.GetMethod("OnToolDetectionDataAvailableEvent").Invoke(vm, new object[] { pocketSignature, data });

            Assert.Equal(10, Assert.Single(data.Signatures[0].Colors).Hue);
        }

        [Fact]
        public void PocketDetectionLeavesTheReceivedTagCountsForLaterRuns()
        {
            var pocketSignature = new PocketSignature
            {
                Cache = new PocketDetectionCache(5),
                Regions = new List<RegionSignature> { new RegionSignature { CameraRegionID = 3, CameraNumber = 1, StoredSignatures = new List<ColorSignature> { new ColorSignature() } },
                    new RegionSignature { CameraRegionID = 4, CameraNumber = 1, StoredSignatures = new List<ColorSignature> { new ColorSignature() } } }
            };
            var data = new ToolDetectionSummaryData(1) { TagData = new List<TagRegionData>
            {
                new TagRegionData { CameraRegionId = 3, TagCandidates = { new TagCandidate { Code = 7, Count = 30 } } },
                new TagRegionData { CameraRegionId = 4, TagCandidates = { new TagCandidate { Code = 7, Count = 30 } } },
            } };

            new PocketStateDetection().FindPocketDetectedState(pocketSignature, data, 6, true, out _);

            Assert.Equal(30, data.TagData[0].TagCandidates[0].Count);
        }
    }
}
