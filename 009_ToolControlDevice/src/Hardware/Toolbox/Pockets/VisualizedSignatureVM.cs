/*
 * Loads a pocket and its stored color signature from the database and turns the signature into
 * per-camera bar data sized to a fixed graphic area, so the absent signature and the three present
 * signatures can be drawn side by side. The signature is deserialized twice: the edited copy backs
 * the display data and gets the live detection appended on each event, while the unedited copy
 * feeds the raw text dump and the scoring view model. The constructor seeds the view from the
 * hardware's last detection for the pocket's drawer and then subscribes to detection events.
 * OnFinished unsubscribes. Each event for the same drawer rebuilds the current bars and the raw
 * text, and forwards the data to scoring.
 */
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using MigrationLegacy;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Media;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControlSystem.LocalizedText.GUIStrings;
using static ToolControlDevice.Events;

namespace ToolControlDevice.Hardware.Toolbox.Pockets
{
    /// <summary>
    /// View model behind the pocket signature overlay; the window title gets the pocket id appended
    /// in parentheses.
    /// </summary>
    internal class VisualizedSignatureVM : AbstractStandardDeviceOverlayVM
    {
        public VisualizedSignatureVM(string title, IDeviceInfo info, int pocketId)
            : base($"{title} ({pocketId})", info, HelpMenuKey.Undefined, false, 0, false)
        {
            WcfPocketSignature sigFromDb = null;
            // The pocket and its signature are both read on one connection, which is closed before
            // any deserialization work starts.
            using (DbConnection con = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                con.Open();
                mPocket = new WcfPocketGetter(con).GetByPrimaryKey(pocketId);
                // Semicolon-separated log info is shown one field per line; a missing pocket shows
                // "not found".
                PocketInfo = mPocket?.LogInfo()?.Replace(";", Environment.NewLine) ?? "not found";

                sigFromDb = new PocketSignaturesDb(con, ((IDeviceInfo)Info).Device.InventoryLocationId).GetByPocketId(pocketId);
            }

            if (sigFromDb == null)
            {
                Log.Write(Log.Type.Error, "Failed to load pocket");
            }
            else
            {
                try
                {
                    // Two separate deserialization calls give two independent objects, so
                    // appending live slots to the edited copy never changes what the unedited copy
                    // reports.
                    mPocketSignature_Edited = SignatureSerializer.DeserializeFromString(sigFromDb.Signature, sigFromDb.PocketID);
                    mPocketSignature_Unedited = SignatureSerializer.DeserializeFromString(sigFromDb.Signature, sigFromDb.PocketID);
                    // ScoreAlgorithm is only created when deserialization succeeds; otherwise it
                    // stays null, which is why the event handler calls it with ?.
                    ScoreAlgorithm = new ScoreAlgorithmVM(info, mPocket, sigFromDb.Constants);
                }
                catch (Exception ex)
                {
                    Log.Write(Log.Type.Error, $"Failed to deserialize signature: {ex}");
                }
            }

            // Covers both a missing database row and a failed deserialization; returning here
            // leaves every signature list null and skips the event subscription.
            if (mPocketSignature_Edited == null)
            {
                RawData = Error;
                return;
            }

            var regionsByCamera = mPocketSignature_Edited.Regions
                .GroupBy(r => r.CameraNumber);

            // The camera with the most regions sets the row height, e.g. five regions gives 250 /
            // 5 = 50.
            int maxItemsInGroup = regionsByCamera.Select(rbc => rbc.Count()).Max();

            RegionHeight = GRAPHIC_HEIGHT / maxItemsInGroup;

            // Sums each camera's largest region pixel count, so the widest region of every camera
            // placed side by side fills GRAPHIC_WIDTH.
            int maxRegionPixelsByCameraTotal = regionsByCamera.Sum(rbc =>rbc.Select(rs => rs.NumPixels).Max());

            // Integer math truncates; with camera maxima of 200 and 300 the total is 500, and a
            // 200-pixel region gets 700 * 200 / 500 = 280.
            int CalculateWidth(RegionSignature rs) => GRAPHIC_WIDTH * rs.NumPixels / maxRegionPixelsByCameraTotal;

            // Widths are computed once here and reused for every signature index; cameras are
            // ordered by number and regions by CameraRegionID.
            mPocketSignatureData = mPocketSignature_Edited.Regions
                .Select(rs => (rs, CalculateWidth(rs)))
                .GroupBy(rw => rw.Item1.CameraNumber)
                .OrderBy(gbc => gbc.Key)
                .Select(gbc => (gbc.Key, gbc.OrderBy(rw => rw.Item1.CameraRegionID).ToList()))
                .ToList();

            AbsentSig = ConvertPocketSignatureToSignatureDisplay(SignatureIndexes.Absent);
            PresentSig1 = ConvertPocketSignatureToSignatureDisplay(SignatureIndexes.Present1);
            PresentSig2 = ConvertPocketSignatureToSignatureDisplay(SignatureIndexes.Present2);
            PresentSig3 = ConvertPocketSignatureToSignatureDisplay(SignatureIndexes.Present3);

            // Drawer numbers are 1-based, hence Drawer - 1 when indexing the hardware's last
            // detection per drawer.
            if (info.HardwareLayer.HardwareInterface is ToolboxHardware ti
                && ti.LastToolDetectionData[mPocket.Drawer - 1] is ToolDetectionSummaryData summaryData)
            {
                OnToolDetectionDataAvailableEvent(summaryData);
            }
            else
            {
                // Without earlier detection data the raw text is built with no current colors and
                // no tags.
                RawData = LogPocketSignature(null);
            }

            info.EventManager.GetEvent<ToolDetectionDataAvailableEvent>()
                .Subscribe(OnToolDetectionDataAvailableEvent, true);
        }

