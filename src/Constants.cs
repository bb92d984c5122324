/*
 * Holds the command-line switch tokens and the integer codes that report which kind of argument
 * error occurred.
 */
using System;

namespace MDFPatchPrint
{
    public static class Constants
    {
        public const String CmdArgPmi = "/M";
        public const String CmdArgComment = "/C";
        public const String CmdArgWhMs = "/F";
        public const String CmdArgChartFunc = "/N";
        public const String CmdArgOptimizer = "/RL";
        public const String CmdArgPrinterName = "/PN";
        public const String CmdArgPrinterQueue = "/QUE";
        public const String CmdArgHideCreatePrint = "/HCP";
        public const String CmdArgNoJobLabel = "/NJL";
        public const String CmdArgLocale = "/Locale";

        /// <summary>
        /// A malformed command line gets -1, apart from the per-argument codes 1 to 5 below.
        /// </summary>
        public const int CommandLineFormatError = -1;

        public const int PmiError = 1;
        public const int WhMsError = 2;
        public const int ChartTypeError = 3;
        public const int OptimizerError = 4;
        public const int PrinterQueueError = 5;

        /// <summary>
        /// Fallback code, placed well clear of the per-argument codes so it cannot be confused with
        /// them.
        /// </summary>
        public const int UnknownError = 1000;
    }

}
