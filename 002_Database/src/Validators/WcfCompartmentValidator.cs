/*
 * Checks rotary tambour and flex hub compartment definitions and returns ValidationError entries
 * instead of throwing. Validate looks at each compartment on its own. It first checks the tool
 * association against the compartment type. Flex hub types then get a 1 to 127 number range. Every
 * other type gets its decoded tambour address checked against the stack-to-column table from
 * GetRotaryTambourValidAddressDictionary and against the row and extra-large rules.
 * ValidateRotaryTambourNoOverlap works on a whole set of bins: it splits them by tambour device,
 * adds synthetic bins for the back side of extra-large bins and for a fixed reserved area, and
 * reports any two bins whose row spans overlap in the same stack and column.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfCompartmentValidator
    {
        /// <summary>
        /// Front column of an extra-large bin; the matching check in Validate compares against the
        /// literal 1.
        /// </summary>
        public const int XL_COLUMN_ADDRESS = 1;
        /// <summary>
        /// Back-side column that an extra-large bin also occupies. The overlap check gives each
        /// extra-large bin a synthetic twin at this column, so bins placed there collide with it.
        /// </summary>
        public const int XL_COLUMN_BACK_SIDE_ADDRESS = 5;
        /// <summary>
        /// Extension on a list of compartments that returns every problem found across all entries,
        /// possibly several per compartment, and an empty list when all pass or the list is empty.
        /// Each entry's string properties are cleaned in place first, so the caller's objects are
        /// modified.
        /// </summary>
        public static List<ValidationError> Validate(this List<WcfCompartment> updates)
        {
            List<ValidationError> errorList = new List<ValidationError>();
            // Built on the first tambour compartment and reused for the rest, so a list holding
            // only flex hub compartments never builds it.
            Dictionary<int, List<int>> validColumns = null;
            foreach (var update in updates)
            {
                update.CleanUpStringProperties();
                // A type without tool inventory may still exist; only a set ToolID is rejected,
                // and the error reports the tool ID under the CompartmentType field.
                if (!update.Type.SupportsToolInventory())
                {
                    //compartments of this type are inherently incapable of supporting tools
                    //most likely, their use is specialized
                    if (update.ToolID.HasValue)
                    {
                        errorList.Add(new ValidationError(
                                          update.ID,
                                          ToolControlSystem.Enums.ValidationErrorTypes.InvalidValue,
                                          ToolControlSystem.Enums.FieldTypes.CompartmentType,
                                          update.ToolID.Value.ToString(),
                                          string.Format("Compartment type {0} cannot be associated with tool", update.Type)));
                    }
                }
                if (update.Type.IsFlexHubCompartment())
                {
                    // Flex hub numbers must lie in 1 through 0x7F (127) inclusive, so 0 and 128
                    // are both rejected.
                    if (update.CompartmentNumber < 1 || 0x7F < update.CompartmentNumber)
                    {
                        errorList.Add(new ValidationError(
                                        update.ID,
                                        ToolControlSystem.Enums.ValidationErrorTypes.InvalidValue,
                                        ToolControlSystem.Enums.FieldTypes.CompartmentNumber,
                                        update.CompartmentNumber.ToString(),
                                        "Valid compartment numbers include 1 to 127"));
                    }
                }
                else
                {
                    //rotary tambour
                    if (validColumns == null) validColumns = GetRotaryTambourValidAddressDictionary();

                    (var stack, var column, var startRow, var height, _) = WcfCompartment.DecodeTambourAddress(update.CompartmentNumber);
                    // The dictionary maps a stack to its allowed columns, and validRows receives
                    // that column list. A stack outside 0 to 3 fails the lookup. For example,
                    // stack 0 column 5 fails because stack 0 only allows columns 1 to 3 and 10 to
                    // 15.
                    if (!validColumns.TryGetValue(stack, out var validRows) || !validRows.Contains(column))
                    {
                        errorList.Add(new ValidationError(
                                        update.ID,
                                        ToolControlSystem.Enums.ValidationErrorTypes.InvalidValue,
                                        ToolControlSystem.Enums.FieldTypes.CompartmentNumber,
                                        update.CompartmentNumber.ToString(),
                                        $"Stack {stack} col {column} invalid combination"));
                    }

                    // A bin must start at row 0 or later, be at least two rows tall and end by row
                    // 60. Start 56 with height 4 passes (56 + 4 = 60); start 57 with height 4
                    // fails.
                    if (startRow < 0 || height < 2 || startRow + height > 60)
                    {
                        errorList.Add(new ValidationError(
                                        update.ID,
                                        ToolControlSystem.Enums.ValidationErrorTypes.InvalidValue,
                                        ToolControlSystem.Enums.FieldTypes.CompartmentNumber,
                                        update.CompartmentNumber.ToString(),
                                        $"Invalid start {startRow} height {height} combination"));
                    }

                    // An extra-large bin is only allowed in stacks 1 to 3 and in column 1. A stack
                    // 0 XL bin, or one in column 2, gets this error in addition to any address
                    // errors above.
                    if (WcfCompartment.IsExtraLargeTambourBin(update.CompartmentNumber))
                    {
                        if (!RotaryTambourStackAddressSupportsExtraLargeBins(stack) || column != 1)
                        {
                            errorList.Add(new ValidationError(
                                            update.ID,
                                            ToolControlSystem.Enums.ValidationErrorTypes.InvalidValue,
                                            ToolControlSystem.Enums.FieldTypes.CompartmentNumber,
                                            update.CompartmentNumber.ToString(),
                                            $"Stack {stack} col {column} does not support XL size bin"));
                        }
                    }
                }
            }

            return errorList;
        }

        /// <summary>
        /// Gets lookup of valid column per stack for rotary tambour
        /// </summary>
        public static Dictionary<int, List<int>> GetRotaryTambourValidAddressDictionary()
        {
            // Builds a fresh dictionary on each call from the stack list, so one caller's changes
            // never reach another; with the shown stack list it has the four keys 0 to 3.
            var dict = new Dictionary<int, List<int>>();
            var validStackAddresses = GetValidStackAddressesForRotaryTambour();
            foreach (var stackAddress in validStackAddresses)
            {
                dict.Add(stackAddress, GetValidColumnsForRotaryTambourStackAddress(stackAddress));
            }
            return dict;
        }

        /// <summary>
        /// Gets list of valid tambour stack addresses
        /// </summary>
        public static List<int> GetValidStackAddressesForRotaryTambour()
        {
            return new List<int>() { 0, 1, 2, 3 };
        }

        /// <summary>
        /// Gets list of valid tambour columns for a given stack address
        /// </summary>
        public static List<int> GetValidColumnsForRotaryTambourStackAddress(int stackAddress)
        {
            // Stack 0 allows columns 1 to 3 and 10 to 15, skipping 4 to 9, and stacks 1 to 3 allow
            // 1 to 8. Any other stack throws ArgumentException, which
            // GetRotaryTambourValidAddressDictionary never triggers because it only passes 0 to 3.
            if (stackAddress == 0) return new List<int>() { 1, 2, 3, 10, 11, 12, 13, 14, 15 };
            if (stackAddress > 0 && stackAddress <= 3) return new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8 };
            throw new ArgumentException($"Stack address {stackAddress} is invalid");
        }

        /// <summary>
        /// Gets true if the rotary tambour stack address supports XL cabinets
        /// </summary>
        public static bool RotaryTambourStackAddressSupportsExtraLargeBins(int stackAddress) => stackAddress >= 1 && 3 >= stackAddress;
        
        /// <summary>
        /// Validate no overlap with allowance for the open extra large bins that
        /// consume both the front and back sides
        /// </summary>
        public static void ValidateRotaryTambourNoOverlap(List<WcfCompartment> bins, List<ValidationError> eList)
        {
            // Groups bins by the tambour device number taken from each compartment number and
            // checks each device separately. Each group is copied into a new list, so the
            // synthetic bins added per device never reach the caller's list.
            var binsByDevice = bins.GroupBy(b => WcfCompartment.GetTambourDeviceNumber(b.CompartmentNumber));
            foreach (var binsPerDevice in binsByDevice)
            {
                ValidateRotaryTambourNoOverlap(binsPerDevice.ToList(), eList, binsPerDevice.Key);
            }
        }

        //split out for reuse between through-portal and door satellites
        public static void ValidateRotaryTambourNoOverlap(List<WcfCompartment> bins, List<ValidationError> eList, int towerIndex)
        {
            //valid to have empty extra large drawers (which consume space behind service area)
            //so synthesize back side bins for those drawers
            var xlBinAddresses = bins.Where(b => WcfCompartment.IsExtraLargeTambourBin(b.CompartmentNumber)).ToList();
            // Each extra-large bin gets a synthetic copy at the back-side column with the same
            // stack, start row, height and device, so a back-side bin in those rows is reported as
            // an overlap.
            foreach (var xlBin in xlBinAddresses)
            {
                // XL_COLUMN_ADDRESS = 1
                var a = WcfCompartment.DecodeTambourAddress(xlBin.CompartmentNumber);
                a.CabinetColumnQuadAddress = XL_COLUMN_BACK_SIDE_ADDRESS;
                // Synthetic bins get -1 for their first two constructor arguments and are appended
                // to bins itself, so a direct caller of this overload finds them in its list
                // afterwards.
                bins.Add(new WcfCompartment(
                    -1,
                    -1,
                    default(ToolControlSystem.Wcf.CompartmentTypes),
                    WcfCompartment.EncodeTambourAddress(a.CabinetStackAddress, a.CabinetColumnQuadAddress, a.ShelfHeightAddress, a.BinHeightAddress, false, a.TambourDeviceNumber)));
            }

            // Invalid drawer protection drawer
            bins.Add(new WcfCompartment(
                -1,
                -1,
                ToolControlSystem.Wcf.CompartmentTypes.RotaryTambour_Inventory,
                //stack 0, column 3, row 0, height 4
                WcfCompartment.EncodeTambourAddress(0, 3, 0, 4, false, towerIndex)));

            // Decodes every bin, real and synthetic, and groups by stack and column only; the
            // device number is not part of the key, so this overload expects bins of one device.
            // The reserved bin at stack 0 column 3, rows 0 to 3, turns any real bin there starting
            // below row 4 into an overlap.
            var bincol = bins.Select(b => WcfCompartment.DecodeTambourAddress(b.CompartmentNumber))
                .GroupBy(col => (col.CabinetStackAddress, col.CabinetColumnQuadAddress));

            foreach (var colGrp in bincol)
            {
                // Sorting by start row means only neighbours need comparing. A bin at row 0 with
                // height 4 covers rows 0 to 3, so a next bin starting at row 3 is reported (0 + 4
                // > 3) while one starting at row 4 is not.
                var binsInCol = colGrp.OrderBy(c => c.ShelfHeightAddress).ToList();
                for (var i = 0; i < binsInCol.Count - 1; i++)
                {
                    // Adds one error per overlapping neighbour pair, with -1 as the ID and an
                    // empty value. The tower prefix appears only when towerIndex is above 0, so
                    // index 1 yields "T2 " and index 0 yields no prefix.
                    if ((binsInCol[i].ShelfHeightAddress + binsInCol[i].BinHeightAddress) > binsInCol[i + 1].ShelfHeightAddress)
                        eList.Add(new ValidationError(
                            -1,
                            ToolControlSystem.Enums.ValidationErrorTypes.Conflict,
                            ToolControlSystem.Enums.FieldTypes.CompartmentNumber,
                            string.Empty,
                            "Bin overlap in " + (towerIndex > 0 ? $"T{towerIndex + 1} " : string.Empty) + WcfCompartment.FormatTambourColumnLikeSticker(colGrp.Key.CabinetStackAddress, colGrp.Key.CabinetColumnQuadAddress)
                            ));
                }

            }
        }
    }
}
