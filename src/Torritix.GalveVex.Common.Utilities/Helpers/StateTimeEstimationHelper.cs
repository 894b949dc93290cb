/*
 * Reconstructs time spent in two states from timestamped events and records per-state sessions
 * with estimated active time. Events are sorted and walked once, and each gap since the previous
 * event is credited to the current context, capped at twice the sample interval. Time seen before
 * any state event goes to a separate context. That context is moved into the first state seen, or
 * returned as abnormal if none appears.
 */
namespace Torritix.GalveVex.Common.Utilities.Helpers;

public class StateTimeEstimationHelper
{
	public enum Event
	{
		None,
		StartUp,
		CloseDown,
		LandMark,
		State1 = 4,
		State2,
		State1ToState2,
		State2ToState1
	}

	private enum State
	{
		None,
		State1 = 4,
		State2
	}

	public class StateContext
	{
		public enum Reason
		{
			NotSpecified,
			ImplicitStart,
			ImplicitEnd,
			ImplicitStateChange,
			StateChange,
			PowerUp,
			PowerDown
		}

		/// <summary>
		/// EstimatedLength is the credited time, which can be shorter than EndTime minus StartTime
		/// when gaps were capped.
		/// </summary>
		public record Session(DateTimeOffset StartTime, DateTimeOffset EndTime, Reason StartReason, Reason EndReason, TimeSpan EstimatedLength);

		public int TransitionCount;

		public List<Session> Sessions = new List<Session>();

		private TimeSpan _timeLength = TimeSpan.Zero;

		private Reason _startReason;

		private DateTimeOffset _startTime;

		internal TimeSpan AddTimeLength(TimeSpan length)
		{
			return _timeLength += length;
		}

		internal void StartSession(Reason startReason, DateTimeOffset startTime)
		{
			_startReason = startReason;
			_startTime = startTime;
		}

		/// <summary>
		/// A session is recorded only if StartSession ran since the last reset; either way the
		/// total is cleared, so time added outside a started session is discarded.
		/// </summary>
		internal void DoneSession(Reason endReason, DateTimeOffset endTime)
		{
			if (_startReason != Reason.NotSpecified)
			{
				Sessions.Add(new Session(_startTime, endTime, _startReason, endReason, _timeLength));
			}
			_timeLength = TimeSpan.Zero;
			_startReason = Reason.NotSpecified;
		}
	}