        protected override void OnFinished()
        {
            // Mirrors the subscription made in the constructor so this overlay stops receiving
            // detection events once finished.
            Info.EventManager.GetEvent<ToolDetectionDataAvailableEvent>()
                .Unsubscribe(OnToolDetectionDataAvailableEvent);

            base.OnFinished();
        }

        public int TabSelectedIndex { get; set; }
        public string Footer => Info.IdAndTimeStamp();
        public string PocketInfo { get; }

        private string mRawData;
        public string RawData
        {
            get => mRawData;
            private set
            {
                mRawData = value;
                OnPropertyChanged(nameof(RawData));
            }
        }

        /// <summary>
        /// Builds the raw text from the unedited signature. Each region gets a blank line (the null
        /// entry joins as empty), a header with ID, camera and pixel count, the current colors,
        /// then one line per stored signature, with index 0 labeled Absent and all others Present.
        /// </summary>
        private string LogPocketSignature(ToolDetectionSummaryData currentDetectionData)
        {
            return (mPocket?.LogInfo()?.Replace(";", Environment.NewLine) ?? "not found") + $"\nTags: {GetTags()}" + "\nSig Format(P,H,S,I):\n" +

            string.Join(
                Environment.NewLine,
                mPocketSignature_Unedited.Regions.SelectMany(regionSignature =>
                    new List<string> {
                        null,
                        $"{nameof(regionSignature.CameraRegionID)}: {regionSignature.CameraRegionID}; " +
                            $"{nameof(regionSignature.CameraNumber)}: {regionSignature.CameraNumber}; " +
                            $"{nameof(regionSignature.NumPixels)}: {regionSignature.NumPixels}; ",
                        ColorListLogInfo(currentDetectionData?.Signatures?.FirstOrDefault(sig => sig.CameraRegionID == regionSignature.CameraRegionID)?.Colors, "Current")
                    }
                    .Concat(Enumerable.Range(0, regionSignature.StoredSignatures.Count)
                        .Select(idx => ColorListLogInfo(regionSignature.StoredSignatures[idx].Colors,
                           idx == (int)SignatureIndexes.Absent ? "Absent" : "Present")))));

            string GetTags()
            {
                // Tags are the hex info of the tag data matching each region, concatenated in
                // region order; they are empty when there is no detection data.
                var drawerTagData = currentDetectionData?.TagData;

                return drawerTagData == null
                    ? string.Empty
                    : string.Join("", mPocketSignature_Unedited.Regions.Select(
                        regionSignature => (drawerTagData
                            .FirstOrDefault(dtd => dtd.CameraRegionId == regionSignature.CameraRegionID))
                            ?.LogInfoHex() ?? ""));
            }
        }

        public int RegionHeight { get; }

        public List<SignatureDisplay> AbsentSig { get; private set; }
        public List<SignatureDisplay> PresentSig1 { get; private set; }
        public List<SignatureDisplay> PresentSig2 { get; private set; }
        public List<SignatureDisplay> PresentSig3 { get; private set; }
        private List<SignatureDisplay> mCurrentSig;
        public List<SignatureDisplay> CurrentSig { 
            get => mCurrentSig;
            private set
            {
                mCurrentSig = value;
                OnPropertyChanged(nameof(CurrentSig));
            }
        }

        /// <summary>
        /// Converts the pocket signature specified by the sigIndex parameter to graphic ready data
        /// </summary>
        private List<SignatureDisplay> ConvertPocketSignatureToSignatureDisplay(SignatureIndexes sigIndex)
        {
            // Any failure, such as a signature index beyond a region's StoredSignatures count, is
            // logged, and null is returned so that one index's bars are left empty.
            try
            {
                return mPocketSignatureData.Select(d => GetDisplayRegions(d)).ToList();
            }
            catch (Exception ex)
            {
                Log.Write(Log.Type.Error, $"Failed for sig index {sigIndex}: {ex}");
                return null;
            }

            SignatureDisplay GetDisplayRegions((int cameraNum, List<(RegionSignature, int width)> regions) data)
            {
                var regions = data.regions;
                return new SignatureDisplay(data.cameraNum,
                    regions.Select(r => GetRegionDisplay(r.Item1, r.Item2))
                    .ToList());
            }

            SignatureDisplay.RegionDisplay GetRegionDisplay(RegionSignature regionSig, int width)
            {
                return new SignatureDisplay.RegionDisplay(regionSig,
                    regionSig.StoredSignatures[(int)sigIndex].Colors
                        .Select(c => new SignatureDisplay.RegionDisplay.ColorDisplay(c, width))
                        .ToList());
            }
        }

