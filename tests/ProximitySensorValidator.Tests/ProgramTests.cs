using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ProximitySensorValidator.Tests
{
    /// <summary>
    /// The validator run through its Main, as the command line starts it. On this machine WMI,
    /// the IPF driver and the Sensor API are missing, so each probe ends in its own error path.
    /// </summary>
    public class ProgramTests
    {
        private static (int Code, string Output) Run(params string[] args)
        {
            TextWriter original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                return (Program.Main(args), output.ToString());
            }
            finally
            {
                Console.SetOut(original);
            }
        }

        [Fact]
        public void HelpListsEveryCommand()
        {
            var (code, output) = Run("help");

            Assert.Equal(0, code);
            Assert.StartsWith("Commands available for Usage:", output);
            foreach (string command in new[] { "PLATFORM", "SERVICE", "SENSOR", "INTERNALSENSORTYPE", "EXTERNALSENSORTYPE", "IPFVERSION" })
            {
                Assert.Contains(Environment.NewLine + command + Environment.NewLine, output);
            }
        }

        [Fact]
        public void ArgumentsAreCheckedOneByOneAndTheRestStillRun()
        {
            var (code, output) = Run("%%%", "a&b", "ipfversion");

            Assert.Equal(0, code);
            Assert.Equal(new[]
            {
                "Invalid characters are found in the argument.",
                // One allowed character is enough to pass the character check.
                "Unsupported commands are passed as arguments.",
                "0.0"
            }, output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void ErrorsAreWrittenToTheLogFile()
        {
            Run("%%%");

            string log = new DirectoryInfo(Path.GetTempPath()).GetFiles("PresenceDetectionValidator_*.log")
                .OrderByDescending(file => file.LastWriteTimeUtc).First().FullName;
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Matches(@"\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\] \{ERROR @ ProximitySensorValidator.Program\} Invalid characters are found in the argument.", reader.ReadToEnd());
            }
        }
    }
}
