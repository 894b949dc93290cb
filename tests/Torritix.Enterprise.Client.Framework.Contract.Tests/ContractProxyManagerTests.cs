using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.BasicSample;
using Torritix.Enterprise.Client.Framework.Contract.ClientProxy;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.ServiceProxy;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Request;
using Xunit;

namespace Torritix.Enterprise.Client.Framework.Contract.Tests
{
    public class ContractProxyManagerTests
    {
        private interface ICaller : IContract
        {
        }

        public interface IWithoutProxy : IContract
        {
        }

        private sealed class Callee : IBasicSample
        {
            public List<string> Log { get; } = new List<string>();

            public void Initialize()
            {
            }

            public bool SampleMethod(bool sampleFlag)
            {
                Log.Add(RequestContext.IsInternal(out var context) ? "call from " + context.ContractType.Name : "call outside internal context");
                return !sampleFlag;
            }

            public void OnUserAction(ActionInfo actionInfo)
            {
            }

            public PluginStateInfo GetPluginState() => PluginStateInfo.Active;
        }

        [Fact]
        public void CreateProxy_ActivatesCalleeThenForwardsCallInsideCallersInternalContext()
        {
            var callee = new Callee();

            var proxy = ContractProxyManager.CreateProxy<IBasicSample>(typeof(ICaller), callee, contract => callee.Log.Add("activate " + contract.Name));
            var result = proxy.SampleMethod(true);

            Assert.False(result);
            Assert.Equal(new[] { "activate IBasicSample", "call from ICaller" }, callee.Log);
            Assert.True(RequestContext.IsUndefined());
        }

        [Fact]
        public void CreateProxy_ContractWithoutProxy_ThrowsProxyNotFound()
        {
            Assert.Throws<ProxyNotFoundException>(() => ContractProxyManager.CreateProxy<IWithoutProxy>(typeof(ICaller), null, contract => { }));
        }
    }
}
