/*
 * Collects ZPL field commands for a label or receipt and sends them to a named printer as raw text
 * through RawPrinterHelper. Text and barcode rows are stacked downward from a running vertical
 * offset. SendCmdAndClearFields wraps the collected fields in one format and empties the list.
 * SetupReceiptPrePrint sends a separate label-length command sized from that offset.
 */
using System;
using System.Collections.Generic;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Printer
{
    public class ZplManager
    {
        private string mPrinterName;
        private List<string> mFields = new List<string>();
        int mXOffsetDots = 30;
        int mLineOffset;
        int mYOffsetDots = 150;
        int mTextHeight = 25;
        int mRowSpacing = 20;
        const int MIN_RECEIPT_HEIGHT_DOTS = 500;
        private const int MAX_CHARS_LINE = 50;
        private const int RECEIPT_BAR_CODE_HEIGHT_DOTS = 50;

        public ZplManager(string printerName)
        {
            mPrinterName = printerName;
            // Row placement starts at the 150-dot top margin.
            mLineOffset = mYOffsetDots;
        }

        public void AddText(int originX, int originY, int height, string theText)
        {
            AddField(originX, originY, $"^A0,{height}", theText);
        }

        public void AddLine(string theLine)
        {
            if (string.IsNullOrWhiteSpace(theLine))
            {
                AddLineInternal(string.Empty);
                return;
            }

            // Newlines become commas, and the ZPL prefix characters ^ and ~ become spaces so the
            // text cannot start a command. The result is split into lines of at most 50
            // characters, each placed on its own row.
            var lines = LineWrapper.WrapLines(theLine.Replace("\n", ", ").Replace('^', ' ').Replace('~', ' '), MAX_CHARS_LINE);
            foreach (var line in lines)
            {
                AddLineInternal(line);
            }
        }

        private void AddLineInternal(string theLine)
        {
            AddField(mXOffsetDots, mLineOffset, $"^A0,{mTextHeight}", theLine);
            // Each text row advances the offset by 25 + 20 = 45 dots; a barcode row advances it by
            // 50 + 20 = 70.
            mLineOffset += (mTextHeight + mRowSpacing);
        }

        public void AddBarCodeLine(string barCodeLine)
        {
            AddBarcode(mXOffsetDots, mLineOffset, RECEIPT_BAR_CODE_HEIGHT_DOTS, barCodeLine);
            mLineOffset += (RECEIPT_BAR_CODE_HEIGHT_DOTS + mRowSpacing);
        }

        public void SetupReceiptPrePrint()
        {
            // Adds the 150-dot margin below the last row, with a floor of 500 dots. After three
            // text lines the offset is 150 + 3 × 45 = 285, giving 435, so 500 is used.
            var receiptHeight = Math.Max(mLineOffset + mYOffsetDots, MIN_RECEIPT_HEIGHT_DOTS);

            string cmd =
                $"^XA" +
                $"^LL{receiptHeight}" +
                $"^XZ";

            RawPrinterHelper.SendStringToPrinter(mPrinterName, cmd);
        }

        public void AddBarcode(int originX, int originY, int height, string barcode)
        {
            AddField(originX, originY, $"^B3N,N,{height},Y,N", barcode);
        }

        private void AddField(int x, int y, string dataSpec, string data)
        {
            mFields.Add($"^FO{x},{y}{dataSpec}" +
                $"^FD{data}" +
                "^FS");
        }

        public bool SendCmdAndClearFields()
        {
            int loadParms = 0;
            int location = 9; // spot to start
            int angle = 0;
            int charsLastEntry = 0;
            int charsThisEntry = 400; // max 800
            string cmd =

            $"^XA" +
            $"^KV{loadParms},{location},{angle},{charsLastEntry},{charsThisEntry}" +

            string.Join(string.Empty, mFields) +
            "^CN1" + // notify if job fails to print
            "^PN0" + // endless print job
            "^XZ";

            bool bUpdateSuccessful = RawPrinterHelper.SendStringToPrinter(mPrinterName, cmd);
            // The field list is cleared whether or not the send succeeded; mLineOffset is not
            // reset, so later rows continue below earlier ones.
            mFields.Clear();
            return bUpdateSuccessful;
        }
    }
}
