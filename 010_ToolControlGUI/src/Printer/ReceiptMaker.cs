/*
 * Builds and prints ZPL receipts. PrintReceipt picks the first receipt printer that supports ZPL
 * unless a printer name is given, writes the header lines into a ZplManager and lets the caller's
 * callback add the body. It then finalizes and sends the receipt and plays a completion sound.
 * PrintToolDetailsReceipt supplies a body callback that lists regular tools before personal ones,
 * and LineWrapper separately splits text at spaces into lines of a requested width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Database.DisplayClasses;
using ToolControlSystem.LocalizedText;
using GuiShared;
using static GuiShared.Events;
using GuiShared.Printers;

namespace ToolControlGUI.Printer
{
	public static class LineWrapper
	{
		/// <summary>
		/// Greedy word wrap on single spaces that yields lines lazily and never breaks a word, so
		/// one word longer than maxCharsLine comes out whole and overlong.
		/// </summary>
		public static IEnumerable<string> WrapLines(string target, int maxCharsLine) 
        {
			if (target.Length <= maxCharsLine) 
            {
				yield return target;
				yield break;
			}

			var split = target.Split(' ');
			if (split.Length == 1)
            {
                yield return target; //as it is

                yield break;
			}

			var line = new System.Text.StringBuilder(split[0]);

			foreach (var word in split.Skip(1)) 
            {
				// The +1 counts the space about to be appended; e.g. line "ab cd" (5 chars) with
				// word "ef" and max 5 gives 5+2+1=8 > 5, so "ab cd" is emitted before ef is added.
				if ((line.Length + word.Length + 1) > maxCharsLine) 
                {
					yield return line.ToString();
					line.Clear();
				}

				line.Append(' ');
				line.Append(word);
			}

			yield return line.ToString();
		}
	}

    /// <summary>
    /// Static helper that prints ZPL receipts, usable for tool details
    /// as well as tool operations portal receipts.
    /// </summary>
    public static class ReceiptMaker
	{
        /// <summary>
        /// Returns false with a null printerName when no configured printer is both a receipt type
        /// and ZPL-capable; a blank name also counts as unsupported.
        /// </summary>
        public static bool IsPrintSupported(List<PrinterConfig> printers, out string printerName)
        {
            printerName = GetPrinterName(printers);
            return string.IsNullOrWhiteSpace(printerName) == false;
        }

        private static string GetPrinterName(List<PrinterConfig> printers)
        {
            return printers.FirstOrDefault(p => p.Type.IsReceipt() && p.Type.SupportsZpl())?.Name;
        }

        public static void PrintReceipt(IDisplayManagerInfo info, IEnumerable<string> headerLines, Action<ZplManager> createReceiptBody, string printerNameOverride = null)
        {
            // The work is wrapped by ErrorHandlerFactory.Get for the PrintReceiptEntry location
            // and invoked at once, so the exceptions thrown inside pass through that wrapper.
            info.ErrorHandlerFactory.Get(() =>
            {
                var printerName = printerNameOverride;
                // Any non-null override, even an empty string, skips the printer lookup; only null
                // triggers it.
                if (printerName == null && !IsPrintSupported(info.Printers, out printerName))
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.ReceiptPrinterNotFound, ConditionLocations.PrintReceiptEntry, null), null);
                }

                var zpl = new ZplManager(printerName);
                foreach (var line in headerLines)
                {
                    zpl.AddLine(line);
                }

                // Order matters: headers first, then the caller's body, then finalization and
                // sending.
                createReceiptBody(zpl);

                //ZPL finalization         
                zpl.SetupReceiptPrePrint();

                //send command
                var printReceiptSuccess = zpl.SendCmdAndClearFields();

                //inform of problem
                if (!printReceiptSuccess)
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.PrintReceiptZplFailure, ConditionLocations.PrintReceiptEntry, null), null);
                }

                // The completion sound is published only after the send reports success.
                info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PrintingCompletePleaseTakeReceipts, null, default(SoundInfo.PlayOptions)));
            }, ConditionLocations.PrintReceiptEntry).Invoke();
        }

        public static void PrintToolDetailsReceipt(IDisplayManagerInfo info, IEnumerable<string> headerLines, IEnumerable<IToolDisplay> items)
        {
            PrintReceipt(info, headerLines, mgr =>
            {
                // Each tool gets a blank separator line and a "primary data, description" line;
                // drop-off tools also add their status text when not blank and an eight-digit
                // zero-padded barcode of InProcessId, e.g. 1234 becomes 00001234.
                void aux(IToolDisplay item)
                {
                    mgr.AddLine(string.Empty);
                    mgr.AddLine(item.PrimaryGridData + ",  " + item.ToolDescriptionString);

                    if (item is IDropOffToolDisplay ddetail)
                    {
                        var statusChange = ddetail.StatusChangesString;
                        if (string.IsNullOrWhiteSpace(statusChange) == false)
                        {
                            mgr.AddLine(statusChange);
                        }

                        if (ddetail.InProcessId.HasValue) //this would have been kind of redundant for issued tools as Receipt No is displayed twice!
                        {
                            mgr.AddBarCodeLine($"{ddetail.InProcessId.Value:D8}");
                        }
                    }
                }

                foreach (var item in items.Where(i => !i.IsPersonalTool).ToList())
                {
                    aux(item);
                }

                // Personal tools come last under a localized count line such as "PersonalTool: 2";
                // nothing is added when there are none.
                var personal = items.Where(i => i.IsPersonalTool).ToList();
                if (personal.Count > 0)
                {
                    mgr.AddLine(string.Empty);
                    mgr.AddLine($"{GUIStrings.PersonalTool}: {personal.Count}");
                    foreach (var item in personal)
                    {
                        aux(item);
                    }
                }
            });
        }
    }
}
