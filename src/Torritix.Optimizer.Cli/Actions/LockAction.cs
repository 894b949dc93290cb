using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Optimizer.Cli.Actions
{
    /// <summary>
    /// The lock and unlock commands: a locked setting refuses new values until it is unlocked.
    /// </summary>
    internal sealed class LockAction : SettingsAction
    {
        private readonly bool _IsLock;

        public LockAction(bool isLock)
            : base(isLock
                  ? new CommandOptionRule("lock", "Locks a setting: its value cannot be set until it is unlocked", new[] { "name" })
                  : new CommandOptionRule("unlock", "Unlocks a setting", new[] { "name" }))
        {
            _IsLock = isLock;
        }

        public override Result Execute(IReadOnlyDictionary<string, string> options)
        {
            var name = CliContractMapping.PreProcessNameMapping(options["name"]);
            var result = LockItem(name, _IsLock);
            if (result.IsSucceeded())
            {
                SettingsOutput.Print(GetItemIgnoreCase(name));
            }

            return result;
        }
    }
}
