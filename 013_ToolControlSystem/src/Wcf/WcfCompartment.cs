/*
 * Represents a storage compartment and holds the numbering rules for two kinds of hardware.
 * Compartment numbers 1 to 127 mean FlexHub doors. Any other number is a packed tambour address:
 * device, stack, column, shelf height and bin height each sit in their own bit field, and one more
 * bit flags extra-large bins. EncodeTambourAddress builds that value, DecodeTambourAddress splits
 * it again, and CompartmentNumberToString turns either kind into display text. The extension class
 * maps each compartment type to the operations it allows and throws for any type it does not list.
 */
using ToolControlSystem.Interfaces;
using Log = Common.Log; // making my job easier.
using ToolControlSystem.Enums;
using System;
using System.Text;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfCompartment : ILoggable
    {
        // Compartment numbers for tambour pertain to the three-dimensional location within a tambour device (address)
        // rather than being a flat number representation of stack:column
        // Also keep in mind we need to leave some compartment number buffer between these values and
        // those that represent control modules, as the local DB number is used in driver messages
        // and we don't want the compartment number to overlap with an LCM address.
        public const int COMPARTMENT_NUMBER_MIN = 1;
        public const int COMPARTMENT_NUMBER_MAX = 127; // MAX_ADDRESS in the C++ world.

        public const double ROTARY_TAMBOUR_HEIGHT_INCHES_DOUBLE = 60.0;
        public const int ROTARY_TAMBOUR_HEIGHT_INCHES = 60;

        public const int ROTARY_TAMBOUR_MOTOR_HOUSING_RESERVED_START = 0;
        public const int ROTARY_TAMBOUR_MOTOR_HOUSING_RESERVED_HEIGHT = 4;
        public const int ROTARY_TAMBOUR_MOTOR_HOUSING_STACK_ADDRESS = 0;
        public const int ROTARY_TAMBOUR_MOTOR_HOUSING_COLUMN_ADDRESS = 3;

        public const int ROTARY_TAMBOUR_MINIMUM_BIN_HEIGHT_INCHES = 2;

        //Keeping track of extra-large bins within the touchscreen
        //Is simple enough using bit masks, which gets saved to the
        //DB and sent downstream for shelf rendering. Bit 23 has
        //The least chance of messing up downstream code.
        private const int EXTRA_LARGE_BIN_BIT_MASK = (1 << 23);

        /// <summary>
        /// Marks a delete-all request rather than a real compartment; -2 lies outside the 1..127
        /// FlexHub range.
        /// </summary>
        public const int DELETE_ALL_COMPARTMENT_NUMBER_SENTINEL = -2;

        /// <summary>
        /// Parameterless constructor for serializers and derived classes.
        /// </summary>
        protected WcfCompartment() { }

        public WcfCompartment(int id, int locationId, CompartmentTypes type, int compartmentNumber, int? toolId = null)
        {
            ID = id;
            LocationID = locationId;
            Type = type;
            CompartmentNumber = compartmentNumber;
            ToolID = toolId;
        }
        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get; set; }
        [IsDbForeignKey]
        [DataMember]
        public int LocationID { get; set; }
        [DataMember]
        public CompartmentTypes Type { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember]
        public int CompartmentNumber { get; set; }
        [IsDbForeignKey]
        [DataMember]
        public int? ToolID { get; set; }
        public virtual string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ID)} = {ID}; ");
            sb.Append($"{nameof(LocationID)} = {LocationID}; ");
            sb.Append($"{nameof(CompartmentNumber)} = {CompartmentNumber}; ");
            sb.Append($"{nameof(Type)} = {Type}; ");
            if(ToolID.HasValue) sb.Append($"{nameof(ToolID)} = {ToolID.Value}; ");

            return sb.ToString();
        }

        public override string ToString()
        {
            // The display form comes from the shared static formatter.
            return CompartmentNumberToString(CompartmentNumber);
        }

        public static string CompartmentNumberToString(int compartmentNumber)
        {
            string compartmentNumberDisplayString;
            // Numbers in 1..127 are shown as a door number; everything else is decoded as a
            // tambour address.
            if (IsCompartmentNumberFlexHub(compartmentNumber))
            {
                compartmentNumberDisplayString = $"{LocalizedText.GUIStrings.Door} {compartmentNumber}";
            }
            else
            {
                var (CabinetStackAddress,
                     CabinetColumnQuadAddress,
                     ShelfHeightAddress,
                     BinHeightAddress,
                     TambourDeviceNumber) = DecodeTambourAddress(compartmentNumber);

                // A device number above zero is shown one-based as a prefix, e.g. device 1 gives
                // "2"; device 0 gets no prefix.
                string xlPostfix = (TambourDeviceNumber > 0) ? (TambourDeviceNumber + 1).ToString() : string.Empty;

                // Worked example: stack 1, column 10, shelf 20, bin 4 on device 0 gives "Bin
                // 11A:20.4". The column prints in hex after a fixed leading "1".
                compartmentNumberDisplayString = $"{xlPostfix}Bin 1{CabinetStackAddress}{CabinetColumnQuadAddress:X}:{ShelfHeightAddress}.{BinHeightAddress}";
            }

            return compartmentNumberDisplayString;
        }

        public static bool IsCompartmentNumberFlexHub(int compartmentNumber)
        {
            // Any value in this range counts as FlexHub. That includes a tambour encoding whose
            // upper fields are all zero and whose bin height is between 1 and 127.
            return ((compartmentNumber >= COMPARTMENT_NUMBER_MIN) && (compartmentNumber <= COMPARTMENT_NUMBER_MAX));
        }

        public static (int CabinetStackAddress,
                       int CabinetColumnQuadAddress,
                       int ShelfHeightAddress,
                       int BinHeightAddress,
                       int TambourDeviceNumber)
            DecodeTambourAddress(int address)
        {
            // Bit layout: 0-7 bin height, 8-15 shelf height, 16-22 column (masked with 127), 23
            // extra-large flag, 24-25 stack, 26-31 device. The 127 column mask leaves out bit 23,
            // so the extra-large flag never shows up in the column.
            int cabinetStackAddress = (address >> 24) & 3;
            int cabinetColumnQuadAddress = (address >> 16) & COMPARTMENT_NUMBER_MAX;

            int shelfHeightAddress = (address >> 8) & 0xFF;
            int binHeightAddress = address & 0xFF;
            // Masking after the shift keeps six bits even when the sign bit is set, because >> on
            // int is an arithmetic shift.
            int tambourDeviceNumber = (address >> 26) & 0x3F;

            return
                (
                    CabinetStackAddress: cabinetStackAddress,
                    CabinetColumnQuadAddress: cabinetColumnQuadAddress,
                    ShelfHeightAddress: shelfHeightAddress,
                    BinHeightAddress: binHeightAddress,
                    TambourDeviceNumber: tambourDeviceNumber
                );
        }

        public static int GetTambourDeviceNumber(int address)
        {
            // Returns only bits 26 to 30 of the address.
            int tambourDeviceNumber = (address >> 26) & 0x1F;
            return tambourDeviceNumber;
        }

        public static int EncodeTambourAddress(int stack,
            int column,
            int shelfHeight,
            int binHeight,
            bool isExtraLargeBin,
            int deviceIndex)
        {
            // Each argument must fit its field: bin and shelf 0..255, column 0..127, stack 0..3,
            // device 0..63. A value outside these ranges throws rather than spilling into a
            // neighbouring field.
            if (binHeight > 255 || binHeight < 0
                || shelfHeight > 255 || shelfHeight < 0
                || column > COMPARTMENT_NUMBER_MAX || column < 0
                || stack > 3 || stack < 0
                || deviceIndex > 63 || deviceIndex < 0)
            {
                throw new ToolControlException(new ConditionInfo(
                    ConditionCodes.InvalidArgument, ConditionLocations.EncodeTambourAddress,
                    $"s:{stack} c:{column} sh:{shelfHeight} bh: {binHeight} dn: {deviceIndex}"), null);
            }

            // Worked example: stack 1, column 10, shelf 20, bin 4, device 0 gives 16777216 +
            // 655360 + 5120 + 4 = 17437700.
            int encoding = (deviceIndex << 26) |
                (stack << 24) |
                (column << 16) |
                (shelfHeight << 8) |
                binHeight;

            // The flag bit sits between the column and stack fields, so setting it changes no
            // decoded field.
            if (isExtraLargeBin) encoding = encoding | EXTRA_LARGE_BIN_BIT_MASK;

            return encoding;
        }

        public static bool IsExtraLargeTambourBin(int address)
        {
            // The flag counts only outside the FlexHub range, so small door numbers never read as
            // extra-large.
            return !IsCompartmentNumberFlexHub(address) && ((address & EXTRA_LARGE_BIN_BIT_MASK) != 0);
        }

        public static string FormatTambourColumnLikeSticker(int stackAddress, int columnAddress)
        {
            // Matches the column part of the display text, e.g. stack 1 and column 10 give "11A".
            return $"1{stackAddress}{columnAddress:X1}";
        }
    }

    /// <summary>
    /// Each method covers the three known compartment types and throws NotImplementedException for
    /// any other value, so a new type needs a case in every switch.
    /// </summary>
    public static class CompartmentTypesExtensions
    {
        public static bool SupportsToolInventory(this CompartmentTypes cType)
        {
            switch (cType)
            {
                case CompartmentTypes.FlexHub_DropOff:
                    return false;
                case CompartmentTypes.FlexHub_Inventory:
                case CompartmentTypes.RotaryTambour_Inventory:
                    return true;
                default:
                    throw new NotImplementedException(cType.ToString());
            }
        }

        /// <summary>
        /// Drop-off is the only type that holds tools in process, the reverse of
        /// SupportsToolInventory.
        /// </summary>
        public static bool SupportsToolsInProcess(this CompartmentTypes cType)
        {
            switch (cType)
            {
                case CompartmentTypes.FlexHub_DropOff:
                    return true;
                case CompartmentTypes.FlexHub_Inventory:
                case CompartmentTypes.RotaryTambour_Inventory:
                    return false;
                default:
                    throw new NotImplementedException(cType.ToString());
            }
        }

        public static bool IsFlexHubCompartment(this CompartmentTypes cType)
        {
            switch (cType)
            {
                case CompartmentTypes.FlexHub_Inventory:
                case CompartmentTypes.FlexHub_DropOff:
                    return true;
                case CompartmentTypes.RotaryTambour_Inventory:
                    return false;
                default:
                    throw new NotImplementedException(cType.ToString());
            }
        }

        /// <summary>
        /// Only rotary tambour compartments can be deleted; FlexHub compartments cannot.
        /// </summary>
        public static bool SupportsCompartmentDelete(this CompartmentTypes cType)
        {
            switch (cType)
            {
                case CompartmentTypes.FlexHub_DropOff:
                case CompartmentTypes.FlexHub_Inventory:
                    return false;
                case CompartmentTypes.RotaryTambour_Inventory:
                    return true;
                default:
                    throw new NotImplementedException(cType.ToString());
            }
        }
    }
}
