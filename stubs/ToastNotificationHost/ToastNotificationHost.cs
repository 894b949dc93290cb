// Stands in for the Windows notification host that shows the optimizer's toasts and overlay
// dialogs to the user (a Windows program that Linux lacks): it writes each toast to the log.
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Obviria.Logger;

namespace Torritix.Optimizer.Service
{
    internal static class ToastNotificationHost
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ToastNotificationHost));

        public static void Show(ToastNotificationModel toast)
        {
            _Logger.Info(string.Format("Toast {0} {1}/{2} ({3}): \"{4}\" \"{5}\" [{6}]", toast.IsOverlayDialog ? "dialog" : "toast", toast.ContractName, toast.FriendlyName, toast.Template, toast.Title, toast.Description, string.Join(", ", toast.Buttons.Select(button => button.Text + "=" + button.Arguments))));
        }

        public static void Remove(ToastNotificationModel toast)
        {
            _Logger.Info("Toast removed: " + toast.ContractName + "/" + toast.FriendlyName);
        }

        public static void Suppressed(ToastNotificationModel toast)
        {
            _Logger.Info("Toast turned off: " + toast.ContractName + "/" + toast.FriendlyName);
        }
    }
}
