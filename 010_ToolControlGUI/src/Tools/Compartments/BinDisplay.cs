/*
 * BinDisplay describes one slot in a rotary tambour for the display: where it sits (stack, column,
 * shelf height, bin height, device), what kind of slot it is, its size class, and an optional
 * assigned tool. The constructors fill it in one of several ways: by decoding a packed compartment
 * address through WcfCompartment, from explicit coordinates for free or reserved space, or from
 * fully explicit values. GetCompartmentNumber packs the position back into an address. Every
 * setter raises a property-change notification, and the height setters also refresh the derived
 * GridRow so that bound grid layouts move the bin.
 */
using Common;
using ToolControlGUI.Tools.DisplayClasses;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ToolControlSystem.Wcf;
using System;

namespace ToolControlGUI.Tools.Compartments
{
    public class BinDisplay : NotifyPropertyChangedBase
    {
        private int mStackAddress;
        private int mColumnAddress;
        private int mShelfHeight;
        private int mBinHeight;
        private int mDeviceIndex;
        private RotaryTambourBinSizes mBinSize;
        private RotaryTambourBinTypes mBinType;
        private Brush mBackgroundBrush;
        private bool mIsEditing;
        private ToolDisplay mAssignedTool;

        /// <summary>
        /// Decodes the packed address into its parts first, because GetBinSize needs StackAddress
        /// and ColumnAddress. The extra-large flag is read from the same address. With no tool the
        /// slot is EmptyBin, otherwise AssignedTool.
        /// </summary>
        public BinDisplay(int address, ToolDisplay assignedTool = null)
        {
            var decoded = WcfCompartment.DecodeTambourAddress(address);
            StackAddress = decoded.CabinetStackAddress;
            ColumnAddress = decoded.CabinetColumnQuadAddress;
            ShelfHeight = decoded.ShelfHeightAddress;
            BinHeight = decoded.BinHeightAddress;
            DeviceIndex = decoded.TambourDeviceNumber;
            AssignedTool = assignedTool;
            BinType = assignedTool == null
                ? RotaryTambourBinTypes.EmptyBin
                : RotaryTambourBinTypes.AssignedTool;
            var useExtraLarge = WcfCompartment.IsExtraLargeTambourBin(address);
            BinSize = GetBinSize(StackAddress, ColumnAddress, useExtraLarge);
        }

        /// <summary>
        /// Builds a span of free or reserved space. Size comes from the position alone, with the
        /// extra-large flag off, and no tool or brush is set.
        /// </summary>
        public BinDisplay(int stackAddress, int columnAddress, int start, int height, bool isReserved, int deviceIndex)
        {
            StackAddress = stackAddress;
            ColumnAddress = columnAddress;
            ShelfHeight = start;
            BinHeight = height;
            BinType = isReserved ? RotaryTambourBinTypes.Reserved : RotaryTambourBinTypes.FreeSpace;
            BinSize = GetBinSize(stackAddress, columnAddress, false);
            DeviceIndex = deviceIndex;
        }

        /// <summary>
        /// Takes every value as given with no size derivation. The brush still passes through the
        /// BackgroundBrush setter, which freezes it when it can.
        /// </summary>
        public BinDisplay(int stackAddress, int columnAddress, int start, int height, RotaryTambourBinTypes binType, RotaryTambourBinSizes binSize, int deviceIndex, Brush backgroundBrush)
        {
            StackAddress = stackAddress;
            ColumnAddress = columnAddress;
            ShelfHeight = start;
            BinHeight = height;
            DeviceIndex = deviceIndex;
            BinType = binType;
            BinSize = binSize;
            BackgroundBrush = backgroundBrush;
        }

        /// <summary>
        /// Builds one free span with ShelfHeight 0 and BinHeight 60, which gives GridRow 60 - (0 +
        /// 60) = 0.
        /// </summary>
        public BinDisplay(int stackAddress, int columnAddress, int deviceIndex)
        {
            StackAddress = stackAddress;
            ColumnAddress = columnAddress;
            ShelfHeight = 0;
            BinHeight = 60;
            BinType = RotaryTambourBinTypes.FreeSpace;
            BinSize = GetBinSize(stackAddress, columnAddress, false);
            DeviceIndex = deviceIndex;
        }

        

        /// <summary>
        /// Builds the companion entry for an extra-large bin. It copies stack, shelf, height, size,
        /// device and tool, but fixes the column at 5 and sets the type to XlBackHalf.
        /// </summary>
        public BinDisplay(BinDisplay extraLargeFrontHalf)
        {
            StackAddress = extraLargeFrontHalf.StackAddress;
            ColumnAddress = 5;
            ShelfHeight = extraLargeFrontHalf.ShelfHeight;
            BinHeight = extraLargeFrontHalf.BinHeight;
            BinSize = extraLargeFrontHalf.BinSize;
            DeviceIndex = extraLargeFrontHalf.DeviceIndex;
            BinType = RotaryTambourBinTypes.XlBackHalf;
            AssignedTool = extraLargeFrontHalf.AssignedTool;
        }
        /// <summary>
        /// On stack 0 the extra-large flag is ignored: columns below 4 are Medium and all others
        /// are TriangleFiller. On other stacks the flag wins; otherwise columns 1 and 5 are Large,
        /// 3 and 7 are Medium, and any other column (for example 2 or 6) is Small. Example: stack
        /// 2, column 5, flag off gives Large.
        /// </summary>
        public static RotaryTambourBinSizes GetBinSize(int stackAddress, int columnAddress, bool useExtraLargeBin)
            {
                if (stackAddress == 0)
                {
                    if (columnAddress < 4)
                    {
                        return RotaryTambourBinSizes.Medium;
                    }
                    return RotaryTambourBinSizes.TriangleFiller;
                }

                if (useExtraLargeBin)
                {
                    return RotaryTambourBinSizes.ExtraLarge;
                }

                if (columnAddress == 1 || columnAddress == 5)
                {
                    return RotaryTambourBinSizes.Large;
                }
                if (columnAddress == 3 || columnAddress == 7)
                {
                    return RotaryTambourBinSizes.Medium;
                }
                else
                {
                    return RotaryTambourBinSizes.Small;
                }
            }