	public static (StateContext state1, StateContext state2, StateContext abnormal) Estimate(DateTimeOffset fromTime, DateTimeOffset toTime, IEnumerable<(DateTimeOffset timestamp, Event @event, TimeSpan? sampleInterval)> events, TimeSpan defaultInterval, Action<string>? logger)
	{
		ArgumentNullException.ThrowIfNull(events, "events");
		if (!events.Any())
		{
			throw new ArgumentException("'events' should not be empty");
		}
		(DateTimeOffset timestamp, Event @event, TimeSpan? sampleInterval)[] array = events.OrderBy(x => x.timestamp).ToArray();
		// The first event with its own interval sets the initial interval, else defaultInterval;
		// the cap is twice that, e.g. 10 s gives 20 s.
		TimeSpan? timeSpan = array.Where(i => i.sampleInterval.HasValue).Select(i => i.sampleInterval).FirstOrDefault();
		TimeSpan timeSpan2 = timeSpan ?? defaultInterval;
		TimeSpan timeSpan3 = TimeSpan.FromTicks((long)Math.Round(timeSpan2.Ticks * 2.0));
		Dictionary<State, StateContext> dictionary = new Dictionary<State, StateContext>
		{
			{
				State.State1,
				new StateContext()
			},
			{
				State.State2,
				new StateContext()
			}
		};
		// stateContext collects pre-state time, stateContext2 is the context receiving time, flag
		// marks an open session, and dateTimeOffset is the previous timestamp.
		StateContext stateContext = new StateContext();
		StateContext stateContext2 = stateContext;
		bool flag = false;
		State state = State.None;
		DateTimeOffset? dateTimeOffset = null;
		for (int num = 0; num < array.Length; num++)
		{
			Event @event = array[num].@event;
			DateTimeOffset timestamp = array[num].timestamp;
			timeSpan = array[num].sampleInterval;
			if (timeSpan.HasValue)
			{
				timeSpan2 = timeSpan.GetValueOrDefault();
				timeSpan3 = TimeSpan.FromTicks((long)Math.Round(timeSpan2.Ticks * 2.0));
			}
			// The gap is zero for the first event and capped, so with a 10 s interval a 45 s gap
			// credits 20 s.
			TimeSpan length = (dateTimeOffset.HasValue ? (timestamp - dateTimeOffset.Value) : TimeSpan.Zero);
			if (length > timeSpan3)
			{
				length = timeSpan3;
			}
			// A non-power event outside a session opens one, backdated one interval but not before
			// fromTime or the previous event. For example, an event at 12:00:10 with a 10 s
			// interval and fromTime 12:00:05 starts at 12:00:05 with 5 s.
			if (!flag && @event != Event.StartUp && @event != Event.CloseDown)
			{
				DateTimeOffset dateTimeOffset2 = timestamp - timeSpan2;
				if (dateTimeOffset2 < fromTime)
				{
					dateTimeOffset2 = fromTime;
				}
				if (dateTimeOffset.HasValue && dateTimeOffset2 < dateTimeOffset.Value)
				{
					dateTimeOffset2 = dateTimeOffset.Value;
				}
				length = timestamp - dateTimeOffset2;
				flag = true;
				stateContext2.StartSession(StateContext.Reason.ImplicitStart, dateTimeOffset2);
			}
			if (@event == Event.State1 || @event == Event.State2)
			{
				State state2 = (State)@event;
				if (state != state2)
				{
					// The pre-state context, including its open session, replaces this state's
					// fresh context.
					if (state == State.None)
					{
						stateContext2.AddTimeLength(length);
						dictionary[state2] = stateContext;
						stateContext = null;
						stateContext2 = dictionary[state2];
					}
					else
					{
						// The boundary is the midpoint of the raw gap and the capped length is
						// split evenly: a 60 s gap with a 20 s cap ends at +30 s crediting 10 s
						// each.
						DateTimeOffset endTime = dateTimeOffset.Value + TimeSpan.FromTicks((long)Math.Round((timestamp - dateTimeOffset.Value).Ticks / 2.0));
						stateContext2.AddTimeLength(TimeSpan.FromTicks((long)Math.Round(length.Ticks / 2.0)));
						stateContext2.DoneSession(StateContext.Reason.ImplicitStateChange, endTime);
						stateContext2 = dictionary[state2];
						stateContext2.TransitionCount++;
						stateContext2.StartSession(StateContext.Reason.ImplicitStateChange, endTime);
						stateContext2.AddTimeLength(TimeSpan.FromTicks((long)Math.Round(length.Ticks / 2.0)));
					}
					state = state2;
				}
				else
				{
					stateContext2.AddTimeLength(length);
				}
			}
			else if (@event == Event.State1ToState2 || @event == Event.State2ToState1)
			{
				// With no prior state, the pre-state context becomes the source state's context
				// and closes at this timestamp.
				stateContext2.AddTimeLength(length);
				State state3 = (@event == Event.State1ToState2) ? State.State2 : State.State1;
				if (state == State.None)
				{
					State state4 = (@event == Event.State1ToState2) ? State.State1 : State.State2;
					dictionary[state4] = stateContext;
					stateContext.DoneSession(StateContext.Reason.StateChange, timestamp);
					stateContext = null;
				}
				else if (state != state3)
				{
					stateContext2.DoneSession(StateContext.Reason.StateChange, timestamp);
				}
				stateContext2 = dictionary[state3];
				stateContext2.TransitionCount++;
				stateContext2.StartSession(StateContext.Reason.StateChange, timestamp);
				state = state3;
			}
			else if (@event == Event.CloseDown)
			{
				if (flag)
				{
					stateContext2.AddTimeLength(length);
					stateContext2.DoneSession(StateContext.Reason.PowerDown, timestamp);
					flag = false;
				}
			}
			else if (@event == Event.StartUp)
			{
				// Start-up inside a session only adds time; otherwise it opens one at its own
				// timestamp without backdating.
				if (flag)
				{
					stateContext2.AddTimeLength(length);
				}
				else
				{
					flag = true;
					stateContext2.StartSession(StateContext.Reason.PowerUp, timestamp);
				}
			}
			else if (@event == Event.LandMark)
			{
				stateContext2.AddTimeLength(length);
			}
			dateTimeOffset = timestamp;
		}
		// An open session is extended one interval past the last event, clipped to toTime, then
		// closed.
		if (flag)
		{
			DateTimeOffset value = dateTimeOffset.Value;
			DateTimeOffset dateTimeOffset3 = value + timeSpan2;
			if (dateTimeOffset3 > toTime)
			{
				dateTimeOffset3 = toTime;
			}
			TimeSpan length2 = dateTimeOffset3 - value;
			stateContext2.AddTimeLength(length2);
			stateContext2.DoneSession(StateContext.Reason.ImplicitEnd, dateTimeOffset3);
		}
		// abnormal is null once any state or transition event was seen.
		return (state1: dictionary[State.State1], state2: dictionary[State.State2], abnormal: stateContext);
	}
}
