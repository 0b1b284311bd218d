/*
 * Describes a rack layout of frames and latched compartments, checks it for consistency, and holds
 * rotary tower and service connection settings. The defaults constructor feeds items one by one
 * through AddItemToList, which shares a running cursor and next-address counter across calls, so
 * items must be added frame by frame in placement order. FxModuleItem stores positions and sizes
 * in inches and converts them to whole slots. The static Validate uses those slots for bounds and
 * pairwise overlap checks, then counts chutes and frames. The item-type extension methods classify
 * types by switch and throw for any value they do not list. ServiceConnectionParameters validates
 * host, port and paths and builds net.tcp or https URIs from them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Wcf
{
    public class FxSetupInfo
    {
        #region Constants

        /// <summary>
        /// Upper limit for the frame count check in Validate, which requires between 1 and 16
        /// frames.
        /// </summary>
        public const int FX_MAXIMUM_SUPPORTED_FRAMES = 16;
        public const int FX_MAXIMUM_DISPLAYED_FRAMES = 4;

        /// <summary>
        /// Divisors that turn inches into slots, truncating. A 24 x 72 inch frame becomes 12 x 48
        /// slots, matching the slot constants below.
        /// </summary>
        public const int FX_INCHES_PER_SLOT_WIDTH = 2;
        public const float FX_INCHES_PER_SLOT_HEIGHT = 1.5f;

        public const float FX_FRAME_RACK_WIDTH_INCHES = 24;
        public const float FX_FRAME_RACK_HEIGHT_INCHES = 72;

        public const int FX_FRAME_RACK_WIDTH_SLOTS = 12;
        public const int FX_FRAME_RACK_HEIGHT_SLOTS = 48;

        /// <summary>
        /// Assigned only by the defaults constructor; it begins with one of the two prefixes
        /// Validate accepts.
        /// </summary>
        public const string DEFAULT_CBI_IP_ADDRESS = "172.17.2.50";

        #endregion

        #region Runtime Variables

        /// <summary>
        ///     Inches/Fx Slot, starting at 0,0
        /// </summary>
        float mCurrentXCoordInches = 0;
        /// <summary>
        /// Cursor row position in inches. It rises by the height of the item that completes a row
        /// and returns to 0 once it reaches the rack height.
        /// </summary>
        float mCurrentYCoordInches = 0;
        /// <summary>
        /// Starting at 1 gives the first latch address 1, the lowest value FxModuleItem.Validate
        /// accepts for latch types.
        /// </summary>
        int mCurrentAddress = 1;  // The address that will be assigned for the next latch.

        #endregion

        #region private methods

        /// <summary>
        /// Places an item at the cursor, then advances the cursor. Example: after a frame at (0,0),
        /// four 6-inch-wide doors land at X 0, 6, 12 and 18 with addresses 1 to 4. The fourth
        /// brings X to 24, a multiple of 24, so X returns to 0 and Y rises by 36. A 24-wide door
        /// then fills that row, Y reaches 72, and the cursor jumps to X 24, the next frame's left
        /// edge.
        /// </summary>
        void AddItemToList(List<FxModuleItem> moduleList, FxModuleItemTypes itemType, float widthInches, float heightInches)
        {
            // Only increment the address when we're adding a non-frame item.
            var address = itemType.HasAddressableLatch()
                ? mCurrentAddress++
                : -1;
            // Frames are placed at the cursor but do not move it, so the items after a frame start
            // at that frame's origin.
            moduleList.Add(new FxModuleItem(itemType, mCurrentXCoordInches, mCurrentYCoordInches, widthInches, heightInches, address));
            // only update coordinates if we're not adding the frame
            if (itemType != FxModuleItemTypes.Frame)
            {
                mCurrentXCoordInches += widthInches;
                // Frames sit side by side at multiples of 24 inches, so landing exactly on one
                // means the current row is full. An item that crosses such a boundary without
                // landing on it (X 18 plus 12 gives 30) causes no wrap. The row advances by the
                // height of the item just placed, not the tallest in the row.
                if (mCurrentXCoordInches % FX_FRAME_RACK_WIDTH_INCHES == 0)
                {
                    // Start a new row in this frame.
                    mCurrentXCoordInches -= FX_FRAME_RACK_WIDTH_INCHES;
                    mCurrentYCoordInches += heightInches;
                }
                // The row wrap has already returned X to the current frame's left edge, so adding
                // 24 moves to the next frame.
                if (mCurrentYCoordInches >= FX_FRAME_RACK_HEIGHT_INCHES)
                {
                    // Start a new frame.
                    mCurrentYCoordInches = 0;
                    mCurrentXCoordInches += FX_FRAME_RACK_WIDTH_INCHES;
                }
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Leaves ModuleItems and CbiIpAddress null. Validate then reports the address and returns
        /// after reporting the missing list. The query helpers pass ModuleItems straight to LINQ,
        /// which throws ArgumentNullException on a null source.
        /// </summary>
        public FxSetupInfo()
        {
        }

        /// <summary>
        /// The defaults build three frames at X 0, 24 and 48 inches. Each frame's doors fill it
        /// exactly, so the cursor ends on the next frame's left edge. Doors receive addresses 1 to
        /// 29 in call order and frames receive -1.
        /// </summary>
        public FxSetupInfo(bool useDefaults)
        {
            if (useDefaults)
            {
                CbiIpAddress = DEFAULT_CBI_IP_ADDRESS;
                ModuleItems = new List<FxModuleItem>();
                AddItemToList(ModuleItems, FxModuleItemTypes.Frame, FX_FRAME_RACK_WIDTH_INCHES, FX_FRAME_RACK_HEIGHT_INCHES);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 36);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 36);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 36);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 36);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, FX_FRAME_RACK_WIDTH_INCHES, 36);
                AddItemToList(ModuleItems, FxModuleItemTypes.Frame, FX_FRAME_RACK_WIDTH_INCHES, FX_FRAME_RACK_HEIGHT_INCHES);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 12, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 12, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 12, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, FX_FRAME_RACK_WIDTH_INCHES, 12);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, FX_FRAME_RACK_WIDTH_INCHES, 12);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, FX_FRAME_RACK_WIDTH_INCHES, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, FX_FRAME_RACK_WIDTH_INCHES, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 12, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 12, 12);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 12, 12);
                AddItemToList(ModuleItems, FxModuleItemTypes.Frame, FX_FRAME_RACK_WIDTH_INCHES, FX_FRAME_RACK_HEIGHT_INCHES);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 18, 12);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 12);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 18, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, 6, 6);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, FX_FRAME_RACK_WIDTH_INCHES, 18);
                AddItemToList(ModuleItems, FxModuleItemTypes.Door, FX_FRAME_RACK_WIDTH_INCHES, 36);
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Order matters only when built through AddItemToList; Validate checks the list as a set
        /// of rectangles.
        /// </summary>
        public List<FxModuleItem> ModuleItems { get; set; }

        public string CbiIpAddress { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// Returns the stored list itself, so callers see and can change the live layout.
        /// </summary>
        public IEnumerable<FxModuleItem> GetListOfModuleItems()
        {
            return ModuleItems;
        }

        /// <summary>
        /// Returns the first match or null. All non-latch items carry -1, so asking for -1 returns
        /// the first such item, which is the first frame in the default layout.
        /// </summary>
        public FxModuleItem GetModuleItem(int address)
        {
            return GetListOfModuleItems().FirstOrDefault(item => item.Address == address);
        }

        /// <summary>
        /// Lazily evaluated, so enumerating later reflects any changes made to ModuleItems in
        /// between.
        /// </summary>
        public IEnumerable<FxModuleItem> FilterModuleItemsByType(FxModuleItemTypes type)
        {
            return GetListOfModuleItems().Where(item => item.ItemType == type);
        }

        /// <summary>
        /// The ModuleItems line is left out entirely when the list is null.
        /// </summary>
        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine("FxSetupInfo");
            sb.AppendLine($"CbiIpAddress: {CbiIpAddress}");
            if (ModuleItems != null)
            {
                sb.AppendLine($"ModuleItems: {string.Join(", ", ModuleItems.Select(i => i.LogInfo()))}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Checks run in stages. A null setup or null item list returns at once. Any per-item error
        /// returns before the overlap and count checks, so those later checks only see items that
        /// passed their own bounds, type and address checks.
        /// </summary>
        public static List<ValidationError> Validate(FxSetupInfo setupInfo)
        {
            List<ValidationError> errors = new List<ValidationError>();
            if (setupInfo == null)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, nameof(FxSetupInfo)));
                return errors;
            }
            IPAddress ipa;
            // TryParse runs first, so a null address fails there before StartsWith is reached. An
            // address that parses but lacks both prefixes is still rejected.
            if (!IPAddress.TryParse(setupInfo.CbiIpAddress, out ipa) || (!setupInfo.CbiIpAddress.StartsWith("172.17.2") && !setupInfo.CbiIpAddress.StartsWith("192.168.")))
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, setupInfo.CbiIpAddress, nameof(CbiIpAddress)));
            }
            List<FxModuleItem> items = setupInfo.ModuleItems;
            if (items == null)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, nameof(ModuleItems)));
                return errors;
            }
            // The rightmost frame edge in slots bounds every item. With the three default frames
            // at slot X 0, 12 and 24, each 12 wide, maxWidth is 36. With no frames it is 0, so any
            // item with X + Width - 1 above 0 is out of bounds and the method returns before the
            // frame count check.
            var maxWidth = items.Where(i => i.ItemType == FxModuleItemTypes.Frame).Select(i => i.X + i.Width).DefaultIfEmpty(0).Max();
            foreach (var item in items)
            {
                errors.AddRange(item.Validate(maxWidth));
            }
            if (errors.Count > 0)
            {
                return errors;
            }
            // overlap check
            for (int ix = 0; ix < items.Count; ix++)
            {
                // Each pair is compared once by only looking at later items. The break records at
                // most one overlap per earlier item, naming its first overlapping partner.
                for (int j = ix + 1; j < items.Count; j++)
                {
                    if (items[ix].Overlap(items[j]))
                    {
                        errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, "overlap", $"{items[ix].LogInfo()}\n{items[j].LogInfo()}"));
                        break;
                    }
                }
            }
            // single chute case check
            var chuteDropOffCount = items.Count(i => i.ItemType == FxModuleItemTypes.ChuteDropOffDoor);
            var chutePickUpCount = items.Count(i => i.ItemType == FxModuleItemTypes.ChutePickupDoor);
            var tagDrawerCount = items.Count(i => i.ItemType == FxModuleItemTypes.BagTagDrawer);
            var frameCount = items.Count(i => i.ItemType == FxModuleItemTypes.Frame);
            // Together these rules allow either no chutes or exactly one drop-off with exactly one
            // pickup; for example, 1 drop-off with 0 pickups adds an error.
            if (chuteDropOffCount > 1)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, chuteDropOffCount.ToString(), "Drop Chute Count"));
            }
            if (chuteDropOffCount != chutePickUpCount)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, chutePickUpCount.ToString(), "Drop Chute Pick Up Count"));
            }
            // The frame count must be between 1 and FX_MAXIMUM_SUPPORTED_FRAMES.
            if (frameCount < 1 || frameCount > FxSetupInfo.FX_MAXIMUM_SUPPORTED_FRAMES)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, frameCount.ToString(), "Frame Count"));
            }
            return errors;
        }
        #endregion
    }

    /// <summary>
    /// Position and size are stored in inches and serialized. The slot properties are derived on
    /// each read and are marked JsonIgnore. JsonProperty on the private setters lets Json.NET fill
    /// the inch values and type.
    /// </summary>
    public class FxModuleItem
    {
        public FxModuleItem(FxModuleItemTypes itemType, float xInches, float yInches, float widthInches, float heightInches, int address)
        {
            X_Inches = xInches;
            Y_Inches = yInches;
            Width_Inches = widthInches;
            Height_Inches = heightInches;
            Address = address;
            ItemType = itemType;
        }

        private FxModuleItem()
        {
        }

        [JsonIgnore]
        public int X { get { return (int)(X_Inches / FxSetupInfo.FX_INCHES_PER_SLOT_WIDTH); } }

        /// <summary>
        /// Bottom left X coord, originating from frame rack 0 0 point.
        /// </summary>
        [JsonProperty]
        public float X_Inches { get; private set; }

        [JsonIgnore]
        public int Y { get { return (int)(Y_Inches / FxSetupInfo.FX_INCHES_PER_SLOT_HEIGHT); } }

        /// <summary>
        /// Bottom left Y coord, originating from frame rack 0 0 point.
        /// </summary>
        [JsonProperty]
        public float Y_Inches { get; private set; }

        [JsonIgnore]
        public int Width { get { return (int)(Width_Inches / FxSetupInfo.FX_INCHES_PER_SLOT_WIDTH); } }

        [JsonProperty]
        public float Width_Inches { get; private set; }

        [JsonIgnore]
        public int Height { get { return (int)(Height_Inches / FxSetupInfo.FX_INCHES_PER_SLOT_HEIGHT); } }

        [JsonProperty]
        public float Height_Inches { get; private set; }


        /// <summary>
        /// Maps directly to latch address.  -1 if a FxModuleItemType which does not have a latch. (Frame, ControlModule, EmptySpace)
        /// </summary>
        [JsonProperty]
        public int Address { get; private set; }

        [JsonProperty]
        public FxModuleItemTypes ItemType { get; private set; }

        public string LogInfo()
        {
            // Produces text such as "Door #3 @12,0 <6 x 36>". The "#" part is omitted only when
            // Address is -1.
            return $"{ItemType}{(Address == -1 ? string.Empty : $" #{Address}")} @{X_Inches},{Y_Inches} <{Width_Inches} x {Height_Inches}>";
        }

        public bool Overlap(FxModuleItem other)
        {
            // Exactly one frame in the pair means no overlap. Two frames, or two non-frames, go on
            // to the rectangle test.
            if (ItemType == FxModuleItemTypes.Frame ^ other.ItemType == FxModuleItemTypes.Frame)
            {
                // Frames are designed to be under other items.
                return false;
            }
            // Slot ranges are inclusive, so a width of 3 starting at X 0 covers slots 0 to 2.
            int ax1 = this.X;
            int ax2 = this.X + this.Width - 1;
            int ay1 = this.Y;
            int ay2 = this.Y + this.Height - 1;
            int bx1 = other.X;
            int bx2 = other.X + other.Width - 1;
            int by1 = other.Y;
            int by2 = other.Y + other.Height - 1;

            // The rectangles are disjoint when one lies wholly beside or above the other. An item
            // at X 0 with width 3 ends at slot 2, so an item starting at X 3 does not overlap it.
            if (bx2 < ax1 || bx1 > ax2 || by2 < ay1 || by1 > ay2)
            {
                return false;
            }
            return true;
        }

        public List<ValidationError> Validate(int maxWidth)
        {
            List<ValidationError> errors = new List<ValidationError>();
            // The last covered slot may not exceed maxWidth horizontally or 48 vertically. With
            // maxWidth 36, an item at X 30 with width 6 ends at 35 and passes. Width or height
            // below one slot fails, for example 1 inch of width truncates to 0 slots.
            if (X < 0 || Y < 0 || Width < 1 || X + Width - 1 > maxWidth || Height < 1 || Y + Height - 1 > FxSetupInfo.FX_FRAME_RACK_HEIGHT_SLOTS)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, $"{X}, {Y} <{Width} x {Height}>", "out of bounds"));
            }
            if (!Enum.IsDefined(typeof(FxModuleItemTypes), ItemType))
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, ItemType.ToString(), nameof(FxModuleItemTypes)));
            }
            bool hasAddressableLatch = ItemType.HasAddressableLatch();
            // Because && binds tighter than ||, there are two alternatives. Latch types need an
            // address from 1 to 127. Other types need an address of 0 or less, so both -1 and 0
            // pass.
            if (hasAddressableLatch && (Address < 1 || Address > 127) || (!hasAddressableLatch && Address > 0))
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, Address.ToString(), $"{ItemType}: {Address}"));
            }
            return errors;
        }
    }

    public static class FxSetupInfoExtensionMethods
    {
        /// <summary>
        /// Drives both address numbering in AddItemToList and the address range rule in
        /// FxModuleItem.Validate.
        /// </summary>
        public static bool HasAddressableLatch(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                    return true;
                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.Frame:
                    return false;
            }
            throw new NotImplementedException(itemType.ToString());
        }

        /// <summary>
        /// Returns null for plain types, a localized label for the tag drawer, and a label of the
        /// form "chute - drop off/pick up" for the two chute types.
        /// </summary>
        public static string Description(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.Frame:
                    return null;
                case FxModuleItemTypes.BagTagDrawer:
                    return GUIStrings.DropOffTagDrawerLabel;
                case FxModuleItemTypes.ChuteDropOffDoor:
                    return $"{GUIStrings.ChuteLabel} - {GUIStrings.DropOffLabel}";
                case FxModuleItemTypes.ChutePickupDoor:
                    return $"{GUIStrings.ChuteLabel} - {GUIStrings.PickUpLabel}";
            }
            throw new NotImplementedException(itemType.ToString());
        }

        /// <summary>
        /// Door, Drawer and ChuteDropOffDoor qualify for drop-off. BagTagDrawer and ChutePickupDoor
        /// do not, even though both have latches.
        /// </summary>
        public static bool IsDropOffCandidate(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.ChuteDropOffDoor:
                    return true;
                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                case FxModuleItemTypes.Frame:
                    return false;
            }
            throw new NotImplementedException(itemType.ToString());
        }

        /// <summary>
        /// Only Door and Drawer qualify for delivery.
        /// </summary>
        public static bool IsDeliveryCandidate(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                    return true;
                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                case FxModuleItemTypes.Frame:
                    return false;
            }
            throw new NotImplementedException(itemType.ToString());
        }

        /// <summary>
        /// Door, Drawer and BagTagDrawer qualify; neither chute type does.
        /// </summary>
        public static bool IsBagTagCandidate(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.BagTagDrawer:
                    return true;
                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.ChutePickupDoor:
                case FxModuleItemTypes.Frame:
                    return false;
            }
            throw new NotImplementedException(itemType.ToString());
        }

        public static bool SupportsInventoryMode(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                    return true;
                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                case FxModuleItemTypes.Frame:
                    return false;
            }
            throw new NotImplementedException(itemType.ToString());
        }

        /// <summary>
        /// Every latch type returns true here, the same set as HasAddressableLatch.
        /// </summary>
        public static bool SupportsDropOffMode(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                    return true;
                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.Frame:
                    return false;
            }
            throw new NotImplementedException(itemType.ToString());
        }

        /// <summary>
        /// ChutePickupDoor qualifies alongside Door and Drawer, while ChuteDropOffDoor and
        /// BagTagDrawer do not.
        /// </summary>
        public static bool HasDatabaseCompartmentEntry(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                case FxModuleItemTypes.ChutePickupDoor:
                    return true;
                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.Frame:
                    return false;
            }
            throw new NotImplementedException(itemType.ToString());
        }

        /// <summary>
        /// Matches SupportsInventoryMode: only Door and Drawer return true.
        /// </summary>
        public static bool SupportsModeToggle(this FxModuleItemTypes itemType)
        {
            switch (itemType)
            {
                case FxModuleItemTypes.Door:
                case FxModuleItemTypes.Drawer:
                return true;
                case FxModuleItemTypes.ControlModule:
                case FxModuleItemTypes.ChuteDropOffDoor:
                case FxModuleItemTypes.EmptySpace:
                case FxModuleItemTypes.BagTagDrawer:
                case FxModuleItemTypes.ChutePickupDoor:
                case FxModuleItemTypes.Frame:
                    return false;
            }
            throw new NotImplementedException(itemType.ToString());
        }
    }

    public class PocketDetectionCache
    {
        /// <summary>
        /// Fixed at construction; Tolerance and PartNumber can change afterwards.
        /// </summary>
        public int PocketID { get; }
        public int Tolerance { get; set; }

        public string PartNumber { set; get; }

        public const int TOLERANCE_IGNORE_SENTINEL = -99;

        public PocketDetectionCache(int pocketId)
        {
            PocketID = pocketId;
        }
    }

    [Serializable]
    public class RotaryTambourSetupInfo : ILoggable
    {
        public List<RotaryTambourTowerInfo> Towers { get; set; }
        public bool LockerHubAttached { get; set; }
        /// <summary>
        /// A null setup gives a single blank-field error. A null tower list gives no errors.
        /// Otherwise duplicate and blank COM ports are each reported once.
        /// </summary>
        public static List<ValidationError> Validate(RotaryTambourSetupInfo setupInfo)
        {
            List<ValidationError> errors = new List<ValidationError>();
            if (setupInfo == null)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, nameof(RotaryTambourSetupInfo)));
                return errors;
            }
            if (setupInfo.Towers != null)
            {
                // Comparison ignores case, so "COM3" and "com3" count as one distinct value
                // against two towers and add a NotUnique error. Two blank ports also trigger both
                // this error and the blank check.
                if (setupInfo.Towers.Select(t => t.ComPort).Distinct(StringComparer.OrdinalIgnoreCase).Count() != setupInfo.Towers.Count())
                {
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.NotUnique, FieldTypes.Name, nameof(RotaryTambourTowerInfo.ComPort)));
                }
                if (setupInfo.Towers.Any(t => string.IsNullOrWhiteSpace(t.ComPort)))
                {
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, nameof(RotaryTambourTowerInfo.ComPort)));
                }
            }
            return errors;
        }

        public string LogInfo()
        {
            // Lists each tower's log text, or "no towers" when the list is null, followed by the
            // hub flag.
            return $"{(Towers != null ? string.Join(",", Towers.Select(t => t.LogInfo())) : "no towers")}; {nameof(LockerHubAttached)}: {LockerHubAttached}; ";
        }
    }

    [Serializable]
    public class RotaryTambourTowerInfo : ILoggable
    {
        public string ComPort { get; set; }
        public string LogInfo()
        {
            return $"{nameof(ComPort)}: {ComPort}; ";
        }
    }

    [DataContract]
    public class ServiceConnectionParameters
    {
        public ServiceConnectionParameters(string computerName, int port, bool useHttps, string httpsServicePath,
            string httpsStreamingPath)
        {
            ComputerName = computerName;
            Port = port;
            UseHttps = useHttps;
            HttpsServicePath = httpsServicePath;
            HttpsStreamingPath = httpsStreamingPath;
        }

        public ServiceConnectionParameters() { }

        [DataMember]
        public string ComputerName { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public bool UseHttps { get; set; }

        [DataMember]
        public string HttpsServicePath { get; set; }

        [DataMember]
        public string HttpsStreamingPath { get; set; }

        public bool IsValid()
        {
            // Valid only when the host, the port and both paths pass their checks.
            return IsComputerNameValid() && IsPortValid() && AreHttpsPathsValid();
        }

        public bool IsComputerNameValid()
        {
            return ComputerNameValidator(ComputerName);
        }
        public static bool ComputerNameValidator(string computerName)
        {
            // The name must be non-blank and parse as a well-formed relative or absolute URI
            // string.
            return !string.IsNullOrWhiteSpace(computerName) && Uri.IsWellFormedUriString(computerName, UriKind.RelativeOrAbsolute);
        }

        public bool IsPortValid()
        {
            return PortValidator(Port);
        }

        public static bool PortValidator(int port)
        {
            // Accepts 1 to 65535 inclusive.
            return port > 0 && port <= 0xFFFF;
        }

        public static bool PortValidator(string portString)
        {
            int p;
            // Text that does not parse, such as "abc", or that parses out of range, such as
            // "70000", returns false.
            return int.TryParse(portString, out p) && ServiceConnectionParameters.PortValidator(p);
        }

        public bool AreHttpsPathsValid()
        {
            return HttpsPathsValidator(HttpsServicePath, HttpsStreamingPath);
        }

        public static bool HttpsPathsValidator(string httpsServicePath, string httpsStreamingPath)
        {
            // Both paths must pass on their own, and a non-null service path must differ from the
            // streaming path. Two nulls pass, but two empty strings fail, because "" equals "".
            return HttpsPathValidator(httpsServicePath) && HttpsPathValidator(httpsStreamingPath) &&
                (httpsServicePath == null || httpsServicePath != httpsStreamingPath);
        }

        public static bool HttpsPathValidator(string httpsPath)
        {
            // Null or empty is allowed and means GetUri falls back to a default path. Any other
            // value must be non-blank, have no leading or trailing whitespace, and be a
            // well-formed URI string.
            return string.IsNullOrEmpty(httpsPath) || (!string.IsNullOrWhiteSpace(httpsPath) &&
                httpsPath.Trim().Length == httpsPath.Length &&
                Uri.IsWellFormedUriString(httpsPath, UriKind.RelativeOrAbsolute));
        }

        #region Helpers

        public bool IsEquivalentTo(ServiceConnectionParameters equivalentCandidate)
        {
            // Compares all five values field by field, with ordinal, case-sensitive string
            // equality.
            return equivalentCandidate.ComputerName == ComputerName && equivalentCandidate.Port == Port &&
                equivalentCandidate.UseHttps == UseHttps && equivalentCandidate.HttpsServicePath == HttpsServicePath &&
                equivalentCandidate.HttpsStreamingPath == HttpsStreamingPath;
        }

        public virtual ServiceConnectionParameters Clone()
        {
            // Builds a new instance from the same five values; virtual so subclasses can return
            // their own type.
            return new ServiceConnectionParameters(ComputerName, Port, UseHttps, HttpsServicePath, HttpsStreamingPath);
        }

        public void ClearValues()
        {
            ComputerName = null;
            // A port of -1 fails PortValidator, so IsValid is false until new values are set.
            Port = -1;
            UseHttps = false;
            HttpsServicePath = null;
            HttpsStreamingPath = null;
        }

        /// <summary>
        /// Over https, the path is the configured one or a default service name per channel, with
        /// "_NET" appended when isNET is set. For example, a streaming call with no streaming path
        /// and isNET gives "IFileStreamService_NET". Over net.tcp no path is added.
        /// </summary>
        public Uri GetUri(bool isStreaming, bool isNET = false, int? portOverride = null)
        {
            string path = null;
            if (UseHttps)
            {
                if (isStreaming)
                {
                    path = HttpsStreamingPath ?? "IFileStreamService";
                }
                else
                {
                    path = HttpsServicePath ?? "IDeviceService";
                }
                if (isNET)
                {
                    path += "_NET";
                }
            }
            // A port override replaces the stored Port for this URI only.
            var builder = new UriBuilder(UseHttps ? "https" : "net.tcp", ComputerName, portOverride.HasValue ? portOverride.GetValueOrDefault() : this.Port, path);
            return builder.Uri;
        }

        [ExcludeFromUpdateTest, ExcludeFromMatchTest]
        public string DisplayDetails
        {
            get
            {
                // Shows only the service URI for net.tcp, and both the service and streaming URIs
                // on separate lines for https.
                if (!UseHttps)
                    return GetUri(false).ToString();
                else
                    return $"{GetUri(false)}{Environment.NewLine}{GetUri(true)}";
            }
        }

        public virtual string LogInfo()
        {
            var sb = new StringBuilder();
            // The https paths are logged only when non-null.
            sb.Append("ComputerName: " + ComputerName + "; ");
            sb.Append($"{nameof(Port)}: {Port}; ");
            sb.Append($"{nameof(UseHttps)}: {UseHttps}; ");
            if (HttpsServicePath != null)
                sb.Append("HttpsServicePath: " + HttpsServicePath + "; ");
            if (HttpsStreamingPath != null)
                sb.Append("HttpsStreamingPath: " + HttpsStreamingPath + "; ");
            return sb.ToString();
        }
        #endregion
    }
}
