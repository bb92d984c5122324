using System;
using System.IO;
using Xunit;

namespace MDFPatchPrint.Tests
{
    /// <summary>
    /// The back end that Create, Create &amp; Print and Print run, with the chart tool stand-in
    /// beside the tests and the spooler stand-in's printers under a folder of each test's own.
    /// </summary>
    public class IDFWrapperTests : IDisposable
    {
        const string Queue = "IJK10K Queue";
        readonly string root = Path.Combine(Path.GetTempPath(), "MDFPatchPrint.Tests", Guid.NewGuid().ToString("N"));
        readonly string toolDir = AppDomain.CurrentDomain.BaseDirectory;
        readonly string outDir;
        readonly string queueDir;

        public IDFWrapperTests()
        {
            outDir = Path.Combine(root, "MIVOLIX", "MDFPatchPrint", "IJK10K");
            queueDir = Path.Combine(root, "printers", Queue);
            Directory.CreateDirectory(queueDir);
            Environment.SetEnvironmentVariable("STUB_PRINTERS_DIR", Path.GetDirectoryName(queueDir));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A v2 command line as createPrn builds it for a chart with an upper limit, the comment
        /// escaped as createPrn escapes it.
        /// </summary>
        string ChartArg(string mode, string outfile, string comment)
        {
            comment = comment.Replace("\\", "").Replace("\"", "\\\"");
            return string.Format("/M {0} /N \"{1}\" /W {2} /L {3} /I {4} /O \"{5}\\{6}\" /R {7}", mode, "Detail", 30, 10, 5, outDir, outfile, 40) + " /C \"" + comment + "\"";
        }

        int RunChart(string mode, string docName, string outfile)
        {
            using (var fw = new IDFWrapper())
            {
                return fw.PrintIDFChart(toolDir, "IDFChart.exe", ChartArg(mode, outfile, "lot \"7\" check"), Queue, docName, Path.Combine(outDir, outfile));
            }
        }

        [Fact]
        public void Create_WritesThePrintFileIntoANewFolderAndSpoolsNothing()
        {
            Assert.Equal(0, RunChart("100001", "", "chart.prn"));

            var lines = File.ReadAllLines(Path.Combine(outDir, "chart.prn"));
            Assert.Contains("/M 100001", lines);
            Assert.Contains("/C lot \"7\" check", lines);
            Assert.Contains("patch 40", lines);
            Assert.Empty(Directory.GetFiles(queueDir));
        }

        [Fact]
        public void CreateAndPrint_SpoolsTheCreatedFileUnderTheDocumentName()
        {
            Assert.Equal(0, RunChart("100001", "Detail Chart Print", "chart.prn"));

            Assert.Equal(File.ReadAllBytes(Path.Combine(outDir, "chart.prn")), File.ReadAllBytes(Path.Combine(queueDir, "Detail Chart Print")));
        }

        [Fact]
        public void Print_SpoolsTheFileBytesUnchanged()
        {
            var file = Path.Combine(root, "saved.prn");
            var bytes = new byte[] { 0x1b, 0x40, 0x00, 0xff, 0x0d, 0x0a, 0x41 };
            File.WriteAllBytes(file, bytes);

            using (var fw = new IDFWrapper())
            {
                Assert.Equal(0, fw.SendFileToPrinter(Queue, file, "saved.prn"));
            }
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(queueDir, "saved.prn")));
        }

        [Fact]
        public void Failures_ReturnTheToolsExitCodeOr999()
        {
            // The tool refuses a mode that is not a number: its exit code comes back, and the
            // print step is never reached.
            Assert.Equal(2, RunChart("abc", "Detail Chart Print", "bad.prn"));
            Assert.Empty(Directory.GetFiles(queueDir));

            var file = Path.Combine(root, "saved.prn");
            File.WriteAllText(file, "job");
            using (var fw = new IDFWrapper())
            {
                Assert.Equal(999, fw.SendFileToPrinter("No Such Queue", file, "saved.prn"));
                Assert.Equal(999, fw.SendFileToPrinter(Queue, Path.Combine(root, "missing.prn"), "missing.prn"));
            }
        }
    }
}
