// Stands in for the maker's log file SDK (Torritix.Pla.LogFile.Capture.SDK): uploads a log file, or
// each file of a log folder, as JSON (name, key/value pairs, base64 content) to
// <endpoint>/v1/logfiles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using Torritix.Pla.LogFile.Capture.SDK.Entities;
using Torritix.Pla.LogFile.Capture.SDK.Exceptions;

namespace Torritix.Pla.LogFile.Capture.SDK.Entities
{
    public sealed class ProxySettings
    {
        /// <summary>
        /// Null connects without a proxy.
        /// </summary>
        public IWebProxy Proxy { get; set; }
    }

    public sealed class LogFileClientConfiguration
    {
        public string ClientAppVersion { get; set; }

        public string FolderPath { get; set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        public int Timeout { get; set; }

        public ProxySettings UserProxy { get; set; }

        public string WebSvcApiKey { get; set; }

        public string WebSvcSecretKey { get; set; }

        public string WebSvcEndPoint { get; set; }

        /// <summary>
        /// Failed uploads throw to the caller, after ExceptionEvent, instead of answering Failed.
        /// </summary>
        public bool BubbleSdkExceptions { get; set; }

        public bool IsValidConfiguration =>
            Uri.TryCreate(WebSvcEndPoint, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            && !string.IsNullOrEmpty(WebSvcApiKey) && !string.IsNullOrEmpty(WebSvcSecretKey) && Timeout > 0;
    }

    public enum UploadResponseStatus
    {
        Success,
        Failed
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
    internal sealed class LogFileUpload
    {
        [DataMember] public string FileName { get; set; }
        [DataMember] public string Folder { get; set; }
        [DataMember] public List<Pair> Pairs { get; set; }
        [DataMember] public string Content { get; set; }
    }

    [DataContract]
    internal sealed class Pair
    {
        [DataMember] public string Key { get; set; }
        [DataMember] public string Value { get; set; }
    }
}

namespace Torritix.Pla.LogFile.Capture.SDK.Exceptions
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

namespace Torritix.Pla.LogFile.Capture.SDK.Methods
{
    public sealed class LogFileClient
    {
        public event EventHandler<ExceptionReachedEventArgs> ExceptionEvent;

        private readonly LogFileClientConfiguration _Configuration;
        private readonly HashSet<HttpWebRequest> _Running = new HashSet<HttpWebRequest>();

        private LogFileClient(LogFileClientConfiguration configuration)
        {
            _Configuration = configuration;
        }

        public static LogFileClient GetInstance(LogFileClientConfiguration configuration)
        {
            return new LogFileClient(configuration);
        }

        public UploadResponseStatus UploadTextLogFile(string path, List<KeyValuePair<string, string>> pairs)
        {
            return Upload(new[] { path }, null, pairs);
        }

        /// <summary>
        /// Each file below the folder goes as one upload, named by its path within the folder.
        /// </summary>
        public UploadResponseStatus UploadLogDirectory(string path, List<KeyValuePair<string, string>> pairs)
        {
            return Upload(Directory.GetFiles(path, "*", SearchOption.AllDirectories), path, pairs);
        }

        /// <summary>
        /// Aborts the uploads under way.
        /// </summary>
        public void Clear()
        {
            lock (_Running)
            {
                foreach (var request in _Running)
                {
                    request.Abort();
                }
            }
        }

        private UploadResponseStatus Upload(string[] files, string folder, List<KeyValuePair<string, string>> pairs)
        {
            try
            {
                foreach (var file in files)
                {
                    var body = PlaHttp.ToJson(new LogFileUpload
                    {
                        FileName = folder == null ? Path.GetFileName(file) : file.Substring(folder.TrimEnd(Path.DirectorySeparatorChar).Length + 1),
                        Folder = folder == null ? null : Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar)),
                        Pairs = pairs?.Select(pair => new Pair { Key = pair.Key, Value = pair.Value }).ToList(),
                        Content = Convert.ToBase64String(File.ReadAllBytes(file))
                    });
                    var request = PlaHttp.Create(_Configuration.WebSvcEndPoint, "v1/logfiles", _Configuration.WebSvcApiKey, _Configuration.WebSvcSecretKey,
                        _Configuration.ClientAppVersion, _Configuration.UserProxy?.Proxy, _Configuration.Timeout, body);
                    lock (_Running)
                    {
                        _Running.Add(request);
                    }
                    try
                    {
                        PlaHttp.Send(request, body);
                    }
                    finally
                    {
                        lock (_Running)
                        {
                            _Running.Remove(request);
                        }
                    }
                }
                return UploadResponseStatus.Success;
            }
            catch (Exception ex)
            {
                var details = ex is WebException web && PlaHttp.IsProxyFailure(web) ? new ProxySettingException(web.Message, web) : ex;
                ExceptionEvent?.Invoke(this, new ExceptionReachedEventArgs(details));
                if (_Configuration.BubbleSdkExceptions)
                {
                    throw details;
                }
                return UploadResponseStatus.Failed;
            }
        }
    }
}
