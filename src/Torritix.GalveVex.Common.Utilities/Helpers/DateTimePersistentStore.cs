using System.Globalization;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Common.Utilities.Helpers;

/// <summary>
/// Times kept across restarts (round-trip text in a <see cref="PersistentStore"/>).
/// </summary>
public class DateTimePersistentStore
{
	private readonly IDtpLog _log;
	private readonly PersistentStore _store;

	public DateTimePersistentStore(IDtpLog log, PersistentStore store)
	{
		_log = log;
		_store = store;
	}

	/// <summary>The stored time, or DateTime.MinValue when none (or none readable) is stored.</summary>
	public DateTime GetTimeInfo(string key)
	{
		string value = _store.GetValue(key);
		if (value != null && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime time))
		{
			return time;
		}

		_log?.Trace($"No time stored under {key}");
		return DateTime.MinValue;
	}

	public void SetTimeInfo(string key, DateTime time) => _store.SetValue(key, time.ToString("o", CultureInfo.InvariantCulture));
}

public static class SyncHelper
{
	/// <summary>Waits for the task; its exception is thrown as is.</summary>
	public static void Synchronize(Task task) => task.GetAwaiter().GetResult();
}
