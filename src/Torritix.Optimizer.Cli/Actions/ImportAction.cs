using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Optimizer.Cli.Actions
{
    /// <summary>
    /// Sets the values and lock states of a file export wrote; a setting that fails is reported
    /// and the others are still imported.
    /// </summary>
    internal sealed class ImportAction : SettingsAction
    {
        public ImportAction()
            : base(new CommandOptionRule("import", "Sets values and lock states from a file that export wrote", new[] { "file" }))
        {
        }

        public override Result Execute(IReadOnlyDictionary<string, string> options)
        {
            var settings = XElement.Load(options["file"]).Elements("Setting").ToList();
            int failed = 0;
            foreach (var setting in settings)
            {
                var name = (string)setting.Attribute("Name");
                Result result;
                try
                {
                    result = ImportItem(CliContractMapping.PreProcessNameMapping(name), (string)setting.Attribute("Value"), (bool)setting.Attribute("Locked"));
                }
                catch (Exception e)
                {
                    result = new FailResult(FailCode.CommandFailed, e.Message);
                }

                if (result is FailResult fail)
                {
                    failed++;
                    Console.Error.WriteLine(name + ": " + SettingsOutput.Describe(fail));
                }
            }

            Console.WriteLine("Imported " + (settings.Count - failed) + " of " + settings.Count + " settings");
            return failed == 0 ? new SuccessResult() : new FailResult(FailCode.CommandFailed, failed + " settings were not imported");
        }
    }
}
