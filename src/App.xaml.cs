using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace MDFPatchPrint
{
    public partial class App : Application
    {
        /// <summary>
        /// The switches given on the command line and their values; /HCP has the value "".
        /// </summary>
        public Dictionary<string, string> CommandLineParams { get; } = new Dictionary<string, string>();

        public string AppTitle { get { return MDFPatchPrint.Properties.Resources.AppTitle; } }

        public string ExeDir { get; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// The folder under Public Documents\MIVOLIX that the print files are saved in.
        /// </summary>
        public string FolderName { get; } = "MDFPatchPrint";

        /// <summary>
        /// The chart tool's ini and executable names in a printer's folder, for its v2 and v1.x
        /// versions.
        /// </summary>
        public string inifile = "IDFChart.ini";
        public string v1xInifile = "IDFChart_v1x.ini";
        public string toolExe = "IDFChart.exe";
        public string v1xToolExe = "IDFChart_v1x.exe";

        PrinterInfo[] printerInfos = new PrinterInfo[0];

        /// <summary>
        /// The printer model that the last call of GetFolderName found.
        /// </summary>
        public PrinterInfo CurrentPrinterInfo { get; private set; }

        static readonly List<string> SwitchNames = new List<string> { Constants.CmdArgPmi, Constants.CmdArgComment, Constants.CmdArgWhMs, Constants.CmdArgChartFunc, Constants.CmdArgOptimizer, Constants.CmdArgPrinterName, Constants.CmdArgPrinterQueue, Constants.CmdArgHideCreatePrint, Constants.CmdArgNoJobLabel, Constants.CmdArgLocale };

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            for (int i = 0; i < e.Args.Length; i++)
            {
                var name = e.Args[i];
                if (!SwitchNames.Contains(name) || CommandLineParams.ContainsKey(name))
                {
                    Environment.Exit(Constants.CommandLineFormatError);
                }
                if (name == Constants.CmdArgHideCreatePrint)
                {
                    CommandLineParams.Add(name, "");
                    continue;
                }
                if (i + 1 >= e.Args.Length)
                {
                    Environment.Exit(Constants.CommandLineFormatError);
                }
                CommandLineParams.Add(name, e.Args[++i]);
            }

            string locale;
            if (CommandLineParams.TryGetValue(Constants.CmdArgLocale, out locale))
            {
                // Looked up among the known cultures, since Windows 10 makes up a culture for
                // any well-formed name.
                var culture = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c => c.Name.Equals(locale, StringComparison.OrdinalIgnoreCase));
                if (culture == null)
                {
                    Environment.Exit(Constants.CommandLineFormatError);
                }
                MDFPatchPrint.Properties.Resources.Culture = culture;
            }

            // The printer models are a JSON array in single quotes, like the charts.
            var printers = ConfigurationManager.AppSettings["Printers"].Replace('\'', '\"');
            var ser = new DataContractJsonSerializer(typeof(PrinterInfo[]));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(printers)))
            {
                printerInfos = (PrinterInfo[])ser.ReadObject(stream);
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Environment.Exit(Constants.UnknownError);
        }

        /// <summary>
        /// Returns the folder of the first configured model whose name occurs in the queue's
        /// name, and makes that model the current one; null when no model fits.
        /// </summary>
        public string GetFolderName(string queueName)
        {
            var info = printerInfos.FirstOrDefault(p => queueName.Contains(p.ModelName));
            if (info == null)
            {
                return null;
            }
            CurrentPrinterInfo = info;
            return info.Path;
        }
    }
}
