// Stands in for the maker's event SDK (Torritix.Pla.P1.MessageClient): each event is written to the
// queue folder and posted as JSON to <endpoint>/v1/events; what fails stays queued and goes again
// on the next send or scheduled round.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Pla.P1.MessageClient.Exceptions;

namespace Torritix.Pla.P1.MessageClient
{
    public sealed class ProxySettings
    {
        /// <summary>
        /// Null connects without a proxy.
        /// </summary>
        public IWebProxy Proxy { get; set; }
    }

    public sealed class MessageClientConfiguration
    {
        public string ApiKey { get; set; }

        public string SecretKey { get; set; }

        public string ApplicationVersion { get; set; }

        /// <summary>
        /// The queue folder.
        /// </summary>
        public string FolderPath { get; set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        public int Timeout { get; set; }

        public ProxySettings UserProxy { get; set; }

        public string WebSvcEndPoint { get; set; }

        public bool IsValidConfiguration =>
            Uri.TryCreate(WebSvcEndPoint, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            && !string.IsNullOrEmpty(ApiKey) && !string.IsNullOrEmpty(SecretKey) && !string.IsNullOrEmpty(FolderPath) && Timeout > 0;
    }

    public sealed class ExceptionReachedEventArgs : EventArgs
    {
        public ExceptionReachedEventArgs(Exception exceptionDetails)
        {
            ExceptionDetails = exceptionDetails;
        }

        public Exception ExceptionDetails { get; }
    }

    [DataContract]
    internal sealed class Message
    {
        [DataMember] public string Kind { get; set; }
        [DataMember] public string Tag { get; set; }
        [DataMember] public string Value { get; set; }
        [DataMember] public List<Pair> Pairs { get; set; }
        [DataMember] public string Time { get; set; }
    }

    [DataContract]
    internal sealed class Pair
    {
        [DataMember] public string Key { get; set; }
        [DataMember] public string Value { get; set; }
    }

    public sealed class QueueMessageClient : IDisposable
    {
        public delegate void ExceptionEventHandler(object sender, ExceptionReachedEventArgs e);

        /// <summary>
        /// Raised for each failed round; the message stays queued.
        /// </summary>
        public event ExceptionEventHandler ExceptionEvent;

        private const int RoundPeriodMilliseconds = 60000;

        private readonly MessageClientConfiguration _Configuration;
        private readonly string _ApiKey;
        private readonly string _SecretKey;
        private readonly object _QueueLock = new object();
        private Timer _Timer;

        private QueueMessageClient(MessageClientConfiguration configuration, Func<string, string> decrypt)
        {
            _Configuration = configuration;
            _ApiKey = decrypt(configuration.ApiKey);
            _SecretKey = decrypt(configuration.SecretKey);
        }

        public static QueueMessageClient GetInstance(MessageClientConfiguration configuration, Func<string, string> decrypt)
        {
            return new QueueMessageClient(configuration, decrypt);
        }

        public Task LogEventAsync(string tag) => EnqueueAsync(new Message { Kind = "Event", Tag = tag });

        public Task LogEventAsync(string tag, List<KeyValuePair<string, string>> pairs) =>
            EnqueueAsync(new Message { Kind = "Event", Tag = tag, Pairs = pairs?.Select(pair => new Pair { Key = pair.Key, Value = pair.Value }).ToList() });

        public Task LogEventAsync(string tag, bool state) => EnqueueAsync(new Message { Kind = "Event", Tag = tag, Value = state.ToString() });

        public Task LogEventAsync(string tag, string value) => EnqueueAsync(new Message { Kind = "Event", Tag = tag, Value = value });

        public Task LogEventAsync(string tag, double value) => EnqueueAsync(new Message { Kind = "Event", Tag = tag, Value = value.ToString("R", CultureInfo.InvariantCulture) });

        public Task OneTimePingAsync() => EnqueueAsync(new Message { Kind = "OneTimePing" });

        public Task HeartbeatAsync() => EnqueueAsync(new Message { Kind = "Heartbeat" });

        /// <summary>
        /// Sends what is queued every minute until ScheduleStop.
        /// </summary>
        public void ScheduleStart()
        {
            lock (_QueueLock)
            {
                _Timer = _Timer ?? new Timer(_ => SendQueued(), null, RoundPeriodMilliseconds, RoundPeriodMilliseconds);
            }
        }

        public void ScheduleStop()
        {
            lock (_QueueLock)
            {
                _Timer?.Dispose();
                _Timer = null;
            }
        }

        /// <summary>
        /// Drops every queued message.
        /// </summary>
        public void Clear()
        {
            lock (_QueueLock)
            {
                if (Directory.Exists(_Configuration.FolderPath))
                {
                    foreach (var file in Directory.GetFiles(_Configuration.FolderPath, "*.json"))
                    {
                        File.Delete(file);
                    }
                }
            }
        }

        public void Dispose()
        {
            ScheduleStop();
        }

        private Task EnqueueAsync(Message message)
        {
            message.Time = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            lock (_QueueLock)
            {
                Directory.CreateDirectory(_Configuration.FolderPath);
                File.WriteAllBytes(Path.Combine(_Configuration.FolderPath, $"{DateTime.UtcNow.Ticks:D19}-{Guid.NewGuid():N}.json"), PlaHttp.ToJson(message));
            }
            return Task.Run(() => SendQueued());
        }

        /// <summary>
        /// Posts the queued messages oldest first; the first failure ends the round.
        /// </summary>
        private void SendQueued()
        {
            lock (_QueueLock)
            {
                if (!Directory.Exists(_Configuration.FolderPath))
                {
                    return;
                }
                foreach (var file in Directory.GetFiles(_Configuration.FolderPath, "*.json").OrderBy(name => name, StringComparer.Ordinal))
                {
                    try
                    {
                        var body = File.ReadAllBytes(file);
                        PlaHttp.Send(PlaHttp.Create(_Configuration.WebSvcEndPoint, "v1/events", _ApiKey, _SecretKey, _Configuration.ApplicationVersion,
                            _Configuration.UserProxy?.Proxy, _Configuration.Timeout, body), body);
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        var details = ex is WebException web && PlaHttp.IsProxyFailure(web) ? new ProxySettingException(web.Message, web) : ex;
                        ExceptionEvent?.Invoke(this, new ExceptionReachedEventArgs(details));
                        return;
                    }
                }
            }
        }
    }
}

namespace Torritix.Pla.P1.MessageClient.Exceptions
{
    /// <summary>
    /// The proxy in use could not be resolved or refused the request.
    /// </summary>
    public sealed class ProxySettingException : Exception
    {
        public ProxySettingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