        /// <summary>
        /// Values double as indexes into StoredSignatures: Absent is 0, the three present
        /// signatures are 1 to 3, and the live detection is 4.
        /// </summary>
        private enum SignatureIndexes
        {
            Absent,
            Present1,
            Present2,
            Present3,
            Current
        }

        private void OnToolDetectionDataAvailableEvent(ToolDetectionSummaryData data)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolboxPocketSignature, Info, () =>
            {
                // Detection events for other drawers are ignored.
                if (mPocket?.Drawer != data.Drawer)
                {
                    return;
                }

                //store current photo in last signature slot, replacing the previous one
                mPocketSignatureData.ForEach(cam => cam.Item2.ForEach(reg =>
                    {
                        // The previous live slot at index 4 is removed before appending, so
                        // repeated events replace it instead of growing the list.
                        if (reg.Item1.StoredSignatures.Count > 4)
                        {
                            reg.Item1.StoredSignatures.RemoveAt(4);
                        }

                        SignatureData regionSig =
                            data.Signatures.FirstOrDefault(sig => sig.CameraRegionID == reg.Item1.CameraRegionID);
                        // Partial or missing region data is stored as an empty color list, so that
                        // region draws no bars rather than showing stale colors.
                        if (regionSig != null
                            && !regionSig.Partial)
                        {
                            reg.Item1.StoredSignatures.Add(new ColorSignature { Colors = regionSig.Colors });
                        }
                        else
                        {
                            if (regionSig is null)
                            {
                                Log.Write(Log.Type.Warning,
                                    $"Could not find matching region in data: CameraRegionID={reg.Item1.CameraRegionID}");
                            }

                            //otherwise add no signature
                            reg.Item1.StoredSignatures.Add(new ColorSignature
                            {
                                Colors = new List<ColorData>(0)
                            });
                        }
                    }));

                // Only the edited copy has the appended slot, so Current is read from the display
                // data built on it.
                CurrentSig = ConvertPocketSignatureToSignatureDisplay(SignatureIndexes.Current);

                // Footer reads the current id and timestamp from Info, so it is re-announced to
                // refresh after each detection.
                OnPropertyChanged(nameof(Footer));
                RawData = LogPocketSignature(data);
                // Scoring receives the unedited signature, which never contains the appended live
                // slot.
                ScoreAlgorithm?.OnToolDetectionDataAvailableEvent(mPocketSignature_Unedited, data);
            });
        }

        public ScoreAlgorithmVM ScoreAlgorithm { get; private set; }

        /// <summary>
        /// Display tree for one camera: regions, each holding colored bars whose sizes are
        /// precomputed pixel widths.
        /// </summary>
        public class SignatureDisplay
        {
            public SignatureDisplay(int camNum, List<RegionDisplay> regions)
            {
                CamNum = camNum;
                Regions = regions;
            }

            public class RegionDisplay
            {
                public RegionDisplay(RegionSignature region, List<ColorDisplay> colors)
                {
                    Region = region;
                    Colors = colors;
                }

                public RegionSignature Region { get; }
                public List<ColorDisplay> Colors { get; }

                public class ColorDisplay
                {
                    public ColorDisplay(ColorData colorData, int width)
                    {
                        Color = colorData.ToBrush();
                        // Percent is on a 0 to 255 scale of the region width; e.g. width 280 and
                        // Percent 128 give round(280 * 128 / 255) = round(140.55) = 141.
                        Size = (int)Math.Round(width * colorData.Percent / 255d);
                        RawData = colorData.LogInfo();
                    }

                    public Brush Color { get; set; }
                    public int Size { get; set; }
                    public string RawData { get; }
                }
            }

            public List<RegionDisplay> Regions { get; }
            public int CamNum { get; }
        }

        /// <summary>
        /// Pixel size of the drawing area that region widths and heights are scaled into.
        /// </summary>
        private const int GRAPHIC_WIDTH = 700;
        private const int GRAPHIC_HEIGHT = 250;

        private readonly WcfPocket mPocket;
        private readonly PocketSignature mPocketSignature_Unedited;
        private readonly PocketSignature mPocketSignature_Edited;
        /// <summary>
        /// Per camera, its regions paired with their precomputed pixel width; it is shared by every
        /// call to ConvertPocketSignatureToSignatureDisplay.
        /// </summary>
        private readonly List<(int cameraNum, List<(RegionSignature, int width)>)> mPocketSignatureData;

        /// <summary>
        /// Formats each color as Percent,Hue,Saturation,Intensity joined by "; "; a null list
        /// yields just the prefix and colon.
        /// </summary>
        internal static string ColorListLogInfo(List<ColorData> colors, string prefix)
        {
            string internalDelim = "; ";

            return $"{prefix}: " + string.Join(internalDelim,
                (colors ?? new List<ColorData>(0))
                .Select(c => $"{c.Percent},{c.Hue},{c.Saturation},{c.Intensity}"));
        }
    }
}
