/*
 * Shows and removes analytics toasts by building a template and handing it to the IToast service.
 * That service is looked up on each call through Plugin<Analytics>.Instance.CommandRouter.
 */
namespace Torritix.Optimizer.Plugin.Analytics
{
    using System.Diagnostics.CodeAnalysis;
    using Torritix.Enterprise.Client.Framework;
    using Torritix.Enterprise.Client.Framework.Contract.Toast;

    internal class Toaster : IToaster
    {
        [ExcludeFromCodeCoverage]
        public void SendReportCompleteToast(string friendlyName, string titleId, string buttonId, GenericToastAction action)
        {
            // The action enum goes into the template as its name text through ToString, and the
            // fourth argument is null.
            OneButtonToastTemplate template = new OneButtonToastTemplate(friendlyName, "IAnalytics", titleId, null, action.ToString(), buttonId);
            Plugin<Analytics>.Instance.CommandRouter.Get<IToast>().Add(template.ToToast());
        }

        [ExcludeFromCodeCoverage]
        public void WithdrawReportCompleteToast(string friendlyName)
        {
            Plugin<Analytics>.Instance.CommandRouter.Get<IToast>().RemoveToastFromActionCenterByFriendlyName(friendlyName);
        }

        public void SendProgressBarToastOrUpdate(string friendlyName, string title, string buttonId, double progressValue, bool isUpdate)
        {
            // Progress must be a fraction from 0 to 1 inclusive. A value such as 0.5 is shown,
            // while 1.2 or -0.1 returns silently with no toast and no error.
            if (progressValue < 0 || progressValue > 1)
            {
                return;
            }

            // Hint and description text are empty, while the stop button action and the running
            // description use fixed resource ids.
            string hintId = string.Empty;
            string actionId = "Analytics_StopReport_Button";
            string description = string.Empty;
            string descriptionId = "Analytics_Running_Description";

            // isUpdate picks between the Update and StartUp progress bar states.
            var template = new ProgressBarToastTemplate(
                friendlyName,
                "IAnalytics",
                title,
                hintId,
                isUpdate ? ToastProgressBarState.Update : ToastProgressBarState.StartUp,
                buttonId,
                actionId,
                description,
                descriptionId,
                progressValue,
                null);
            Plugin<Analytics>.Instance.CommandRouter.Get<IToast>().Add(template.ToToast());
        }
    }
}
