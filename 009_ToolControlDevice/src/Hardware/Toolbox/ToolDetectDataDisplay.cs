/*
 * Wraps a ToolDetectData as a bindable view model whose flags (absent, wrong, partial, half seen)
 * pick the region signatures and color-tag data reported for the pocket. IsAbsent and IsWrong
 * exclude each other: setting either one to true clears the other. mReportedAbsent records what
 * the last signature call reported, and GetTagData uses it to hold back the tag.
 */
using System;
using System.Linq;
using Common;
using System.Globalization;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolDetectDataDisplay : NotifyPropertyChangedBase
    {
        public readonly ToolDetectData mDetectData;

        private bool mIsAbsent;
        private bool mFlowReturnToChildren;
        private bool mIsWrong = false;
        private bool mIsPartial;
        private bool mHalfSeen;

        private string mReportedColorTagString;
        private int? mReportedColorTagData;

        private bool mReportedAbsent;

        public bool IsAbsent
        {
            get => mIsAbsent;
            // Setting this to true clears IsWrong; setting it to false on a pallet turns on
            // FlowReturnToChildren, which is never reset here. IsWrong's setter only touches
            // IsAbsent when given true, so this does not loop back.
            set
            {
                mIsAbsent = value;

                if (value) IsWrong = false;
                else if (IsPallet) FlowReturnToChildren = true;
                OnPropertyChanged(nameof(IsAbsent));
            }
        }

        public bool FlowReturnToChildren
        {
            get => mFlowReturnToChildren;
            set
            {
                mFlowReturnToChildren = value;
                OnPropertyChanged(nameof(FlowReturnToChildren));
            }
        }

        public bool IsPallet => mDetectData.IsPallet;

        public bool IsWrong
        {
            get => mIsWrong;
            set
            {
                mIsWrong = value;
                if (value) IsAbsent = false;
                OnPropertyChanged(nameof(IsWrong));
            }
        }

        public bool IsPartial
        {
            get => mIsPartial;
            set
            {
                mIsPartial = value;
                OnPropertyChanged(nameof(IsPartial));
            }
        }

        public bool HalfSeen
        {
            get => mHalfSeen;
            set
            {
                mHalfSeen = value;
                OnPropertyChanged(nameof(HalfSeen));
            }
        }

        /// <summary>
        /// Falls back to the untrained text when no tool is assigned; DisplayInfo uses the wrapped
        /// object's DisplayName instead.
        /// </summary>
        public string DisplayName => mDetectData.ToolData != null ? mDetectData.ToolData.MasterTool.PartNumber + ": " + mDetectData.ToolData.MasterTool.Description : "Untrained pocket";
        public string DisplayInfo => mDetectData?.DisplayName;

        /// <summary>
        /// Unlike DisplayName, this throws when no tool is assigned.
        /// </summary>
        public int ToolID => mDetectData.ToolData.ToolInfo.ID;

        public int PocketID => mDetectData.ToolData.PocketInfo.ID;

        public int ParentPocketID => mDetectData.PalletParentId;

        public int? ExpectedColorTagData => mDetectData.ToolData.ToolInfo.ColorTag;

        /// <summary>
        /// The text is parsed as hexadecimal with the invariant culture, so "1F" gives 31; text
        /// that is not plain hex digits sets ReportedColorTagData to null.
        /// </summary>
        public string ReportedColorTagString
        {
            get => mReportedColorTagString;
            set
            {
                mReportedColorTagString = value;
                if (int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var result))
                {
                    ReportedColorTagData = result;
                }
                else
                {
                    ReportedColorTagData = null;
                }

                OnPropertyChanged(nameof(ReportedColorTagString));
            }
        }
        /// <summary>
        /// Setting this directly does not update ReportedColorTagString.
        /// </summary>
        public int? ReportedColorTagData
        {
            get => mReportedColorTagData;
            set
            {
                mReportedColorTagData = value;
                OnPropertyChanged(nameof(ReportedColorTagData));
            }
        }

        /// <summary>
        /// With no tool assigned, every flag stays false and both tag fields stay at their
        /// defaults. Otherwise the pocket starts wrong when the tool carries a WrongTool status,
        /// and absent when the tool is issued and not wrong. The tag text is the expected tag in
        /// uppercase hex, so 31 gives "1F".
        /// </summary>
        public ToolDetectDataDisplay(ToolDetectData detectData)
        {
            mDetectData = detectData;

            if (detectData.ToolData != null)
            {
                mIsWrong = detectData.ToolData.GetToolStatusDisplay(ToolStatuses.WrongTool) != null;
                mIsAbsent = detectData.ToolData.IsIssued && !mIsWrong;
                mFlowReturnToChildren = false;
                mReportedColorTagData = detectData.ToolData.ToolInfo.ColorTag;
                mReportedColorTagString = mReportedColorTagData?.ToString("X") ?? string.Empty;
            }
        }

        public List<SignatureData> GetSignatureData()
        {
            if (IsWrong)
            {
                mReportedAbsent = false;
                // A fixed pattern of ten colors, made of three set entries and seven fillers,
                // shared by every region; each region gets its own copy of the list.
                var wrongColors = new List<ColorData>(10);
                wrongColors.Add(new ColorData(20, 16, 128, 100));
                wrongColors.Add(new ColorData(60, 16, 128, 100));
                wrongColors.Add(new ColorData(100, 16, 128, 55));
                for (int i = 3; i < 10; i++)
                {
                    wrongColors.Add(new ColorData(0, 0, 128, 0));
                }

                // For a wrong pocket, every region is marked partial exactly when IsPartial is
                // set, and HalfSeen is ignored.
                return mDetectData.PocketData.Regions.Select((rd) => new SignatureData(10)
                {
                    CameraRegionID = rd.CameraRegionID,
                    Partial = IsPartial,
                    Colors = wrongColors.ToList()
                }).ToList();
            }
            else
            {
                // Index 0 holds the stored absent signature and index 1 the present one, so a
                // region with fewer than two stored signatures throws when the pocket is reported
                // present.
                int signatureIndex;
                if (IsAbsent)
                {
                    mReportedAbsent = true;
                    signatureIndex = 0;
                }
                else
                {
                    mReportedAbsent = false;
                    signatureIndex = 1;
                }

                // Regions before the cutoff are reported partial: all of them when IsPartial is
                // set, which wins over HalfSeen; the first half when HalfSeen is set; none
                // otherwise. For example, 5 regions with HalfSeen give a cutoff of 2, so regions 0
                // and 1 are partial.
                int regionCutoffIndex;

                if (IsPartial)
                {
                    regionCutoffIndex = mDetectData.PocketData.Regions.Count;
                }
                else if (HalfSeen)
                {
                    regionCutoffIndex = mDetectData.PocketData.Regions.Count / 2;
                }
                else
                {
                    regionCutoffIndex = 0;
                }

                return mDetectData.PocketData.Regions.Select((rd, index) => new SignatureData(10)
                {
                    CameraRegionID = rd.CameraRegionID,
                    Partial = index < regionCutoffIndex,
                    Colors = rd.StoredSignatures[signatureIndex].Colors
                }).ToList();

            }
        }

        /// <summary>
        /// The first color has confidence 246 and differs between the absent and present cases. The
        /// other nine get a random first value from 0 to 126 and confidence 1. A new Random is made
        /// on each call, and every region gets its own copy of the same ten colors.
        /// </summary>
        public List<SignatureData> GetIdealTrainingSignature(bool isAbsentSig)
        {
            var random = new Random();

            var idealColors = new List<ColorData>(10);

            byte confidence = 246;

            if (isAbsentSig)
            {
                mReportedAbsent = true;
                idealColors.Add(new ColorData(20, 16, 128, confidence));
            }
            else
            {
                mReportedAbsent = false;
                idealColors.Add(new ColorData(0, 0, 128, confidence));
            }

            for (int i = 1; i < 10; i++)
            {
                idealColors.Add(new ColorData((byte)random.Next(0, 127), 0, 128, 1));
            }

            return mDetectData.PocketData.Regions.Select((rd) => new SignatureData(10)
            {
                CameraRegionID = rd.CameraRegionID,
                Partial = IsPartial,
                Colors = idealColors.ToList()
            }).ToList();
        }

        /// <summary>
        /// Returns null when the pocket is absent or was last reported absent, unless
        /// reportEvenIfAbsent is set. It also returns null when the pocket is partial or has no
        /// regions. Otherwise the tag is reported on the first region only, as one candidate with a
        /// count of 5000; with no reported tag the candidate list is empty.
        /// </summary>
        public TagRegionData GetTagData(bool reportEvenIfAbsent)
        {
            if (!reportEvenIfAbsent)
            {
                if (IsAbsent || mReportedAbsent) return null;
            }
            if (IsPartial) return null;

            if (mDetectData?.PocketData?.Regions?.FirstOrDefault() is RegionSignature region)
            {
                var result = new TagRegionData()
                {
                    CameraRegionId = region.CameraRegionID,
                    TagCandidates = new List<TagCandidate>()
                };

                if (mReportedColorTagData.HasValue) result.TagCandidates.Add(new TagCandidate() { Code = mReportedColorTagData.Value, Count = 5000 });

                return result;
            }

            return null;
        }
    }
}
