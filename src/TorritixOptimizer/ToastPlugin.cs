using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Obviria.Configuration;

namespace Torritix.Optimizer.Service
{
    /// <summary>
    /// Keeps the plugins' toasts and overlay dialogs and hands them to the notification host,
    /// unless notifications are off, or off for the toast's contract or friendly name; hands the
    /// user's actions back to the plugin that sent the toast. What is turned off is kept in the
    /// IToast settings (Toast.ToastSettings.cfg in the data folder).
    /// </summary>
    [PluginInfo(Id, "Toast", Version = "1.0", Description = "Shows the plugins' toasts.")]
    public sealed class ToastPlugin : Plugin<ToastPlugin>, IToast
    {
        public const string Id = "2F7B9C4D-6E18-4A53-8B0F-D1C3E5A7B946";
        private readonly IAgent _Agent;
        private readonly List<ToastNotificationModel> _Toasts = new List<ToastNotificationModel>();

        public ToastPlugin(IAgent agent)
            : base(agent)
        {
            _Agent = agent;
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[] { new StaticSettingsHandler<ToastSettings>(true) };
        }

        public ToastAddRemoveResult Add(ToastNotificationModel toast)
        {
            if (!GetGlobalNotificationsEnabled() || GetAllDisabledContractName().Contains(toast.ContractName) || GetAllDisabledFriendlyNameByContractName(toast.ContractName).Contains(toast.FriendlyName))
            {
                ToastNotificationHost.Suppressed(toast);
                return ToastAddRemoveResult.Success;
            }

            lock (_Toasts)
            {
                // A toast sent again under its friendly name (a progress update) replaces the last one.
                _Toasts.RemoveAll(item => item.FriendlyName == toast.FriendlyName && item.ContractName == toast.ContractName && item.IsOverlayDialog == toast.IsOverlayDialog);
                _Toasts.Add(toast);
            }

            ToastNotificationHost.Show(toast);
            return ToastAddRemoveResult.Success;
        }

        public ToastAddRemoveResult RemoveToastFromActionCenterByFriendlyName(string friendlyName)
        {
            Remove(item => !item.IsOverlayDialog && item.FriendlyName == friendlyName);
            return ToastAddRemoveResult.Success;
        }

        public ToastAddRemoveResult RemoveOverlayDialogByFriendlyName(string friendlyName)
        {
            Remove(item => item.IsOverlayDialog && item.FriendlyName == friendlyName);
            return ToastAddRemoveResult.Success;
        }

        public IReadOnlyCollection<ToastNotificationModel> GetList()
        {
            lock (_Toasts)
            {
                return _Toasts.ToList();
            }
        }

        public bool RemoveById(Guid id) => Remove(item => item.Id == id);

        public bool RemoveByContractName(string contractName) => Remove(item => item.ContractName == contractName);

        public bool RemoveAll() => Remove(item => true);

        /// <summary>
        /// Hands the action to the plugin of the action's contract and takes the toast away; false
        /// when no plugin has that contract.
        /// </summary>
        public bool ActionTriggered(ActionInfo actionInfo)
        {
            var contractType = ContractManager.GetContract(actionInfo.ContractName);
            if (!(contractType != null && _Agent.FindPluginByType(contractType) is IContract plugin))
            {
                return false;
            }

            RemoveById(actionInfo.ToastId);
            plugin.OnUserAction(actionInfo);
            return true;
        }

        public bool DisableByFriendlyName(string friendlyName, string contractName) => DisableByFriendlyNames(new List<Tuple<string, string>> { Tuple.Create(friendlyName, contractName) });

        public bool DisableByFriendlyNames(List<Tuple<string, string>> friendlyNamesWithContract)
        {
            ToastSettings.DisabledFriendlyNames.Value = ToastSettings.DisabledFriendlyNames.Value.Union(friendlyNamesWithContract.Select(item => item.Item2 + "/" + item.Item1)).ToArray();
            return true;
        }

        public bool EnableByFriendlyName(string friendlyName) => EnableByFriendlyNames(new List<string> { friendlyName });

        public bool EnableByFriendlyNames(List<string> friendlyNames)
        {
            ToastSettings.DisabledFriendlyNames.Value = ToastSettings.DisabledFriendlyNames.Value.Where(item => !friendlyNames.Contains(FriendlyNameOf(item))).ToArray();
            return true;
        }

        public bool EnableAllFriendlyNamesByContractName(string contractName)
        {
            ToastSettings.DisabledFriendlyNames.Value = ToastSettings.DisabledFriendlyNames.Value.Where(item => ContractNameOf(item) != contractName).ToArray();
            return true;
        }

        public bool DisableByContractName(string contractName)
        {
            ToastSettings.DisabledContractNames.Value = ToastSettings.DisabledContractNames.Value.Union(new[] { contractName }).ToArray();
            return true;
        }

        public bool EnableByContractName(string contractName)
        {
            ToastSettings.DisabledContractNames.Value = ToastSettings.DisabledContractNames.Value.Where(item => item != contractName).ToArray();
            return true;
        }

        public bool EnableAll()
        {
            ToastSettings.DisabledFriendlyNames.Value = new string[0];
            ToastSettings.DisabledContractNames.Value = new string[0];
            return true;
        }

        public List<string> GetAllDisabledFriendlyName() => ToastSettings.DisabledFriendlyNames.Value.Select(FriendlyNameOf).ToList();

        public List<string> GetAllDisabledFriendlyNameByContractName(string contractName) => ToastSettings.DisabledFriendlyNames.Value.Where(item => ContractNameOf(item) == contractName).Select(FriendlyNameOf).ToList();

        public List<string> GetAllDisabledContractName() => ToastSettings.DisabledContractNames.Value.ToList();

        public bool GetGlobalNotificationsEnabled() => ToastSettings.GlobalNotificationsEnabled.Value;

        public void SetGlobalNotificationsEnabled(bool enabled)
        {
            ToastSettings.GlobalNotificationsEnabled.Value = enabled;
        }

        private bool Remove(Predicate<ToastNotificationModel> match)
        {
            List<ToastNotificationModel> removed;
            lock (_Toasts)
            {
                removed = _Toasts.FindAll(match);
                _Toasts.RemoveAll(match);
            }

            removed.ForEach(ToastNotificationHost.Remove);
            return removed.Count > 0;
        }

        private static string ContractNameOf(string disabled) => disabled.Substring(0, disabled.IndexOf('/'));

        private static string FriendlyNameOf(string disabled) => disabled.Substring(disabled.IndexOf('/') + 1);
    }

    /// <summary>
    /// What the user turned off; disabled friendly names are kept as contract/friendly name.
    /// </summary>
    internal sealed class ToastSettings : Config<ToastSettings>
    {
        public static ConfigItem<bool> GlobalNotificationsEnabled => Get(true, new SettingsMetadata("Shows the plugins' toasts and dialogs", new[] { bool.TrueString, bool.FalseString }));

        public static ConfigItem<string[]> DisabledContractNames => Get(new string[0], new SettingsMetadata("Contracts whose toasts are turned off", isInternal: true));

        public static ConfigItem<string[]> DisabledFriendlyNames => Get(new string[0], new SettingsMetadata("Toasts turned off, as contract/friendly name", isInternal: true));
    }
}
