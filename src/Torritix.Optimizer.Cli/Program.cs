using System;
using System.Linq;
using System.ServiceModel;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Optimizer.Cli.Actions;
using Torritix.Optimizer.Cli.Exceptions;

namespace Torritix.Optimizer.Cli
{
    internal static class Program
    {
        internal static readonly BaseAction[] Actions =
        {
            new CategoriesAction(), new GetAction(), new SetAction(), new LockAction(true), new LockAction(false), new ExportAction(), new ImportAction(), new HelpAction()
        };

        /// <summary>
        /// Runs the command the first argument names with the options that follow. 0 when it
        /// succeeds; otherwise 1, with the fail code and reason or the error printed.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                var action = Actions.FirstOrDefault(item => args.Length > 0 && string.Equals(item.CommandOptionRule.Verb, args[0], StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidValueProvidedException((args.Length == 0 ? "No command is given" : "\"" + args[0] + "\" is no command") + "; \"help\" lists the commands");
                var result = action.Execute(action.CommandOptionRule.Parse(args.Skip(1).ToList()));
                if (result.IsSucceeded())
                {
                    return 0;
                }

                Console.Error.WriteLine(result is FailResult fail ? SettingsOutput.Describe(fail) : "Failed: the change was cancelled");
            }
            catch (CommunicationException e) when (!(e is FaultException))
            {
                Console.Error.WriteLine(SettingsOutput.Describe(new FailResult(FailCode.UnableConnectService, e.GetBaseException().Message)));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error: " + e.Message);
            }

            return 1;
        }
    }
}
