using System;
using System.IO;
using Torritix.Optimizer.WmiProvider;
using Xunit;

namespace Torritix.Optimizer.Cli.Tests
{
    /// <summary>
    /// The CLI's commands (its Main) and the WMI provider's tasks, each through the command router
    /// of the service the fixture runs.
    /// </summary>
    public sealed class ExternalClientTests : IClassFixture<ServiceFixture>
    {
        private const string Toast = "Toast.GlobalNotificationsEnabled";

        private static string Cli(int expectedExitCode, params string[] args)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            try
            {
                Assert.Equal(expectedExitCode, Program.Main(args));
            }
            finally
            {
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
                Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
            }

            return output.ToString();
        }

        [Fact]
        public void HelpListsTheCommandsAndAnUnknownCommandFails()
        {
            Assert.Contains("set --name <name> --value <value> [--force]", Cli(0, "help"));
            Assert.Contains("\"remove\" is no command", Cli(1, "remove"));
            Assert.Contains("set needs --value", Cli(1, "set", "--name", Toast));
        }

        [Fact]
        public void CategoriesListsThePluginsWithSettings()
        {
            var categories = Cli(0, "categories");
            Assert.Contains("Toast" + Environment.NewLine, categories);
            Assert.Contains("LorveVan" + Environment.NewLine, categories);
        }

        [Fact]
        public void GetPrintsAllSettingsACategoryOrOneAndRefusesUnknownNames()
        {
            Cli(0, "set", "--name", "LorveVan.Mode", "--value", "Quiet");
            const string mode = "LorveVan.Mode = Quiet; Locked = False; SupportedValues = Quiet, Loud";
            Assert.Contains(mode, Cli(0, "get"));
            Assert.DoesNotContain("DisabledContractNames", Cli(0, "get", "--category", "toast"));
            Assert.Equal(mode + Environment.NewLine, Cli(0, "get", "--name", "lorvevan.mode"));
            Assert.Contains("Setting property \"LorveVan.Nope\" not found", Cli(1, "get", "--name", "LorveVan.Nope"));
            Assert.Contains("Category \"Nope\" not found", Cli(1, "get", "--category", "Nope"));
            // The four-part LorveVan names are refused before the service is asked.
            Assert.Contains("Setting property \"LorveVan.Suggestions.Daily.Count\" not found", Cli(1, "get", "--name", "LorveVan.Suggestions.Daily.Count"));
        }

        [Fact]
        public void SetChangesAValueAndRefusesValuesOutsideTheSupportedOnes()
        {
            Assert.Contains(Toast + " = False;", Cli(0, "set", "--name", Toast, "--value", "false"));
            Assert.Contains(Toast + " = True;", Cli(0, "set", "--name", Toast, "--value", "True"));
            Assert.Contains("maybe is not a valid value for Boolean", Cli(1, "set", "--name", Toast, "--value", "maybe"));
            // A string takes the supported value's spelling.
            Assert.Contains("LorveVan.Mode = Loud;", Cli(0, "set", "--name", "LorveVan.Mode", "--value", "LOUD"));
            Assert.Contains("Failed: InvalidParameter: Value (Silent) does not match any of the supported values", Cli(1, "set", "--name", "LorveVan.Mode", "--value", "Silent"));
            Assert.Contains("Failed: UnsupportedSetting: The setting name may be invalid", Cli(1, "set", "--name", "Toast.Nope", "--value", "1"));
        }

        [Fact]
        public void ABetaFeatureTurnsOnOnlyWhileBetaFeaturesAreOn()
        {
            Cli(0, "set", "--name", "LorveVan.BetaFeatures", "--value", "false");
            Assert.Contains("Failed: NonBetaApp", Cli(1, "set", "--name", "LorveVan.Preview", "--value", "true"));
            Cli(0, "set", "--name", "LorveVan.BetaFeatures", "--value", "true");
            Assert.Contains("LorveVan.Preview = True;", Cli(0, "set", "--name", "LorveVan.Preview", "--value", "true"));
            Cli(0, "set", "--name", "LorveVan.Preview", "--value", "false");
        }

        [Fact]
        public void ALockedSettingRefusesValuesUntilUnlocked()
        {
            Cli(0, "set", "--name", "LorveVan.Mode", "--value", "Quiet");
            Assert.Contains("LorveVan.Mode = Quiet; Locked = True;", Cli(0, "lock", "--name", "LorveVan.Mode"));
            Assert.Contains("is locked and cannot be changed", Cli(1, "set", "--name", "LorveVan.Mode", "--value", "Loud"));
            Assert.Contains("Locked = False", Cli(0, "unlock", "--name", "LorveVan.Mode"));
            Assert.Contains("LorveVan.Mode = Loud;", Cli(0, "set", "--name", "LorveVan.Mode", "--value", "Loud"));
        }

        [Fact]
        public void ImportRestoresTheValuesAndLocksExportWrote()
        {
            var file = Path.GetTempFileName();
            Cli(0, "set", "--name", Toast, "--value", "true");
            Cli(0, "set", "--name", "LorveVan.Mode", "--value", "Quiet");
            Cli(0, "lock", "--name", "LorveVan.Mode");
            Assert.StartsWith("Exported ", Cli(0, "export", "--file", file));
            Assert.Contains("<Setting Name=\"LorveVan.Mode\" Value=\"Quiet\" Locked=\"true\" />", File.ReadAllText(file));

            Cli(0, "unlock", "--name", "LorveVan.Mode");
            Cli(0, "set", "--name", "LorveVan.Mode", "--value", "Loud");
            Cli(0, "set", "--name", Toast, "--value", "false");
            Cli(0, "lock", "--name", Toast);
            Assert.StartsWith("Imported ", Cli(0, "import", "--file", file));
            Assert.Contains("LorveVan.Mode = Quiet; Locked = True;", Cli(0, "get", "--name", "LorveVan.Mode"));
            Assert.Contains(Toast + " = True; Locked = False;", Cli(0, "get", "--name", Toast));
            Cli(0, "unlock", "--name", "LorveVan.Mode");
            File.Delete(file);
        }

        [Fact]
        public void WmiSetAttributeSetsAValueAndALockedAttributeIsNotSupported()
        {
            var service = new WmiTorritixOptimizerService("TorritixOptimizerService");
            service.SetAttribute(Toast, "False", out int status);
            Assert.Equal(0, status);
            Assert.Equal("False", new WmiEnumerationAttribute(Toast).CurrentValue);
            service.LockAttribute(Toast, true, out status);
            Assert.Equal(0, status);
            service.SetAttribute(Toast, "True", out status);
            Assert.Equal(2, status);
            service.LockAttribute(Toast, false, out status);
            service.SetAttribute(Toast, "True", out status);
            Assert.Equal(0, status);
            Assert.Equal("InstanceNotFoundException", Assert.ThrowsAny<Exception>(() => service.SetAttribute("Toast.Nope", "1", out status)).GetType().Name);
        }
    }
}
