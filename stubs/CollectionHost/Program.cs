// Stands in for the maker's collection host and system-notification host, which load the camera
// collector (027), the network retrievers (028) and the system-notification providers (029) as
// plugins. It does each host's part once: it calls the collector's [CollectionMethod] for all
// cameras, asks the static retriever for every adapter, and creates, activates and deactivates each
// provider, printing what comes back or the failure the call ends in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.Attributes;
using Torritix.GalveVex.Datatypes;
using Torritix.GalveVex.Plugins;
using Torritix.GalveVex.Plugins.SystemNotification;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace CollectionHost
{
    internal static class Program
    {
        private static void Main()
        {
            // Without an agent the parts log through Trace.
            Trace.Listeners.Add(new ConsoleTraceListener());

            Run("CameraCollector.CollectCameraInfo", () =>
            {
                MethodInfo collect = typeof(CameraCollector).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Single(m => m.GetCustomAttribute<CollectionMethodAttribute>() != null);
                var cameras = (List<CollectionDatatypeItem<CameraInfo>>)collect.Invoke(new CameraCollector(null), new object[] { ItemId.All, CancellationToken.None });
                return $"{cameras.Count} camera(s)" + string.Concat(cameras.Select(c => $"\n  {c.ItemId}: {c.Data}"));
            });

            Run("NetworkStaticInfoRetriever.GetAllNetworkStaticInfo", () =>
            {
                List<NetworkStaticDataEx> adapters = new NetworkStaticInfoRetriever(DtpLog.Create("NetStatic")).GetAllNetworkStaticInfo();
                return adapters == null
                    ? "null (no adapter)"
                    : $"{adapters.Count} adapter(s)" + string.Concat(adapters.Select(a => $"\n  {a.ItemId}: {JsonConvert.SerializeObject(a.Data)}"));
            });

            foreach (Type type in typeof(BaseEventNotificationProvider).Assembly.GetTypes()
                         .Where(t => t.IsSubclassOf(typeof(BaseEventNotificationProvider)) && !t.IsAbstract && !t.ContainsGenericParameters)
                         .OrderBy(t => t.Name))
            {
                string name = type.Name
                    + (type.IsDefined(typeof(DefaultProviderAttribute)) ? " [DefaultProvider]" : "")
                    + (type.IsDefined(typeof(UserProcessAttribute)) ? $" [UserProcess({type.GetCustomAttribute<UserProcessAttribute>().Mode})]" : "");
                var provider = (BaseEventNotificationProvider)Activator.CreateInstance(type, nonPublic: true);
                provider.EventDelivered += (e, user) => Console.WriteLine($"{type.Name} delivered {e.GetType().Name} to {user?.ToString() ?? "all users"}");
                // The worker-process side and the service side are this one instance here.
                provider.PrivateMessageSent += provider.OnPrivateMessageReceived;
                Run($"{name} Activate", () => { provider.Activate(); return "activated"; });
                Run($"{name} Deactivate", () => { provider.Deactivate(); return "deactivated"; });
            }
        }

        private static void Run(string call, Func<string> body)
        {
            try
            {
                Console.WriteLine($"{call}: {body()}");
            }
            catch (Exception e)
            {
                e = (e as TargetInvocationException)?.InnerException ?? e;
                Console.WriteLine($"{call} failed: {e.GetType().Name}: {e.Message}" + (e.InnerException == null ? "" : $" ({e.InnerException.GetType().Name}: {e.InnerException.Message})"));
            }
        }
    }
}
