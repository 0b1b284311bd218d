using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem
{
    public static class SerialNumberValidator
    {
        /// <summary>
        /// Keys are the two model characters at indexes 1 and 2 of a serial number, and they may
        /// contain letters, as in "9A" or "EA". Both the fragment check and the prefix builder read
        /// this table, so a new key is accepted by validation and may be picked for new prefixes.
        /// </summary>
        private static readonly Dictionary<string, DeviceInfo> ValidModelNumbers = new Dictionary<string, DeviceInfo>()
        {
            { "01", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_01, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.Gen1, 4, false) },
            { "02", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_02, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.Gen1, 6, false) },

            { "11", new DeviceInfo("L5ARC36xxx", GUIStrings.Model_11, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesOnly, DeviceInfo.HardwareVersionTypes.Gen2, 4, false) },
            { "12", new DeviceInfo("L5ARC54xxx", GUIStrings.Model_12, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesOnly, DeviceInfo.HardwareVersionTypes.Gen2, 6, false) },

            { "21", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_21, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.Gen2, 4, false) },
            { "22", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_22, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.Gen2, 6, false) },

            { "31", new DeviceInfo("L5ARC36xxx", GUIStrings.Model_31, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, DeviceInfo.HardwareVersionTypes.Gen3, 4, false) },
            { "32", new DeviceInfo("L5ARC54xxx", GUIStrings.Model_32, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, DeviceInfo.HardwareVersionTypes.Gen3, 6, false) },

            { "41", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_41, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen3, 4, false) },
            { "42", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_42, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen3, 6, false) },
            { "43", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_43, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen3, 0, false) },
            { "44", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_44, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen3, 0, false) },

            { "05", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_05, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.Hybrid_Gen1_Gen2, 4, false) },
            { "06", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_06, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.Hybrid_Gen1_Gen2, 6, false) },

            { "51", new DeviceInfo("L5ARC36xxx", GUIStrings.Model_51, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, DeviceInfo.HardwareVersionTypes.Gen3b, 4, false) },
            { "52", new DeviceInfo("L5ARC54xxx", GUIStrings.Model_52, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, DeviceInfo.HardwareVersionTypes.Gen3b, 6, false) },

            { "61", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_61, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen3b, 4, false) },
            { "62", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_62, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen3b, 6, false) },
            { "63", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_63, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen3b, 0, false) },
            { "64", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_64, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen3b, 0, false) },

            { "71", new DeviceInfo("L5ARC36xxx", GUIStrings.Model_71, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, DeviceInfo.HardwareVersionTypes.Gen4, 4, false) },
            { "72", new DeviceInfo("L5ARC54xxx", GUIStrings.Model_72, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, DeviceInfo.HardwareVersionTypes.Gen4, 6, false) },

            { "81", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_81, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen4, 4, false) },
            { "82", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_82, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen4, 6, false) },
            { "83", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_83, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen4, 0, false) },
            { "84", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_84, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.Gen4, 0, false) },

            { "91", new DeviceInfo("SimulatorToolbox36", "Toolbox Simulator 36", LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.NoHardware, 4, true) },
            { "92", new DeviceInfo("SimulatorToolbox54", "Toolbox Simulator 54", LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.NoHardware, 6, true) },
            { "93", new DeviceInfo("SimulatorRFIDCab", "RFID Cabinet Simulator", LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, DeviceInfo.HardwareVersionTypes.NoHardware, 0, true) },
            { "97", new DeviceInfo("SimulatorLockerHub", "Locker Hub Simulator", LocationTypes.LockerHub, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.NoHardware, 0, true) },
            { "98", new DeviceInfo("L5ATCPORTAL", "RFID Portal Emulator", LocationTypes.Portal, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.NoHardware, 0, true) },
            { "99", new DeviceInfo("ToolCrib", GUIStrings.ToolCrib, LocationTypes.ToolCrib, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.NoHardware, 0, false) },
            { "9A", new DeviceInfo("SimulatorNTC", "Keyless Entry Simulator", LocationTypes.KeylessEntry, BatteryControlConfig.Double_UPS_Only, DeviceInfo.HardwareVersionTypes.NoHardware, 0, true) },
            { "9B", new DeviceInfo("SimulatorRotaryTambour", "Rotary Tambour Simulator", LocationTypes.RotaryTambour, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.NoHardware, 0, true) },
            { "A7", new DeviceInfo("L5ATCFHxxxxx", "Locker Hub", LocationTypes.LockerHub, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.Dralanix, 0, false) },
            { "A8", new DeviceInfo("L5ATCPORTAL", GUIStrings.Model_A8, LocationTypes.Portal, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.Dralanix, 0, false) },

            { "AB", new DeviceInfo("L5ATCROTARY", "Rotary Tambour", LocationTypes.RotaryTambour, BatteryControlConfig.NoBatteriesOrUPS, DeviceInfo.HardwareVersionTypes.Dralanix, 0, false) },
            { "EA", new DeviceInfo("NTC", "Keyless Entry Toolbox", LocationTypes.KeylessEntry, BatteryControlConfig.Double_UPS_Only, DeviceInfo.HardwareVersionTypes.PiBoard, 0, false) }
        };

        private static readonly Dictionary<int, string> YearCodes = new Dictionary<int, string>()
        {
            { 2007, "A" }, { 2008, "B" }, { 2009, "C" }, { 2010, "D" }, { 2011, "E" }, { 2012, "F" },
            { 2013, "G" }, { 2014, "H" }, { 2015, "J" }, { 2016, "K" }, { 2017, "L" }, { 2018, "M" },
            { 2019, "N" }, { 2020, "P" }, { 2021, "Q" }, { 2022, "R" }, { 2023, "S" }, { 2024, "T" },
            { 2025, "U" }, { 2026, "V" }, { 2027, "W" }, { 2028, "X" }, { 2029, "Y" }, { 2030, "Z" }
        };

        // January - December
        private static readonly string[] MonthCodes = { "A", "B", "C", "D", "E", "F", "G", "H", "J", "K", "L", "M" };

        // Valid serial numbers contain 8 characters exactly
        public const int SERIAL_NUM_VALID_LENGTH = 8;

        /// <summary>
        /// This function takes a potential serial number string and validates each character with some
        /// business rules for each character in a serial number. Since this function is a fragment validator,
        /// we don't want to verify a serial number is 8 characters and we don't care about the whole serial
        /// number. To that end, we loop a certain number of character sets independently, the break out of
        /// the loop when finished instead of continuing to the next character and erroring. This loop 
        /// checks characters against our defined hardware serial number rules. If at any point our machine
        /// is not satisfied with a character, it returns false. If we make it through this function,
        /// the serial number "looks" right, however it could be that its an invalid serial number.
        /// No checks for the second stage are done at this function.
        /// </summary>
        public static bool IsValidSerialNumberFragment(string fragment, out string cleanFragment)
        {
            cleanFragment = null;

            // Parts stay null until their position is reached, so an unfinished fragment cleans to
            // a shorter string.
            char cleanLetter = '\0';
            string cleanMN = null;
            string cleanMC = null;
            string cleanYC = null;
            // Production digits are appended one at a time, so this starts empty, not null.
            string cleanPN = string.Empty;

            // Loop through each character
            for(int charIndex = 0; charIndex < fragment.Length; charIndex++)
            {
                // Each position has its own rule. A fragment is checked only as far as it goes, so
                // a short prefix can be valid.
                switch (charIndex)
                {
                    case 0:
                    {
                        // Start every serial number with a "Z" first character
                        if (!IsValidFirstChar(fragment[0], out cleanLetter))
                            return false;

                        break;
                    }
                    case 1:
                    {
                        // The first character of a model is within a sub group of type model number
                        // Ex. "5" is a substring of "56"
                        if (!IsValidFirstModelChar(fragment[charIndex]))
                            return false;

                        break;
                    }
                    case 2:
                    {
                        // Full 2 digit model could have been entered, so validate all 2 numbers together
                        if (!IsValidModelString(ExtractModelNumber(fragment), out cleanMN))
                            return false;

                        break;
                    }
                    case 3:
                    {
                        // Month of serial number production dates
                        if (!IsValidMonthCodeChar(fragment[charIndex], out cleanMC))
                            return false;

                        break;
                    }
                    case 4:
                    {
                        // Year of serial number production dates
                        if (!IsValidYearCodeChar(fragment[charIndex], out cleanYC))
                            return false;

                        break;
                    }
                    // Positions 5 to 7 each take any single digit. Their order or range is not
                    // checked here.
                    case 5: // Three different character positions
                    case 6:
                    case 7:
                    {
                        // The rest of the serial number digits are a simple integer between [0..9] ascending, incremented by one every time we make a new
                        // number with the same date code and model numbers, and start over at 0 if the date codes or model numbers change.
                        if (!IsValidProdChar(fragment[charIndex], out var cleanPC))
                            return false;
                        
                        // The digit is kept unchanged and appended in order.
                        cleanPN += cleanPC.ToString();

                        break;
                    }
                    // Anything past index 7 fails, so fragments are never longer than eight
                    // characters.
                    default:
                    {
                        // A fragment longer than a serial number is invalid.
                        return false;
                    }
                }
            }

            // Only parts that were reached get filled, and null strings concatenate as empty. The
            // model part is only stored at index 2, so "Z4" comes back as just "Z", while "Z43F"
            // comes back as "Z43F".
            cleanFragment = cleanLetter + cleanMN + cleanMC + cleanYC + cleanPN;

            return true;
        }

        /// <summary>
        /// Validates a serial number fragment without returning the cleaned fragment.
        /// </summary>
        public static bool IsValidSerialNumberFragment(string fragment)
        {
            string cleanFragment;
            // Call out version, throw away second return value.
            return IsValidSerialNumberFragment(fragment, out cleanFragment);
        }

        /// <summary>
        /// The length check comes first, so only complete eight-character numbers reach the
        /// fragment rules. The output is null whenever this returns false.
        /// </summary>
        public static bool IsValidSerialNumber(string serialNumber, out string validSerialNumber)
        {
            validSerialNumber = null;

            // Firstly there must always be exactly 8 characters
            if (serialNumber == null || serialNumber.Length != SERIAL_NUM_VALID_LENGTH)
                return false;

            // Then call the fragment (sub version) to validate the rest :)
            return IsValidSerialNumberFragment(serialNumber, out validSerialNumber);
        }

        public static bool IsValidSerialNumber(string serialNumber)
        {
            // Call out version, throw away second return value.
            return IsValidSerialNumber(serialNumber, out string validSerialNumber);
        }

        private static bool IsValidFirstChar(char letter, out char cleanFirstChar)
        {
            // Only an uppercase 'Z' is accepted. All comparisons in this class are case-sensitive,
            // so lowercase month or year letters are rejected as well.
            cleanFirstChar = 'Z';

            return letter.Equals(cleanFirstChar);
        }

        private static bool IsValidFirstModelChar(char modelChar)
        {
            // A single character passes if any key starts with it. For example, "9" matches "91"
            // through "9B", and "E" matches "EA".
            return ValidModelNumbers.Keys.Any((mn) =>
            {
                if(mn[0] == modelChar)
                    return true;

                return false;
            });
        }

        private static bool IsValidModelString(string model, out string cleanModelNumber)
        {
            // Returns the matching key itself, or null when there is no exact match.
            cleanModelNumber = ValidModelNumbers.Keys.FirstOrDefault((key) =>
            {
                return key == model;
            });

            return cleanModelNumber != null;
        }

        private static bool IsValidMonthCodeChar(char dc, out string cleanMonthCode)
        {
            // A single-letter match returns the code string, and null means the letter is not a
            // month code.
            cleanMonthCode = MonthCodes.FirstOrDefault((m) =>
            {
                return m == dc.ToString();
            });

            return cleanMonthCode != null;
        }

        private static bool IsValidYearCodeChar(char dc, out string cleanYearCode)
        {
            // Year letters are searched by value, so the year the letter stands for is not needed
            // here.
            cleanYearCode = YearCodes.Values.FirstOrDefault((y) =>
            {
                return y == dc.ToString();
            });

            return cleanYearCode != null;
        }
        private static bool IsValidProdChar(char pc, out char cleanProductChar)
        {
            // Toss out pc char and return one comparison, saving an
            // if statement + switch statement
            cleanProductChar = Enumerable.Range(0, 10)
                                    .Select((n) => n.ToString()[0]) // 0-9
                                    .FirstOrDefault((n) => n == pc);

            // FirstOrDefault yields the default char '\0' when nothing matches. The digit '0' is
            // the character '0', not '\0', so a zero digit still passes.
            return cleanProductChar != 0;
        } 

        // These functions assume the serial number has already been validated. They are only for extracting
        // parts of the serial number and should be called after validating.
        // Note that the character positions in the comments count from 1, not from 0
        private static string ExtractDateCode(string validSerialNumber)
        {
            // Characters 4 and 5
            // index begins at 3, for 2 characters beginning at index 3. Substring(index, length)
            return validSerialNumber.Substring(3, 2);
        }

        /// <summary>
        /// Also called on fragments that are at least three characters long, not only on full
        /// serial numbers.
        /// </summary>
        private static string ExtractModelNumber(string validSerialNumber)
        {
            // Characters 2 and 3
            // index begins at 1, for 2 characters beginning at index 1. Substring(index, length)
            return validSerialNumber.Substring(1, 2);
        }

        /// <summary>
        /// Needs at least eight characters and digits at positions 5 to 7, otherwise Substring or
        /// Parse throws.
        /// </summary>
        public static int ExtractProductNumber(string validSerialNumber)
        {
            // Characters 6 and 7 and 8
            // 3 character number for production number.
            return int.Parse(validSerialNumber.Substring(5, 3));
        }

        // This function assumes we have validated a serial number,
        // and throws an exception if we fail to validate it.
        public static DeviceInfo GetDeviceInfoFromSerialNumber(string serialNumber)
        {
            // After validation the model pair is known to be a key, so the indexer below cannot
            // miss.
            if(IsValidSerialNumber(serialNumber))
            {
                // test for products with a special date code.
                DeviceInfo specialCaseInfo = CheckForSpecialCaseSerialNumbers(serialNumber);
                // If a special case
                if(specialCaseInfo != null)
                    return specialCaseInfo;

                // *2.0.4* Parse model number from serial number
                string modelNumber = ExtractModelNumber(serialNumber);
                // *2.0.4* Select DeviceInfo object from validModelNumbers dictionary by modelNumber
                return ValidModelNumbers[modelNumber];
            }
            else
            {
                // A null, wrong-length or badly formed serial number all end here, not with a null
                // result.
                throw new ArgumentException("Invalid serial number");
            }
        }

        /// <summary>
        /// Identifies special date codes for some units.
        /// </summary>
        private static DeviceInfo CheckForSpecialCaseSerialNumbers(string serialNumber)
        {
            // Special Case. Because of an order for UPS's that use another standard modeling number, 
            // we have two instances where serial numbers like this show up.
            // Bandaid solution.
            if(ExtractDateCode(serialNumber) == "FJ") // June 2015
            {
                string model = ExtractModelNumber(serialNumber);
                // Three digits parse to a value from 0 to 999, and leading zeros are dropped, so
                // "007" is 7.
                int product = ExtractProductNumber(serialNumber);
                // Only products 2 to 12 with model "43", or 2 to 23 with model "44", are remapped.
                // Product numbers 0 and 1 keep their own model entry. For example, "Z43FJ005"
                // resolves to model "41" and "Z43FJ001" stays "43".
                if(model == "43" && product > 1 && product <= 12)
                {
                    // Toolbox 36 with x64 PC board
                    return ValidModelNumbers["41"];
                }
                else if(model == "44" && product > 1 && product <= 23)
                {
                    // Toolbox 54 with x64 PC board
                    return ValidModelNumbers["42"];
                }
            }

            // Null tells the caller to fall back to the normal model lookup.
            return null;
        }

        public static string GetSerialNumberPrefix(LocationTypes type, DateTime theDate)
        {
            // get model number from LocationTypes.
            string modelNumber = ValidModelNumbers.First((m) =>
            {
                return m.Value.Type == type;
            }).Key;

            // Get year code string from Year.
            YearCodes.TryGetValue(theDate.Year, out string yearCode);

            // The month is 1 to 12, so Month - 1 indexes MonthCodes 0 to 11. Years outside 2007 to
            // 2030 fall back to "A". For example, June 2015 gives month "F" and year "J", so the
            // prefix is "Z" + model + "FJ", five characters, and three production digits complete
            // a serial number.
            return "Z" + modelNumber + (MonthCodes[theDate.Month - 1]) + (yearCode == null ? "A" : yearCode);
        }
    }
}
