using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Scheduler;
using Torritix.Obviria.Transfer;
using Xunit;

namespace Torritix.Obviria.Configuration.Tests
{
    public class FrameworkTests
    {
        private enum PluginRecurrenceType
        {
            OneTimeOnly = 0,
            Weekly = 7
        }

        [Fact]
        public void EnumConverterTranslatesByNameBothWays()
        {
            Assert.Equal(PluginRecurrenceType.Weekly, EnumConverter<RecurrenceType, PluginRecurrenceType>.Translate(RecurrenceType.Weekly));
            Assert.Equal(RecurrenceType.Weekly, EnumConverter<RecurrenceType, PluginRecurrenceType>.Translate(PluginRecurrenceType.Weekly));
            Assert.Throws<ArgumentException>(() => EnumConverter<RecurrenceType, PluginRecurrenceType>.Translate(RecurrenceType.Monthly));
        }

        /// <summary>
        /// The download as 008's auto-update runs it, from a server on this machine.
        /// </summary>
        [Fact]
        public async Task DownloadReportsCompletionAndWritesTheFile()
        {
            var port = FreePort();
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cab");
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://localhost:" + port + "/");
                listener.Start();
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var body = Encoding.ASCII.GetBytes("cab content");
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                var done = new TaskCompletionSource<IFileTransferOperation>();
                var progress = new Progress<IFileTransferOperation>(op =>
                {
                    if (op.TransferStatus == TransferOperationStatus.Completed || op.TransferStatus == TransferOperationStatus.Failed)
                    {
                        done.TrySetResult(op);
                    }
                });
                using (var manager = FileTransferManagerFactory.GetTransferManager("test"))
                {
                    var transfer = await manager.CreateOperationAsync(new Uri("http://localhost:" + port + "/AppConfigSettings.cab"), target, progress);
                    transfer.Start();
                    Assert.Same(transfer, await done.Task);
                }
                await serve;

                Assert.Equal(TransferOperationStatus.Completed, (await done.Task).TransferStatus);
                Assert.Equal("cab content", File.ReadAllText(target));
            }
            File.Delete(target);
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