        public int StackAddress
        {
            get { return mStackAddress; }
            set
            {
                mStackAddress = value;
                OnPropertyChanged(nameof(StackAddress));
            }
        }

        public int ColumnAddress
        {
            get { return mColumnAddress; }
            set
            {
                mColumnAddress = value;
                OnPropertyChanged(nameof(ColumnAddress));
            }
        }

        /// <summary>
        /// Counts rows down from the top of a 60-row grid. Example: ShelfHeight 10 and BinHeight 5
        /// give row 60 - 15 = 45. It goes negative when the two heights add up to more than 60.
        /// </summary>
        public int GridRow => 60 - (ShelfHeight + BinHeight);

        public int ShelfHeight
        {
            get { return mShelfHeight; }
            set
            {
                mShelfHeight = value;
                OnPropertyChanged(nameof(ShelfHeight));
                // GridRow has no setter of its own, so its bindings only refresh through this
                // notification and the matching one in BinHeight.
                OnPropertyChanged(nameof(GridRow));
            }
        }

        public int BinHeight
        {
            get { return mBinHeight; }
            set
            {
                mBinHeight = value;
                OnPropertyChanged(nameof(BinHeight));
                OnPropertyChanged(nameof(GridRow));
            }
        }

        public int DeviceIndex
        {
            get { return mDeviceIndex; }
            set
            {
                mDeviceIndex = value; 
                OnPropertyChanged(nameof(DeviceIndex));
            }
        }

        public RotaryTambourBinSizes BinSize
        {
            get
            {
                return mBinSize;
            }
            set
            {
                mBinSize = value;
                OnPropertyChanged(nameof(BinSize));
            }
        }

        public RotaryTambourBinTypes BinType
        {
            get
            {
                return mBinType;
            }
            set
            {
                mBinType = value;
                OnPropertyChanged(nameof(BinType));
            } 
        }

        public Brush BackgroundBrush
        {
            get 
            { 
                return mBackgroundBrush; 
            }
            set
            {
                // Freezing makes a WPF brush read-only and usable from other threads. A null or
                // non-freezable brush is stored unchanged.
                if (value?.CanFreeze ?? false)
                {
                    value.Freeze();
                }
                mBackgroundBrush = value;
                OnPropertyChanged(nameof(BackgroundBrush));
            }
        }
        public bool IsEditing
        {
            get { return mIsEditing; }
            set
            {
                mIsEditing = value;
                OnPropertyChanged(nameof(IsEditing));
            }
        }

        public ToolDisplay AssignedTool
        {
            get
            {
                return mAssignedTool;
            }
            set
            {
                mAssignedTool = value;
                OnPropertyChanged(nameof(AssignedTool));
            }
        }

        public bool ShelfShouldBeInstalledForBin()
        {
            return ShelfShouldBeInstalledForBin(BinType);
        }

        /// <summary>
        /// Free and reserved spans take no shelf; every other listed type needs one. An enum value
        /// not listed here throws NotImplementedException, so new bin types must be added to this
        /// switch.
        /// </summary>
        internal static bool ShelfShouldBeInstalledForBin(RotaryTambourBinTypes binType)
        {
            switch (binType)
            {
                case RotaryTambourBinTypes.FreeSpace:
                case RotaryTambourBinTypes.Reserved:
                    return false;

                case RotaryTambourBinTypes.EmptyBin:
                case RotaryTambourBinTypes.AssignedTool:
                case RotaryTambourBinTypes.XlBackHalf:
                case RotaryTambourBinTypes.DropOff:
                case RotaryTambourBinTypes.NewOrSelected:
                    return true;

                default:
                    throw new NotImplementedException(binType.ToString());
            }

        }

        /// <summary>
        /// The extra-large bins are copied with ToList before adding, because adding to the list
        /// while a Where query still enumerates it would throw. Each extra-large bin gets a
        /// back-half entry, and then one reserved span is added at stack 0, column 3, shelf 0,
        /// height 4 for the given device.
        /// </summary>
        public static void AddReservedAndXlBackHalfBinsToList(List<BinDisplay> bins, int deviceIndex)
        {
            foreach (var bin in bins.Where(bd => bd.BinSize == RotaryTambourBinSizes.ExtraLarge).ToList())
            {
                bins.Add(new BinDisplay(bin));
            }
            bins.Add(new BinDisplay(0, 3, 0, 4, true, deviceIndex));
        }
        
        public int GetCompartmentNumber()
        {
            // The extra-large flag comes from BinSize, not from any stored address, so changing
            // BinSize changes the encoded number.
            return WcfCompartment.EncodeTambourAddress(StackAddress, ColumnAddress, ShelfHeight, BinHeight, BinSize == RotaryTambourBinSizes.ExtraLarge, DeviceIndex);
        }
    }
}
