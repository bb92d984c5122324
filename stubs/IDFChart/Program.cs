// Stand-in for the printer maker's command-line chart tool, which renders a QA chart into
// printer data. This one writes a plain-text job instead: the options it was given, then one
// line per patch value, from the lower value (/L, default 0) in steps of the interval (/I,
// default 1) up to the upper value (/R, default 100).
// It takes the v2 switches (/M /N /W /L /I /O /F /R /C /RL /AQ /CS /NJL, each with a value) and
// the v1.x positional form (mode chart width lower interval output comment).
// Exit codes: 0 done, 1 no output path, 2 a number that does not parse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IDFChart
{
    static class Program
    {
        static readonly string[] NumberSwitches = { "/M", "/W", "/L", "/I", "/F", "/R", "/RL", "/AQ", "/CS" };
        static readonly string[] V1xPositions = { "/M", "/N", "/W", "/L", "/I", "/O", "/C" };

        static int Main(string[] args)
        {
            var options = new List<KeyValuePair<string, string>>();
            if (args.Length > 0 && args[0].StartsWith("/"))
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    options.Add(new KeyValuePair<string, string>(args[i], i + 1 < args.Length ? args[i + 1] : ""));
                }
            }
            else
            {
                for (int i = 0; i < args.Length && i < V1xPositions.Length; i++)
                {
                    options.Add(new KeyValuePair<string, string>(V1xPositions[i], args[i]));
                }
            }

            var output = options.LastOrDefault(o => o.Key == "/O").Value;
            if (string.IsNullOrEmpty(output))
            {
                Console.Error.WriteLine("No output path.");
                return 1;
            }

            var numbers = new Dictionary<string, int>();
            foreach (var option in options.Where(o => NumberSwitches.Contains(o.Key)))
            {
                int value;
                if (!int.TryParse(option.Value, out value))
                {
                    Console.Error.WriteLine("Not a number: " + option.Key + " " + option.Value);
                    return 2;
                }
                numbers[option.Key] = value;
            }

            int lower, interval, upper;
            if (!numbers.TryGetValue("/L", out lower)) lower = 0;
            if (!numbers.TryGetValue("/I", out interval)) interval = 1;
            if (!numbers.TryGetValue("/R", out upper)) upper = 100;
            if (interval < 1)
            {
                Console.Error.WriteLine("The interval must be 1 or more.");
                return 2;
            }

            output = output.Replace('\\', Path.DirectorySeparatorChar);
            using (var writer = new StreamWriter(output))
            {
                writer.WriteLine("IDFChart stand-in job");
                foreach (var option in options)
                {
                    writer.WriteLine(option.Key + " " + option.Value);
                }
                for (int value = lower; value <= upper; value += interval)
                {
                    writer.WriteLine("patch " + value);
                }
            }
            return 0;
        }
    }
}
