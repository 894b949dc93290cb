using System.Diagnostics;

namespace Torritix.GalveVex.Common.Utilities;

/// <summary>Measures how long a piece of work takes.</summary>
public sealed class Performance
{
	/// <summary>The time the last measured work took.</summary>
	public TimeSpan ExecutionTimeSpan { get; private set; }

	public async Task<T> MeasureExecutionAsync<T>(Func<Task<T>> work)
	{
		Stopwatch stopwatch = Stopwatch.StartNew();
		try
		{
			return await work();
		}
		finally
		{
			ExecutionTimeSpan = stopwatch.Elapsed;
		}
	}
}
