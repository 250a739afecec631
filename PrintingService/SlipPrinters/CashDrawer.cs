/*
 * Sends a fixed five-byte sequence to a named Windows printer as a raw spooler job, through
 * P/Invoke calls into winspool.drv. OpenCashDrawer parses the bytes from a comma-separated literal
 * and copies them into unmanaged memory. It then drives the spooler in a strict order: open
 * printer, start document, start page, write, end page, end document, close. Any exception closes
 * the handle and turns into a false result. getDefaultPrinter reads the system default printer
 * name from PrinterSettings.
 */
using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace PrintingService.SlipPrinters
{
    public class CashDrawer
    {
        // Structure and API declarions:
        public struct DOCINFO
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pDataType;
        }
        #region P/Invokes

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern long OpenPrinter(string pPrinterName, ref IntPtr phPrinter, int pDefault);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern long StartDocPrinter(IntPtr hPrinter, Int32 Level, ref DOCINFO pDocInfo);

        [DllImport("winspool.drv", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern long WritePrinter(IntPtr hPrinter, string data, int buf, ref int pcWritten);

        /// <summary>
        /// OpenCashDrawer uses this overload, which takes a pointer to a byte buffer. SetLastError
        /// lets a caller read the Win32 error after a failed write.
        /// </summary>
        [DllImport("winspool.drv", CallingConvention = CallingConvention.StdCall, ExactSpelling = true, SetLastError = true)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern long StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern long EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern long EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern long ClosePrinter(IntPtr hPrinter);

        #endregion

        /// <summary>
        /// Returns false when the printer name is null or empty, or when any step throws. Otherwise
        /// it returns true once the spooler sequence has run.
        /// </summary>
        public static bool OpenCashDrawer(string pPrinterName) 
        {
            bool blnOpenCashDrawer = true;

            IntPtr hPrinter = new IntPtr(0);

            try 
            {
                // Splitting gives five strings, some with a leading space, which Byte.Parse
                // accepts. A value outside 0–255 would throw and end in the catch with false.
                string[] str = "27, 112, 48, 25, 250".Split(new char[] { ',' });
                byte[] data = new byte[str.Length];

                for (int i = 0; i < str.Length; i++)
                {
                    data[i] = (byte)Byte.Parse(str[i]);
                }

                if (data == null || data.Length == 0)
                {
                    return false;
                }

                IntPtr pBytes = new IntPtr(0);

                // The buffer size comes from str.Length, which equals data.Length because each
                // parsed value takes exactly one byte.
                pBytes = Marshal.AllocCoTaskMem(str.Length);

                // WritePrinter's pointer overload needs the bytes in unmanaged memory, so the
                // managed array is copied into the co-task buffer.
                Marshal.Copy(data, 0, (IntPtr)(pBytes), str.Length);
                Int32 dwWritten = 0;

                DOCINFO DocInfo = new DOCINFO();
                DocInfo.pDocName = "";
                // The "RAW" data type makes the spooler pass the bytes to the device unchanged
                // instead of rendering them.
                DocInfo.pDataType = "RAW";

                string printerName = "";

                // An empty name returns false before any spooler handle is opened.
                if (string.IsNullOrEmpty(pPrinterName))
                {
                    //No need to print
                    return false;
                }
                else
                {
                    printerName = pPrinterName;
                }

                // Passing 0 for pDefault supplies no default settings, and the handle is written
                // into hPrinter.
                OpenPrinter(string.IsNullOrEmpty(printerName) ? getDefaultPrinter().Normalize() : printerName, ref hPrinter, 0);
                // Level 1 tells the spooler that DocInfo uses the level-1 document info layout.
                StartDocPrinter(hPrinter, 1, ref DocInfo);
                StartPagePrinter(hPrinter);
                WritePrinter(hPrinter, pBytes, data.Length, out dwWritten);
                EndPagePrinter(hPrinter);
                EndDocPrinter(hPrinter);
                ClosePrinter(hPrinter);

                // The unmanaged buffer is released only after the printer handle is closed and the
                // write is done.
                Marshal.FreeCoTaskMem(pBytes);

            } 
            catch 
            {
                // If the failure happened before OpenPrinter ran, hPrinter still holds the zero
                // pointer it started with.
                ClosePrinter(hPrinter);
                return false;
            }
            return blnOpenCashDrawer;
        }

        private static string getDefaultPrinter()
        {
            // A new PrinterSettings starts out with the system default printer's name.
            PrinterSettings ps = new PrinterSettings();
            return ps.PrinterName;
        }
    }
}
