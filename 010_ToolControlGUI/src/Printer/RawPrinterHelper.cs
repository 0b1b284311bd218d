using System;
using System.Runtime.InteropServices;

namespace ToolControlGUI.Printer
{
    /// <summary>
    /// Sends raw, already formatted printer command text straight to a Windows print queue,
    /// bypassing the printer driver.
    /// </summary>
    public class RawPrinterHelper
    {
        // Structure and API declarions:
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DOCINFOA
        {
            /// <summary>
            /// The "A" entry points expect ANSI strings, so each field is marshalled as LPStr
            /// despite the Unicode CharSet.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;

            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;

            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        #region Wrapper functions

        // SendBytesToPrinter()
        // When the function is given a printer name and an unmanaged array
        // of bytes, the function sends those bytes to the print queue.
        // Returns true on success, false on failure.
        // @szPrinterName: name of the queue
        // @pBytes: an unmanaged array of data to be printed
        // @dwCount: size of the data array
        public static bool SendBytesToPrinter(string szPrinterName, IntPtr pBytes, int dwCount)
        {
            Int32 dwError = 0, dwWritten = 0;
            IntPtr hPrinter = new IntPtr(0);
            DOCINFOA di = new DOCINFOA();
            bool bSuccess = false; // Assume failure unless you specifically succeed.

            // The RAW data type tells the spooler to pass the bytes through unchanged.
            di.pDocName = "RAW Document";
            di.pDataType = "RAW";

            // Open the printer.
            if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                // Start a doc.
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    // Start a page.
                    if (StartPagePrinter(hPrinter))
                    {
                        // Write your bytes.
                        bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        // The page and the document are always closed once opened, even when the
                        // write fails, so the job is not left open in the queue.
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }
            // If you did not succeed, GetLastError may give more information
            // about why not.
            if (bSuccess == false)
            {
                // Only the last failing call sets this code. It is read here but never returned to
                // the caller.
                dwError = Marshal.GetLastWin32Error();
            }
            return bSuccess;
        }

        // SendStringToPrinter()
        // When the function is given a string and a printer name,
        // the function sends the string to the printer as raw bytes.
        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            // dwCount is the character count. It equals the byte count only when every character
            // maps to one ANSI byte.
            IntPtr pBytes;
            Int32 dwCount;
            // How many characters are in the string?
            dwCount = szString.Length;
            // Assume that the printer is expecting ANSI text, then convert
            // the string to ANSI text.
            pBytes = Marshal.StringToCoTaskMemAnsi(szString);
            bool ret;
            try
            {
                // Send the converted ANSI string to the printer.
                ret = SendBytesToPrinter(szPrinterName, pBytes, dwCount);
            }
            finally
            {
                // StringToCoTaskMemAnsi allocates unmanaged memory, which must be freed here even
                // if sending throws.
                Marshal.FreeCoTaskMem(pBytes);
            }
            return ret;
        }
        #endregion Wrapper functions

        #region P/Invoke declarations

        /// <summary>
        /// Calls OpenPrinterA, so the printer name is marshalled as an ANSI string.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        #endregion
    }
}
