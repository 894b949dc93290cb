using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Shell;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Pla.LogFile.Capture.SDK.Entities;
using Torritix.Pla.LogFile.Capture.SDK.Exceptions;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.LogFiles
{
    /// <summary>
    /// Log File Provider
    /// </summary>
    internal class LogFileProvider : PlatinumProvider, IDisposable
    {
        private static readonly object _Lock = new object();
        private readonly LogFileConfig _Config;

        /// <summary>
        /// Initialize a new instance of the LogFileProvider class.
        /// </summary>
        /// <param name="config">Server connection information and the working folders.</param>
        public LogFileProvider(LogFileConfig config)
        {
            _Config = config;
            _Config.EventsPath.Create();
            _Config.BackupPath.Create();
            LogFileClient.Initialize(config.Platinum);
        }

        /// <summary>
        /// Copies the file or folder of a FileEvent or FolderEvent into the events folder and
        /// uploads the copy in the background.
        /// </summary>
        /// <param name="event">Event details.</param>
        /// <returns>success</returns>
        public bool Queue(Event @event)
        {
            try
            {
                string path = (@event as FileEvent)?.Path ?? (@event as FolderEvent)?.Path;
                bool isFile = @event is FileEvent;
                if (string.IsNullOrEmpty(path) || (isFile ? !File.Exists(path) : !Directory.Exists(path)))
                {
                    Logger.Error("Cannot send a log file event without an existing file or folder: " + path);
                    return false;
                }

                var data = ((@event as FileEvent)?.Data ?? (@event as FolderEvent)?.Data)?
                    .Select(pair => new KeyValuePair<string, string>(pair.Key, pair.Value)).ToList() ?? new List<KeyValuePair<string, string>>();
                var staged = Path.Combine(_Config.EventsPath.FullName, Guid.NewGuid().ToString("N"), Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar)));
                Copy(path, staged, isFile);

                return ThreadPool.QueueUserWorkItem(_ => Upload(staged, isFile, data));
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to queue a " + @event?.GetType().FullName + " event.", ex);
                return false;
            }
        }

        /// <summary>
        /// Uploads one at a time. The copy is dropped after a successful upload and kept in the
        /// backup folder otherwise.
        /// </summary>
        private void Upload(string staged, bool isFile, List<KeyValuePair<string, string>> data)
        {
            lock (_Lock)
            {
                var status = UploadResponseStatus.Failed;
                try
                {
                    LogFileClient.ResetLogFileClientProxy();
                    using (ImpersonationContext.FromCurrentSession().Impersonate())
                    {
                        status = isFile ? LogFileClient.UploadTextLogFile(staged, data) : LogFileClient.UploadTextLogFolder(staged, data);
                    }
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }

                try
                {
                    var folder = Path.GetDirectoryName(staged);
                    if (status == UploadResponseStatus.Success)
                    {
                        Directory.Delete(folder, true);
                    }
                    else
                    {
                        Logger.Error("Failed to upload " + staged + "; kept in " + _Config.BackupPath.FullName);
                        Directory.Move(folder, Path.Combine(_Config.BackupPath.FullName, Path.GetFileName(folder)));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to clean up " + staged, ex);
                }
            }
        }

        private void HandleException(Exception exception)
        {
            Logger.Error("Log File Provider Threw exception", exception);
            try
            {
                if (exception.Contains<ProxySettingException>())
                {
                    LogFileClient.ResetLogFileClientProxyForProxyFailed();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to handle exception", ex);
            }
        }

        private static void Copy(string source, string target, bool isFile)
        {
            Directory.CreateDirectory(isFile ? Path.GetDirectoryName(target) : target);
            if (isFile)
            {
                File.Copy(source, target);
                return;
            }
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, file.Substring(source.TrimEnd(Path.DirectorySeparatorChar).Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        /// <summary>
        /// Aborts the uploads under way.
        /// </summary>
        public void Dispose()
        {
            LogFileClient.Dispose();
        }
    }
}
