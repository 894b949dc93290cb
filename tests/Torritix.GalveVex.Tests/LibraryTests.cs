using System;
using System.Collections.Generic;
using Torritix.GalveVex.AnalyticsDatatypes;
using Torritix.GalveVex.Client.Analytics;
using Torritix.GalveVex.Common.Utilities.Helpers;
using Torritix.GalveVex.Datatypes;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Xunit;
using Event = Torritix.GalveVex.Common.Utilities.Helpers.StateTimeEstimationHelper.Event;
using Reason = Torritix.GalveVex.Common.Utilities.Helpers.StateTimeEstimationHelper.StateContext.Reason;

namespace Torritix.GalveVex.Tests
{
    /// <summary>The libraries' calls as their callers make them.</summary>
    public class LibraryTests
    {
        private static readonly DateTimeOffset Ten = new DateTimeOffset(2024, 5, 6, 10, 0, 0, TimeSpan.Zero);

        [Fact]
        public void EstimateSplitsAStateChangeBetweenSamplesAtTheMidpoint()
        {
            var events = new List<(DateTimeOffset, Event, TimeSpan?)>
            {
                (Ten.AddMinutes(20), Event.State2, null),
                (Ten, Event.StartUp, null),
                (Ten.AddMinutes(10), Event.State1, TimeSpan.FromMinutes(5)),
                (Ten.AddMinutes(30), Event.CloseDown, null)
            };

            var (state1, state2, abnormal) = StateTimeEstimationHelper.Estimate(Ten, Ten.AddHours(1), events, TimeSpan.FromMinutes(1), null);

            var first = Assert.Single(state1.Sessions);
            Assert.Equal((Ten, Ten.AddMinutes(15), Reason.PowerUp, Reason.ImplicitStateChange, TimeSpan.FromMinutes(15)),
                (first.StartTime, first.EndTime, first.StartReason, first.EndReason, first.EstimatedLength));
            var second = Assert.Single(state2.Sessions);
            Assert.Equal((Ten.AddMinutes(15), Ten.AddMinutes(30), Reason.PowerDown, TimeSpan.FromMinutes(15)),
                (second.StartTime, second.EndTime, second.EndReason, second.EstimatedLength));
            Assert.Equal(1, state2.TransitionCount);
            Assert.Null(abnormal);
        }

        [Fact]
        public void EstimateRefusesNoEvents()
        {
            Assert.Throws<ArgumentException>(() => StateTimeEstimationHelper.Estimate(Ten, Ten, new (DateTimeOffset, Event, TimeSpan?)[0], TimeSpan.FromMinutes(1), null));
        }

        [Fact]
        public void DatatypeIdMapperFindsTheTypesOfBothDatatypeAssemblies()
        {
            Assert.Equal(typeof(BatteryStaticData), DatatypeIdMapper.DatatypeToType(new BatteryStaticData().Metadata.DatatypeId));
            Assert.Equal(typeof(BatteryAnalysis), DatatypeIdMapper.DatatypeToType(new BatteryAnalysis().Metadata.DatatypeId));
            Assert.Throws<KeyNotFoundException>(() => DatatypeIdMapper.DatatypeToType(DatatypeId.New()));
        }
    }
}
