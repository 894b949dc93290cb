// Stands in for a data-producing sub-agent, a program of the maker outside this tree: it does
// their part against the running transmission agent, through the client request handler that the
// agent publishes. It subscribes for its statuses, queues a few items (the first two high priority,
// so that they share the next queue slot), prints each status as it comes back through its
// observer, and unsubscribes once every item is completed or the wait ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Ipc;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.PluginInterfaces.Transmission;
using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace TransmissionProducer
{
    internal static class Program
    {
        private const string Agent = "DTP.Transmission.SubAgent";
        private static readonly ClientAppId Client = new ClientAppId("{3f8c2a61-5d17-4b9e-a0c4-9e6b1d2f7a38}");

        /// <summary>Usage: TransmissionProducer.exe [Priority ...] [--wait SECONDS]; by default High High Normal and 120 s.</summary>
        private static int Main(string[] args)
        {
            int wait = Array.IndexOf(args, "--wait") is int at && at >= 0 ? int.Parse(args[at + 1]) : 120;
            Priority[] priorities = args.TakeWhile(a => a != "--wait").Select(a => (Priority)Enum.Parse(typeof(Priority), a, true)).ToArray();
            priorities = priorities.Length > 0 ? priorities : new[] { Priority.High, Priority.High, Priority.Normal };
            var handler = PublishedInterfaceClient.Get<IClientRequestHandler>(Agent);
            if (handler == null)
            {
                Console.Error.WriteLine($"{Agent} is not running");
                return 1;
            }

            var observer = new StatusPrinter();
            handler.SubscribeForNotificationsAsync(Client, observer, CancellationToken.None).Wait();
            Console.WriteLine($"Subscribed as client app {Client}");
            var queued = new List<TransmissionId>();
            for (int i = 0; i < priorities.Length; i++)
            {
                var data = new TransmissionData(
                    new ClientInformation { ClientAppId = Client, ApplicationName = "TransmissionProducer", ApplicationVersion = "1.0" },
                    new TransmissionConfiguration { SchemaId = 12, SchemaVersion = 1, DataClassificationId = 2, Priority = priorities[i] },
                    new[] { new PayloadUnit($"{{\"item\":{i + 1},\"at\":\"{DateTime.UtcNow:o}\"}}") });
                TransmissionId id = handler.TransmitDataAsync(data, CancellationToken.None).Result;
                queued.Add(id);
                Console.WriteLine($"Queued item {i + 1} ({priorities[i]}) as {id}");
            }

            bool completed = SpinWait.SpinUntil(() => queued.All(observer.IsCompleted), TimeSpan.FromSeconds(wait));
            handler.UnsubscribeForNotificationsAsync(Client, CancellationToken.None).Wait();
            Console.WriteLine(completed ? "Every item completed; unsubscribed" : $"Not every item completed within {wait} s; unsubscribed");
            return completed ? 0 : 1;
        }

        /// <summary>Prints each status the agent sends back and keeps the completed ones.</summary>
        private sealed class StatusPrinter : IObserver<TransmissionStatus>
        {
            private readonly HashSet<TransmissionId> _completed = new HashSet<TransmissionId>();

            public bool IsCompleted(TransmissionId id)
            {
                lock (_completed) return _completed.Contains(id);
            }

            public void OnNext(TransmissionStatus value)
            {
                Console.WriteLine($"Status of {value.TransmissionId} ({value.Transmitter?.Name ?? "no transmitter"}): {value.State}");
                if (value.State == TransmissionState.Completed)
                {
                    lock (_completed) _completed.Add(value.TransmissionId);
                }
            }

            public void OnError(Exception error) => Console.WriteLine($"Error: {error.Message}");

            public void OnCompleted() => Console.WriteLine("No more statuses");
        }
    }
}
