using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Request;
using Xunit;

namespace Torritix.Enterprise.Client.Framework.Contract.Tests
{
    public class ClientPermissionTests
    {
        /// <summary>
        /// The WCF channel of the call; only its presence matters.
        /// </summary>
        private sealed class ChannelProxy : RealProxy
        {
            public ChannelProxy() : base(typeof(IContextChannel))
            {
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        private sealed class PipeRequest : System.ServiceModel.Channels.RequestContext
        {
            public PipeRequest(Message message) => RequestMessage = message;

            public override Message RequestMessage { get; }

            public override void Abort() { }
            public override void Close() { }
            public override void Close(TimeSpan timeout) { }
            public override void Reply(Message message) { }
            public override void Reply(Message message, TimeSpan timeout) { }
            public override IAsyncResult BeginReply(Message message, AsyncCallback callback, object state) => null;
            public override IAsyncResult BeginReply(Message message, TimeSpan timeout, AsyncCallback callback, object state) => null;
            public override void EndReply(IAsyncResult result) { }
        }

        /// <summary>
        /// Runs the action inside a WCF call from a client account with no built-in role (level
        /// Guest).
        /// </summary>
        private static void InGuestCall(Action action)
        {
            var message = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:settings");
            message.Headers.Add(MessageHeader.CreateHeader(ExternalRequestContext.HEADER_NAME, ExternalRequestContext.HEADER_NAMESPACE, "S-1-5-21-1004336348-1177238915-682003330-1001"));
            OperationContext.Current = new OperationContext((IContextChannel)new ChannelProxy().GetTransparentProxy()) { RequestContext = new PipeRequest(message) };
            try
            {
                action();
            }
            finally
            {
                OperationContext.Current = null;
            }
        }

        [Fact]
        public void Demand_ExternalCallerBelowLevel_IsRefused()
        {
            InGuestCall(() =>
            {
                using (Request.RequestContext.Create(new ClientInfo("Client", new Version(1, 0))))
                {
                    Assert.Throws<UnauthorizedAccessException>(() => ClientPermission.Demand(ClientPermissionLevel.User));
                }
            });
        }

        [Fact]
        public void Demand_InternalCallerInTheSameCall_Passes()
        {
            // The request context decides, not the WCF call it runs in.
            InGuestCall(() =>
            {
                using (Request.RequestContext.Create(typeof(IContract)))
                {
                    Assert.Null(Record.Exception(() => ClientPermission.Demand(ClientPermissionLevel.Administrator)));
                }
            });
        }
    }
}
