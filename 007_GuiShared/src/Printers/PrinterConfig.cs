/*
 * Stores a printer's name and type for XML serialisation and maps printer types onto device
 * parameters and capabilities. PrinterConfig writes the type as an integer through TypeInt. The
 * extension methods switch on SupportedPrinterTypes to decide which device parameter slot a
 * printer fills, which location type may use it and which rendering it supports. Every switch
 * covers Label_Zebra, Receipt_Zebra and Receipt_Generic and throws NotImplementedException for any
 * other value, so a new type has to be added to each method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.Printers
{
    [Serializable]
    public class PrinterConfig
    {
        public string Name { get; set; }
        /// <summary>
        /// This is the value XmlSerializer writes and reads in place of Type. The setter casts
        /// without a range check, so an unknown number is stored and only fails later in the
        /// helpers below.
        /// </summary>
        public int TypeInt
        {
            get => (int)Type;
            set => Type = (SupportedPrinterTypes)value;
        }

        /// <summary>
        /// Excluded from XML so the type is written once, as TypeInt.
        /// </summary>
        [XmlIgnore]
        public SupportedPrinterTypes Type { get; set; }
    }

    [SuppressMessage("ReSharper", "ConvertSwitchStatementToSwitchExpression")]
    public static class SupportedPrinterTypesHelpers
    {
        /// <summary>
        /// Applies each config in list order. Both receipt types share one slot, so a later receipt
        /// printer overwrites an earlier one. An unknown type throws after the earlier entries have
        /// already been applied.
        /// </summary>
        public static void UpdatePrinters(this WcfDeviceParameters parameters, List<PrinterConfig> printers)
        {
            printers.ForEach(p =>
            {
                parameters.UpdatePrinter(p.Name, p.Type);
            });
        }
        public static void UpdatePrinter(this WcfDeviceParameters parameters, string name, SupportedPrinterTypes type)
        {
            // The NameId carries the enum's integer value as its id, together with the printer
            // name.
            var newPi = new NameId((int)type, name);
            switch (type)
            {
                case SupportedPrinterTypes.Label_Zebra:
                    parameters.PrinterLabel = newPi;
                    break;

                case SupportedPrinterTypes.Receipt_Zebra:
                case SupportedPrinterTypes.Receipt_Generic:
                    parameters.PrinterReceipt = newPi;
                    break;

                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Goes through IsLabel and then IsReceipt; for an unknown type IsLabel throws first, so
        /// the final else is reached only if both return false.
        /// </summary>
        public static ParameterNamesDevice GetParameterNamesDevice(this SupportedPrinterTypes type)
        {
            if (type.IsLabel())
            {
                return ParameterNamesDevice.PrinterLabel;
            }
            else if (type.IsReceipt())
            {
                return ParameterNamesDevice.PrinterReceipt;
            }
            else
            {
                throw new NotImplementedException(type.ToString());
            }
        }

        public static bool IsLabel(this SupportedPrinterTypes type)
        {
            switch (type)
            {
                case SupportedPrinterTypes.Label_Zebra:
                    return true;

                case SupportedPrinterTypes.Receipt_Zebra:
                case SupportedPrinterTypes.Receipt_Generic:
                    return false;

                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        public static bool IsReceipt(this SupportedPrinterTypes type)
        {
            switch (type)
            {
                case SupportedPrinterTypes.Receipt_Zebra:
                case SupportedPrinterTypes.Receipt_Generic:
                    return true;

                case SupportedPrinterTypes.Label_Zebra:
                    return false;

                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Each printer type is allowed at exactly one location type. For example, Receipt_Generic
        /// is supported only at RfidCabinet.
        /// </summary>
        public static bool IsSupported(this SupportedPrinterTypes type, LocationTypes locType)
        {
            List<LocationTypes> ret;
            switch (type)
            {
                case SupportedPrinterTypes.Label_Zebra:
                    ret = new List<LocationTypes>
                    {
                        LocationTypes.ToolCrib,
                    };
                    break;

                case SupportedPrinterTypes.Receipt_Zebra:
                    ret = new List<LocationTypes>
                    {
                        LocationTypes.LockerHub,
                    };
                    break;

                case SupportedPrinterTypes.Receipt_Generic:
                    ret = new List<LocationTypes>
                    {
                        LocationTypes.RfidCabinet,
                    };
                    break;

                default:
                    throw new NotImplementedException(type.ToString());
            }
            // Example: Receipt_Zebra with LocationTypes.ToolCrib builds the list {LockerHub}, so
            // the result is false.
            return ret.Contains(locType);
        }

        /// <summary>
        /// For the three known types this is the inverse of SupportsSystemDrawing: the two Zebra
        /// types take ZPL and Receipt_Generic does not.
        /// </summary>
        public static bool SupportsZpl(this SupportedPrinterTypes type)
        {
            switch (type)
            {
                case SupportedPrinterTypes.Label_Zebra:
                case SupportedPrinterTypes.Receipt_Zebra:
                    return true;

                case SupportedPrinterTypes.Receipt_Generic:
                    return false;

                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        public static bool SupportsSystemDrawing(this SupportedPrinterTypes type)
        {
            switch (type)
            {
                case SupportedPrinterTypes.Receipt_Generic:
                    return true;

                case SupportedPrinterTypes.Label_Zebra:
                case SupportedPrinterTypes.Receipt_Zebra:
                    return false;

                default:
                    throw new NotImplementedException(type.ToString());
            }
        }
    }
}
