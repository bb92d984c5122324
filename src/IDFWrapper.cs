using System;
using System.Diagnostics;
using System.IO;

namespace MDFPatchPrint
{
    /// <summary>
    /// Runs the chart tool that creates a print file, and sends print files to a queue.
    /// </summary>
    public class IDFWrapper : IDisposable
    {
        /// <summary>
        /// The code returned when a print file could not be sent.
        /// </summary>
        public const int SendError = 999;

        Process process;

        /// <summary>
        /// Runs cmd from dir with the command line arg; its nonzero exit code is returned as it
        /// is. With a docName, the created file is then sent to printerName under that name.
        /// </summary>
        public int PrintIDFChart(string dir, string cmd, string arg, string printerName, string docName, string outputFileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(outputFileName));

            process = Process.Start(new ProcessStartInfo(Path.Combine(dir, cmd), arg)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                CreateNoWindow = true
            });
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                return process.ExitCode;
            }

            if (string.IsNullOrEmpty(docName))
            {
                return 0;
            }
            return SendFileToPrinter(printerName, outputFileName, docName);
        }

        public int SendFileToPrinter(string printerName, string fileName, string docName)
        {
            return RawPrinterHelper.SendFileToPrinter(printerName, docName, fileName) ? 0 : SendError;
        }

        public void Dispose()
        {
            if (process != null)
            {
                process.Dispose();
            }
        }
    }
}
