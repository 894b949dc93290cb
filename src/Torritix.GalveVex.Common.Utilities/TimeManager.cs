namespace Torritix.GalveVex.Common.Utilities;

/// <summary>The clock, as schedules read it.</summary>
public interface ITimeManager
{
	DateTimeOffset GetCurrentUtcTime();

	/// <summary>The local time zone's offset from UTC now.</summary>
	TimeSpan GetTimeZoneOffset();
}

public sealed class TimeManager : ITimeManager
{
	public DateTimeOffset GetCurrentUtcTime() => DateTimeOffset.UtcNow;

	public TimeSpan GetTimeZoneOffset() => TimeZoneInfo.Local.GetUtcOffset(DateTimeOffset.UtcNow);
}
