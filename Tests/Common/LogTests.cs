using System;
using System.IO;
using System.Linq;
using Common;
using Xunit;

namespace Tests.Common
{
    public class LogTests
    {
        [Fact]
        public void WritePutsTheLineIntoTheLogFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "commonlog-" + Guid.NewGuid().ToString("N"));
            Log.SelfHost(folder, "test");
            string text = "line " + Guid.NewGuid();

            Log.Write(Log.Type.Warning, text);
            Log.Flush();

            FileInfo file = Log.GetCurrentLog();
            Assert.Equal(folder, file.DirectoryName);
            string line = File.ReadAllLines(file.FullName).Single(l => l.Contains(text));
            Assert.Contains("Warning", line);
        }

        [Fact]
        public void GetRangeOfLogsGivesTheDaysInRangeOldestFirst()
        {
            string folder = Path.Combine(Path.GetTempPath(), "commonlog-" + Guid.NewGuid().ToString("N"));
            Log.SelfHost(folder, "range");
            foreach (var day in new[] { "2020-01-03", "2020-01-01", "2020-01-05" })
            {
                File.WriteAllText(Path.Combine(folder, "range_" + day + ".log"), day);
            }

            var logs = Log.GetRangeOfLogs(new DateTime(2020, 1, 1, 12, 0, 0), new DateTime(2020, 1, 4));

            Assert.Equal(new[] { "range_2020-01-01.log", "range_2020-01-03.log" }, logs.Select(f => f.Name));
        }
    }
}
