using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Optimizer.Cli.Actions
{
    internal sealed class HelpAction : BaseAction
    {
        public HelpAction()
            : base(new CommandOptionRule("help", "Shows the commands"))
        {
        }

        public override Result Execute(IReadOnlyDictionary<string, string> options)
        {
            Console.WriteLine("Usage: Torritix.Optimizer.Cli <command> [options]");
            foreach (var action in Program.Actions)
            {
                Console.WriteLine("  " + action.CommandOptionRule.Usage);
                Console.WriteLine("      " + action.CommandOptionRule.Description);
            }

            Console.WriteLine("A setting is named <category>.<name>, as get prints it.");
            return new SuccessResult();
        }
    }
}
