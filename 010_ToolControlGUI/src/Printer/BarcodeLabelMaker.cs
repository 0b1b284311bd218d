/*
 * Prints barcode labels on the first configured printer that is both a label printer and
 * ZPL-capable, and runs the dialogs that decide what each label's header shows. HandleUserPrompts
 * chains two steps through callbacks. SelectAndGetToolHeaderField first resolves one header value
 * per tool, either directly or through a selection dialog. HandleDuplicateTags then may ask
 * whether tools sharing a tag get one label each or one per tag, before the caller's callback gets
 * the final list. Print checks the printer and barcode lengths, then sends one ZPL command per
 * label. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.Printers;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Printer
{
    public static class BarcodeLabelMaker
    {
        /// <summary>
        /// Print checks every barcode against this limit before any label is sent, so a single
        /// 10-character barcode rejects the whole batch.
        /// </summary>
        public const int MAX_BARCODE_CHARACTER_LENGTH = 9;

        public static bool IsPrintSupported(List<PrinterConfig> printers) => IsPrintSupported(printers, out _);

        /// <summary>
        /// The printer name is null when nothing matches, and support requires a non-blank name, so
        /// a matching printer with an empty name still counts as unsupported.
        /// </summary>
        public static bool IsPrintSupported(List<PrinterConfig> printers, out string printerName)
        {
            printerName = GetPrinterName(printers);

            return !string.IsNullOrWhiteSpace(printerName);
        }

        private static string GetPrinterName(List<PrinterConfig> printers)
            => printers.FirstOrDefault(p => SupportedPrinterTypesHelpers.IsLabel(p.Type) && SupportedPrinterTypesHelpers.SupportsZpl(p.Type))?.Name;

        /// <summary>
        /// Prefixes the data with a localized abbreviation for the field type. For example,
        /// PartNumber with "A12" gives the part-number abbreviation followed by ": A12". A null
        /// type, which user-defined fields use, passes the data through unchanged, and any other
        /// field type throws.
        /// </summary>
        private static string FormatHeader(FieldTypes? headerType, string headerData)
        {
            if (headerData is null) return null;

            return headerType switch
            {
                FieldTypes.CustomerId => $"{GUIStrings.CustomerIdAbbreviation}: {headerData}",
                FieldTypes.PartNumber => $"{GUIStrings.PartNumberAbbreviation}: {headerData}",
                FieldTypes.SerialNumber => $"{GUIStrings.SerialNumberAbbreviation}: {headerData}",
                FieldTypes.Id => $"{GUIStrings.IdentificationAbbreviation}: {headerData}",
                null => headerData,
                _ => throw new NotSupportedException(headerType.ToString())
            };
        }

        /// <summary>
        /// Single-label form: the barcode and its header data become one tuple, so the list
        /// overload does all the work.
        /// </summary>
        public static void Print(IDisplayManagerInfo info, string barcode, FieldTypes? headerType = null, string headerData = null)
        {
            Print(info, new List<(string, string)>
            {
                (barcode, headerData)
            }, headerType);
        }

        public static void Print(IDisplayManagerInfo info, List<(string barcode, string headerText)> labelData, FieldTypes? headerType = null)
        {
            // The printer lookup, the validation and every send run inside the delegate given to
            // info.ErrorHandlerFactory, with SetPrinterScreenVM as the location.
            info.ErrorHandlerFactory.Invoke(() =>
            {
                if (!IsPrintSupported(info.Printers, out var printerName))
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.ZebraPrinterNotFound, ConditionLocations.SetPrinterScreenVM));
                }

                if (labelData.Any(ld => ld.barcode.Length > MAX_BARCODE_CHARACTER_LENGTH))
                {
                    throw new ToolControlValidationException(ConditionLocations.SetPrinterScreenVM, new List<ValidationError>
                    {
                        new ValidationError(-1, ValidationErrorTypes.Error, FieldTypes.Error, labelData[0].barcode, $"Barcode(s) too long to print (Max = {MAX_BARCODE_CHARACTER_LENGTH}) ")
                    });
                }

                // One ZplManager is reused for all labels, and its fields are cleared after each
                // send so every label holds only its own text and barcode.
                ZplManager zplManager = new ZplManager(printerName);

                foreach ((string barcode, string headerData) in labelData)
                {
                    // The header is added only when its data is non-blank, so labels without
                    // header data carry just the barcode.
                    if (!string.IsNullOrWhiteSpace(headerData))
                    {
                        zplManager.AddText(25, 25, 32, FormatHeader(headerType, headerData));
                    }

                    zplManager.AddBarcode(25, 75, 100, barcode);

                    // A failed send throws, so labels before it are already printed and later ones
                    // are never attempted.
                    if (!zplManager.SendCmdAndClearFields())
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.LabelPrintFailed, ConditionLocations.SetPrinterScreenVM));
                    }
                }
            }, ConditionLocations.SetPrinterScreenVM);
        }

        /// <summary>
        /// The caller's callback gets the chosen field type (null for user-defined fields) and the
        /// label list, and runs under ExceptionCatchAndLog. cancelledCallback is passed to both
        /// dialogs, so cancelling either one ends the chain.
        /// </summary>
        public static void HandleUserPrompts(IDisplayManagerInfo info, List<(WcfTool tool, WcfMasterTool masterTool)> tools, string[] userDefinedFieldTitles, Action<FieldTypes?, List<(WcfTool tool, WcfMasterTool masterTool, string headerData)>> callback, Action cancelledCallback = null)
        {
            SelectAndGetToolHeaderField(info, tools, userDefinedFieldTitles, (fieldType, labelData) =>
            {
                HandleDuplicateTags(info, labelData, labelsToPrint =>
                {
                    BaseExceptionHelper.ExceptionCatchAndLog(() =>
                    {
                        callback(fieldType, labelsToPrint);
                    });

                }, cancelledCallback);
            }, cancelledCallback);
        }

        private static void SelectAndGetToolHeaderField(IDisplayManagerInfo info, List<(WcfTool tool, WcfMasterTool masterTool)> tools, string[] userDefinedFieldTitles, Action<FieldTypes?, List<(WcfTool tool, WcfMasterTool masterTool, string headerData)>> callback, Action cancelledCallback = null)
        {
            // tools without a tag always use the part number as header
            if (tools.Any(t => t.Item1.Tag == null))
            {
                getToolHeaderField(FieldTypes.PartNumber);

                return;
            }

            List<ScreenObjectSelectorDisplay> getDisplays()
            {
                List<ScreenObjectSelectorDisplay> displays = new List<ScreenObjectSelectorDisplay>
                {
                    new ScreenObjectSelectorDisplay(new NameId(-1, GUIStrings.ToolID), _ => getToolHeaderField(FieldTypes.Id), info),
                    new ScreenObjectSelectorDisplay(new NameId(-1, GUIStrings.PartNumber), _ => getToolHeaderField(FieldTypes.PartNumber), info)
                };

                // Customer ID and serial number are offered only when every tool has a value for
                // them, so no label ends up with an empty header.
                if (tools.All(t => t.Item1.CustomerID != null))
                {
                    displays.Add(new ScreenObjectSelectorDisplay(new NameId(-1, GUIStrings.CustomerId), _ => getToolHeaderField(FieldTypes.CustomerId), info));
                }

                if (tools.All(t => t.Item1.SerialNumber != null))
                {
                    displays.Add(new ScreenObjectSelectorDisplay(new NameId(-1, GUIStrings.SerialNumber), _ => getToolHeaderField(FieldTypes.SerialNumber), info));
                }

                // userDefinedFieldTitles needs at least two entries. A user field is offered when
                // its title is set and every tool has a value, and it reports a null field type,
                // so the raw value prints without an abbreviation.
                if (userDefinedFieldTitles[0] is var udf1 && udf1 != null && tools.All(t => t.Item1.User01 != null))
                {
                    displays.Add(new ScreenObjectSelectorDisplay(new NameId(-1, udf1), _ => sendToolHeaderData((tool, masterTool) => tool.User01), info));
                }

                if (userDefinedFieldTitles[1] is var udf2 && udf2 != null && tools.All(t => t.Item1.User02 != null))
                {
                    displays.Add(new ScreenObjectSelectorDisplay(new NameId(-1, udf2), _ => sendToolHeaderData((tool, masterTool) => tool.User02), info));
                }

                return displays;
            }

            // Id and the tool-level fields are read from the tool, while the part number comes
            // from the master tool.
            void getToolHeaderField(FieldTypes headerType)
            {
                // converts a field type to a data getter for that tool prop
                string getFieldData(WcfTool tool, WcfMasterTool masterTool, FieldTypes fieldType)
                {
                    switch (fieldType)
                    {
                        case FieldTypes.Id:
                            return tool.ID.ToString();
                        case FieldTypes.PartNumber:
                            return masterTool.PartNumber;
                        case FieldTypes.CustomerId:
                            return tool.CustomerID;
                        case FieldTypes.SerialNumber:
                            return tool.SerialNumber;
                        default:
                            // Only Id, PartNumber, CustomerId and SerialNumber reach here from the
                            // options above.
                            throw new NotImplementedException(fieldType.ToString());
                    }
                }

                sendToolHeaderData((t, mt) => getFieldData(t, mt, headerType), headerType);
            }

            // Calls the getter once per tool, keeping the input order, and hands the whole list to
            // the callback in one call.
            void sendToolHeaderData(Func<WcfTool, WcfMasterTool, string> headerDataGetter, FieldTypes? fieldType = null)
            {
                callback(fieldType,
                    tools.Select(t => (t.Item1, t.Item2, headerDataGetter(t.Item1, t.Item2))).ToList());
            }

            // Reached only when every tool has a tag. Each option in the dialog continues the
            // chain through getToolHeaderField or sendToolHeaderData.
            new DialogMultiButtonVM(info, $"{GUIStrings.Select}: {GUIStrings.Header}", getDisplays(), true, cancelledCallback).Launch();
        }

        private static void HandleDuplicateTags(IDisplayManagerInfo info, List<(WcfTool tool, WcfMasterTool masterTool, string headerData)> labelData, Action<List<(WcfTool tool, WcfMasterTool masterTool, string headerData)>> callback, Action cancelledCallback = null)
        {
            // Groups the labels by the tag that GetTag returns for each tool and master tool pair.
            List<IGrouping<string, (WcfTool tool, WcfMasterTool masterTool, string headerData)>> distinctTags = labelData.GroupBy(ld => ld.tool.GetTag(ld.masterTool)).ToList();
            
            // The counts differ only when some tag repeats. For example, tags A, A, B, C, C make
            // three groups: the user can print all five labels, or three, keeping the first tool
            // of each group.
            if (distinctTags.Count != labelData.Count)
            {
                new DialogMultiButtonVM(
                    info,
                    GUIStrings.PrintDuplicateToolTagPrompt,
                    new List<ScreenObjectSelectorDisplay>
                    {
                        new ScreenObjectSelectorDisplay($"{GUIStrings.PrintMultipleIdenticalLabels}\n{GUIStrings.LabelCount} = {labelData.Count}", () => callback(labelData), info),
                        new ScreenObjectSelectorDisplay($"{GUIStrings.PrintEachLabelOnce}\n{GUIStrings.LabelCount} = {distinctTags.Count}", () => callback(distinctTags.Select(dt => dt.First()).ToList()), info),
                        new ScreenObjectSelectorDisplay(GUIStrings.Cancel, cancelledCallback, info)
                    }).Launch();
            }
            else
            {
                // Every tag is distinct, so the list goes straight on without a prompt.
                callback(labelData);
            }
        }
    }
}
