using System;
using System.Collections.Generic;
using System.Globalization;
using NGA.Manager.Interfaces;
using NGA.NotificationPlugin;
using Torritix.Client.Framework.Common;
using Xunit;

namespace NGA.NotificationManager.Tests
{
    /// <summary>
    /// The rules the notification pipeline rests on.
    /// </summary>
    public class RuleTests
    {
        [Theory]
        [InlineData(null, LatestResponseType.RemoveAcknowledged, true)]
        [InlineData(LatestResponseType.NewAcknowledged, LatestResponseType.UpdateAcknowledged, true)]
        [InlineData(LatestResponseType.UpdateAcknowledged, LatestResponseType.UpdateAcknowledged, true)]
        [InlineData(LatestResponseType.UpdateAcknowledged, LatestResponseType.ActivatedHistory, true)]
        [InlineData(LatestResponseType.NewAcknowledged, LatestResponseType.NewAcknowledged, false)]
        [InlineData(LatestResponseType.UpdateAcknowledged, LatestResponseType.NewAcknowledged, false)]
        [InlineData(LatestResponseType.RemoveAcknowledged, LatestResponseType.ActivatedHistory, false)]
        [InlineData(LatestResponseType.ActivatedHistory, LatestResponseType.RemoveAcknowledged, false)]
        public void LatestResponseTypeTransitions(LatestResponseType? current, LatestResponseType next, bool valid)
        {
            Assert.Equal(valid, current.IsValidateTransition(next));
        }

        [Fact]
        public void LocaleHelperTakesTheCultureThenItsParentThenTheDefault()
        {
            var operation = new NotificationOperationInternal(new NotificationParameters(Guid.NewGuid(), Guid.NewGuid(), "S-1"),
                new BodyParameters("default", null), null,
                new Dictionary<CultureInfo, BodyParameters>
                {
                    [new CultureInfo("de")] = new BodyParameters("de", null),
                    [new CultureInfo("de-CH")] = new BodyParameters("de-CH", null)
                });

            Assert.Equal("de-CH", Heading(operation, "de-CH"));
            Assert.Equal("de", Heading(operation, "de-AT"));
            Assert.Equal("default", Heading(operation, "ja-JP"));
        }

        private static string Heading(NotificationOperationInternal operation, string culture) =>
            ((NotificationOperation)LocaleHelper.GetLocalizedNotification(operation, new CultureInfo(culture), new NullLog())).BodyParameters.Heading;

        private sealed class NullLog : ILog
        {
            public void Trace(string message) { }
            public void Trace(Exception exception, string message) { }
            public void Debug(string message) { }
            public void Info(string message) { }
            public void Warning(string message) { }
            public void Error(string message) { }
            public void Error(Exception exception, string message) { }
            public void Error(string message, Exception exception) { }
        }
    }
}
