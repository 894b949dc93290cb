using System.Collections.Generic;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Optimizer.Cli.Exceptions;

namespace Torritix.Optimizer.Cli.Actions
{
    /// <summary>
    /// Prints one setting, a category's settings or all settings; internal settings, which no
    /// client may change, are left out of the lists.
    /// </summary>
    internal sealed class GetAction : SettingsAction
    {
        public GetAction()
            : base(new CommandOptionRule("get", "Prints all settings, those of a category, or one setting", allowed: new[] { "category", "name" }))
        {
        }

        public override Result Execute(IReadOnlyDictionary<string, string> options)
        {
            if (options.TryGetValue("name", out var name))
            {
                SettingsOutput.Print(GetItemIgnoreCase(CliContractMapping.PreProcessNameMapping(name)) ?? throw new InvalidValueProvidedException("Setting property \"" + name + "\" not found"));
                return new SuccessResult();
            }

            var items = (options.TryGetValue("category", out var category) ? GetItemListByCategory(CliContractMapping.PreProcessNameMapping(category)) : GetAllItems())
                .Where(item => !item.Metadata.IsInternal).ToList();
            if (category != null && items.Count == 0)
            {
                throw new InvalidValueProvidedException("Category \"" + category + "\" not found");
            }

            items.ForEach(SettingsOutput.Print);
            return new SuccessResult();
        }
    }
}
