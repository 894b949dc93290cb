using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    /// <summary>
    /// Shows plugins' toasts and overlay dialogs, and keeps which of them the user turned off.
    /// </summary>
    public interface IToast : IContract
    {
        ToastAddRemoveResult RemoveToastFromActionCenterByFriendlyName(string friendlyName);

        ToastAddRemoveResult RemoveOverlayDialogByFriendlyName(string friendlyName);

        IReadOnlyCollection<ToastNotificationModel> GetList();

        ToastAddRemoveResult Add(ToastNotificationModel toast);

        bool RemoveById(Guid id);

        bool RemoveByContractName(string contractName);

        bool RemoveAll();

        bool ActionTriggered(ActionInfo actionInfo);

        bool DisableByFriendlyName(string friendlyName, string contractName);

        bool DisableByFriendlyNames(List<Tuple<string, string>> friendlyNamesWithContract);

        bool EnableByFriendlyName(string friendlyName);

        bool EnableByFriendlyNames(List<string> friendlyNames);

        bool EnableAllFriendlyNamesByContractName(string contractName);

        bool DisableByContractName(string contractName);

        bool EnableByContractName(string contractName);

        bool EnableAll();

        List<string> GetAllDisabledFriendlyName();

        List<string> GetAllDisabledFriendlyNameByContractName(string contractName);

        List<string> GetAllDisabledContractName();

        bool GetGlobalNotificationsEnabled();

        void SetGlobalNotificationsEnabled(bool enabled);
    }

    /// <summary>
    /// What the user did on a toast: the action (the arguments of the button or key, or a click
    /// on the toast itself) and what was typed or chosen in its inputs.
    /// </summary>
    public sealed class ActionInfo
    {
        public Guid ToastId { get; set; }

        public string ContractName { get; set; }

        public string FriendlyName { get; set; }

        public string Action { get; set; }

        public Dictionary<string, string> UserInput { get; set; } = new Dictionary<string, string>();
    }

    public enum ToastAddRemoveResult
    {
        Success = 0,
        SUCCESS = Success,
        AddNewToast = Success,
    }

    public enum ToastButtonType
    {
        Normal = 0,
        ActivateApp,
        Protocol,
        Support,
        Block,
    }

    public enum PressKey
    {
        Main = 0,
        Esc,
        Escape = Esc,
    }

    public enum ToastProgressBarState
    {
        StartUp = 0,
        Update,
    }

    /// <summary>
    /// Actions several plugins' toasts send back; they travel by name.
    /// </summary>
    public enum GenericToastAction
    {
        NotRightNow = 0,
        OpenWorkloadAnalysis,
        Workload = OpenWorkloadAnalysis,
        OpenSystemAnalysis,
        System = OpenSystemAnalysis,
    }
}
