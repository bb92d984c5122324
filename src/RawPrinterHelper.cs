/*
 * Reads the whole file, copies its bytes into unmanaged memory and hands them to the Windows
 * spooler through winspool.drv's ANSI entry points: open the queue, start a document and a page,
 * write, then end the page and the document. A page or document that was started is always ended,
 * even after a failed write. The buffer and printer handle are released in a finally block once
 * the queue is open.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MDFPatchPrint
{
    /// <summary>
    /// Sends a file's bytes unchanged to a print queue as one RAW job, through the spooler.
    /// </summary>
    public class RawPrinterHelper
    {
        /// <summary>
        /// The sequential ANSI layout must match the DOC_INFO_1A structure that StartDocPrinterA
        /// reads at level 1, so the three fields must keep this order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", CharSet = CharSet.Ansi, SetLastError = true)]
        static extern bool OpenPrinter(string printerName, out IntPtr hPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", CharSet = CharSet.Ansi, SetLastError = true)]
        static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFOA docInfo);

        [DllImport("winspool.drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
        static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
        static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
        static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "WritePrinter", SetLastError = true)]
        static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int count, out int written);

        /// <summary>
        /// False when the file can't be read or any spooler call fails.
        /// </summary>
        public static bool SendFileToPrinter(string printerName, string docName, string fileName)
        {
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(fileName);
            }
            catch (Exception)
            {
                return false;
            }

            IntPtr hPrinter;
            if (!OpenPrinter(printerName, out hPrinter, IntPtr.Zero))
            {
                return false;
            }

            var success = false;
            var pBytes = Marshal.AllocCoTaskMem(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, pBytes, bytes.Length);
                // The RAW datatype makes the spooler pass the bytes through unconverted, and a
                // null pOutputFile sends the job to the printer rather than to a file.
                var docInfo = new DOCINFOA() { pDocName = docName, pDataType = "RAW" };
                if (StartDocPrinter(hPrinter, 1, docInfo))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        int written;
                        // A short write counts as failure: writing 5 of 7 bytes leaves success
                        // false.
                        success = WritePrinter(hPrinter, pBytes, bytes.Length, out written) && written == bytes.Length;
                        // The End call comes first in the && so that it still runs after a failed
                        // write; with success first, short-circuiting would skip it and leave the
                        // page open.
                        success = EndPagePrinter(hPrinter) && success;
                    }
                    // Same order for the same reason, so the document is ended whenever
                    // StartDocPrinter succeeded.
                    success = EndDocPrinter(hPrinter) && success;
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(pBytes);
                // Reached only after OpenPrinter succeeded, since a failed open returns before the
                // try.
                ClosePrinter(hPrinter);
            }
            return success;
        }
    }
}
