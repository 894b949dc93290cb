using System.Threading;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;

namespace Torritix.GalveVex.Common.Utilities.Extensions;

public static class SemaphoreSlimExtensions
{
	/// <summary>Enters the semaphore; disposing the result leaves it.</summary>
	public static async Task<IDisposable> DisposableWaitAsync(this SemaphoreSlim semaphore, CancellationToken ct)
	{
		await semaphore.WaitAsync(ct);
		return new Disposable(() => semaphore.Release());
	}
}

public static class DateTimeOffsetExtensions
{
	/// <summary>
	/// The calendar date of the time, in the offset the time carries: net48 has no DateOnly, so a
	/// DateTime at midnight.
	/// </summary>
	public static DateTime ToDateOnly(this DateTimeOffset time) => time.Date;

	/// <summary>Midnight of the date at the given offset from UTC.</summary>
	public static DateTimeOffset ToLocalMidnight(this DateTime date, TimeSpan offset) => new DateTimeOffset(date.Date, offset);
}
