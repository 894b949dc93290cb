using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Optimizer.Cli.Actions
{
    /// <summary>
    /// Writes each setting a client may change, with its value and lock state, to an XML file
    /// that import reads.
    /// </summary>
    internal sealed class ExportAction : SettingsAction
    {
        public ExportAction()
            : base(new CommandOptionRule("export", "Writes every setting's value and lock state to a file", new[] { "file" }))
        {
        }

        public override Result Execute(IReadOnlyDictionary<string, string> options)
        {
            var settings = GetAllItems().Where(item => !item.Metadata.IsInternal)
                .Select(item => new XElement("Setting",
                    new XAttribute("Name", SettingsOutput.DisplayName(item)),
                    new XAttribute("Value", item.Value.Localized ?? string.Empty),
                    new XAttribute("Locked", item.Metadata.IsLocked)))
                .ToList();
            new XElement("Settings", settings).Save(options["file"]);
            Console.WriteLine("Exported " + settings.Count + " settings to " + options["file"]);
            return new SuccessResult();
        }
    }
}
