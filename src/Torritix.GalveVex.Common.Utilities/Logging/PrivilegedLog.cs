using System.Collections.Concurrent;
using System.Threading;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Common.Utilities.Logging;

/// <summary>
/// A log for code that may run impersonating a user, who need not be allowed to write the log:
/// messages are handed to a thread of the process's own identity, which writes them to the
/// wrapped log in order. After <see cref="Stop"/> messages go to the wrapped log directly.
/// </summary>
public sealed class PrivilegedLog : IDtpLog
{
	private readonly IDtpLog _log;
	private readonly BlockingCollection<Action<IDtpLog>> _pending = new();
	private readonly Thread _writer;

	public PrivilegedLog(IDtpLog log)
	{
		_log = log;
		_writer = new Thread(() =>
		{
			foreach (Action<IDtpLog> write in _pending.GetConsumingEnumerable())
			{
				write(_log);
			}
		}) { IsBackground = true, Name = "PrivilegedLog" };
		_writer.Start();
	}

	/// <summary>Writes what is pending and ends the writer thread.</summary>
	public void Stop()
	{
		_pending.CompleteAdding();
		_writer.Join();
	}

	public IDtpLog Verbose(string message) => Write(l => l.Verbose(message));

	public IDtpLog Trace(string message) => Write(l => l.Trace(message));

	public IDtpLog Debug(string message) => Write(l => l.Debug(message));

	public IDtpLog Debug(Exception exception, string message = null) => Write(l => l.Debug(exception, message));

	public IDtpLog Info(string message) => Write(l => l.Info(message));

	public IDtpLog Warning(string message) => Write(l => l.Warning(message));

	public IDtpLog Warning(Exception exception, string message) => Write(l => l.Warning(exception, message));

	public IDtpLog Error(string message) => Write(l => l.Error(message));

	public IDtpLog Error(Exception exception, string message) => Write(l => l.Error(exception, message));

	public IDtpLog Fatal(string message) => Write(l => l.Fatal(message));

	private IDtpLog Write(Action<IDtpLog> write)
	{
		try
		{
			_pending.Add(write);
		}
		catch (InvalidOperationException)
		{
			write(_log);
		}

		return this;
	}
}
