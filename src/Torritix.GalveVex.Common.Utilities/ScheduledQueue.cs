using System.Collections;
using System.Threading;

namespace Torritix.GalveVex.Common.Utilities;

/// <summary>
/// Items each due at a time; the items due at one time form a bucket. Once started, a monitor
/// looks every interval for the items due by then and, when its check lets it, takes them out and
/// hands each one with its time to <see cref="QueueItemAvailable"/>, earliest first. Items queued
/// again while a tick hands items out wait for the next tick.
/// </summary>
public sealed class ScheduledQueue<T> : IEnumerable<KeyValuePair<DateTimeOffset, List<T>>>
{
	private readonly SortedDictionary<DateTimeOffset, List<T>> _buckets = new();
	private readonly object _sync = new();
	private CancellationTokenSource _monitorCancellation;
	private Task _monitor;

	public delegate Task QueueItemAvailableHandler(DateTimeOffset actionTime, T item);

	/// <summary>Raised with each item the monitor takes out; each handler is awaited.</summary>
	public event QueueItemAvailableHandler QueueItemAvailable;

	public bool IsStarted
	{
		get { lock (_sync) return _monitor != null; }
	}

	public void Enqueue(DateTimeOffset actionTime, T item)
	{
		lock (_sync)
		{
			if (!_buckets.TryGetValue(actionTime, out List<T> bucket))
			{
				_buckets[actionTime] = bucket = new List<T>();
			}

			bucket.Add(item);
		}
	}

	/// <summary>The number of items queued.</summary>
	public int Count()
	{
		lock (_sync) return _buckets.Values.Sum(bucket => bucket.Count);
	}

	/// <summary>The number of items due at the time.</summary>
	public int CountBucket(DateTimeOffset actionTime)
	{
		lock (_sync) return _buckets.TryGetValue(actionTime, out List<T> bucket) ? bucket.Count : 0;
	}

	/// <summary>Takes out every item that matches; returns how many.</summary>
	public int RemoveWhere(Func<T, bool> predicate)
	{
		lock (_sync)
		{
			int removed = 0;
			foreach (DateTimeOffset time in _buckets.Keys.ToList())
			{
				removed += _buckets[time].RemoveAll(item => predicate(item));
				if (_buckets[time].Count == 0)
				{
					_buckets.Remove(time);
				}
			}

			return removed;
		}
	}

	/// <summary>Takes out the earliest item that matches, with its time.</summary>
	public bool TryPopWhere(Func<T, bool> predicate, out (DateTimeOffset ActionTime, T Item) result)
	{
		lock (_sync)
		{
			foreach (KeyValuePair<DateTimeOffset, List<T>> bucket in _buckets)
			{
				int index = bucket.Value.FindIndex(item => predicate(item));
				if (index < 0)
				{
					continue;
				}

				result = (bucket.Key, bucket.Value[index]);
				bucket.Value.RemoveAt(index);
				if (bucket.Value.Count == 0)
				{
					_buckets.Remove(bucket.Key);
				}

				return true;
			}
		}

		result = default;
		return false;
	}

	/// <summary>
	/// Starts the monitor (again, when started): every interval, when canRaise says so, the items
	/// due by the time manager's now are handed out.
	/// </summary>
	public void StartMonitor(TimeSpan interval, Func<Task<bool>> canRaise, ITimeManager timeManager)
	{
		Stop(CancellationToken.None);
		lock (_sync)
		{
			_monitorCancellation = new CancellationTokenSource();
			CancellationToken ct = _monitorCancellation.Token;
			_monitor = Task.Run(() => MonitorAsync(interval, canRaise, timeManager, ct));
		}
	}

	/// <summary>Stops the monitor; waits for a tick in progress to end unless the token is cancelled first.</summary>
	public void Stop(CancellationToken ct)
	{
		Task monitor;
		lock (_sync)
		{
			monitor = _monitor;
			_monitorCancellation?.Cancel();
			_monitorCancellation = null;
			_monitor = null;
		}

		try
		{
			monitor?.Wait(ct);
		}
		catch (OperationCanceledException)
		{
		}
	}

	public IEnumerator<KeyValuePair<DateTimeOffset, List<T>>> GetEnumerator()
	{
		lock (_sync)
		{
			return _buckets.Select(bucket => new KeyValuePair<DateTimeOffset, List<T>>(bucket.Key, bucket.Value.ToList())).ToList().GetEnumerator();
		}
	}

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	private async Task MonitorAsync(TimeSpan interval, Func<Task<bool>> canRaise, ITimeManager timeManager, CancellationToken ct)
	{
		while (!ct.IsCancellationRequested)
		{
			try
			{
				await Task.Delay(interval, ct);
			}
			catch (OperationCanceledException)
			{
				return;
			}

			if (!await canRaise())
			{
				continue;
			}

			DateTimeOffset now = timeManager.GetCurrentUtcTime();
			List<(DateTimeOffset, T)> due = new();
			lock (_sync)
			{
				foreach (DateTimeOffset time in _buckets.Keys.TakeWhile(time => time <= now).ToList())
				{
					due.AddRange(_buckets[time].Select(item => (time, item)));
					_buckets.Remove(time);
				}
			}

			foreach ((DateTimeOffset time, T item) in due)
			{
				foreach (QueueItemAvailableHandler handler in QueueItemAvailable?.GetInvocationList() ?? new Delegate[0])
				{
					try
					{
						await handler(time, item);
					}
					catch (Exception)
					{
						// A failing handler does not keep the others, or the next items, from their turn.
					}
				}
			}
		}
	}
}
