using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Optimizer.Cli.Actions
{
    internal sealed class CategoriesAction : SettingsAction
    {
        public CategoriesAction()
            : base(new CommandOptionRule("categories", "Lists the setting categories"))
        {
        }

        public override Result Execute(IReadOnlyDictionary<string, string> options)
        {
            foreach (var category in GetCategoryList())
            {
                Console.WriteLine(category);
            }

            return new SuccessResult();
        }
    }
}
