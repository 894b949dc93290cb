using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PInvoke;
using Torritix.GalveVex.Plugins.SystemNotification;
using Torritix.GalveVex.Plugins.SystemNotification.Events;
using Torritix.GalveVex.Plugins.SystemNotification.Providers;
using Xunit;
using LidState = Torritix.GalveVex.Plugins.SystemNotification.Events.LidStateChangedEvent.LidState;

namespace Torritix.GalveVex.Collectors.Tests
{
    public class ProviderTests
    {
        /// <summary>Feeds lid states as the lid message would.</summary>
        private sealed class Lid : LidStateChangedEventProvider
        {
            public void Raise(LidState state) => OnEventDelivery(new LidStateChangedEvent(state, null, new[] { (byte)state }));
        }

        [Fact]
        public void LidProvider_ReplaysTheLastStateOnceToUsersThatAskedForIt()
        {
            var provider = new Lid();
            var delivered = new List<(Guid, LidState)>();
            provider.EventDelivered += (e, user) => delivered.Add((user.Value, ((LidStateChangedEvent)e).State));
            Guid asking = Guid.NewGuid(), silent = Guid.NewGuid();
            provider.OnUserHandlerRegistration(asking, new object[] { new LidStateChangedEvent.UserArgument { RequestCurrentStateEvent = true } });
            provider.OnUserHandlerRegistration(silent, null);
            Assert.Throws<ArgumentException>(() => provider.OnUserHandlerRegistration(Guid.NewGuid(), new object[] { true }));

            provider.Raise(LidState.Close);
            provider.OnUserActivation(asking, null);
            provider.OnUserActivation(silent, null);
            provider.OnUserActivation(asking, null);
            Assert.Equal(new[] { (asking, LidState.Close) }, delivered);

            provider.OnUserHandlerDeregistration(asking, null);
            provider.Raise(LidState.Open);
            Assert.Equal(new[] { (asking, LidState.Close), (silent, LidState.Open) }, delivered);
        }

        [Fact]
        public void SuspendResumeProvider_DeliversTheWorkersMessageToAllUsers()
        {
            var provider = new SuspendResumeNotificationProvider();
            var delivered = new List<(BaseEvent, Guid?)>();
            provider.EventDelivered += (e, user) => delivered.Add((e, user));

            // As the worker's side serializes its InterMessage record.
            provider.OnPrivateMessageReceived(JsonConvert.SerializeObject(new
            {
                win32Msg = new Win32MessageArgument(User32.Constants.WM_POWERBROADCAST, User32.Constants.PBT_APMRESUMEAUTOMATIC, 0),
                type = SuspendResumeNotificationEvent.SuspendResumeType.Resume
            }));

            var (evt, user) = Assert.Single(delivered);
            Assert.Null(user);
            var resume = Assert.IsType<SuspendResumeNotificationEvent>(evt);
            Assert.Equal(SuspendResumeNotificationEvent.SuspendResumeType.Resume, resume.Type);
            Assert.Equal((ulong)User32.Constants.PBT_APMRESUMEAUTOMATIC, resume.Message.WParam);
        }
    }
}
