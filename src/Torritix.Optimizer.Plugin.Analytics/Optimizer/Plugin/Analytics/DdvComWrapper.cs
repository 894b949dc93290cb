/*
 * Forwards calls to the data vault COM object through one process-wide instance, which is created
 * on the first access to Instance. Each method creates a fresh DDVComInterface2 and casts it to
 * the interface that owns the call, so no COM object is held between calls.
 */
using Torritix.DataVault.CollectorAPI;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Optimizer.Plugin.Analytics
{
    /// <summary>
    /// Wrapper of DDVComInterface2
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class DdvComWrapper : IDdvComWrapper
    {
        /// <summary>
        /// Private, so the Lazy field is the only way to get an instance.
        /// </summary>
        private DdvComWrapper() { }

        public static IDdvComWrapper Instance => _Instance.Value;
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs this factory once, even when the first accesses
        /// happen at the same time.
        /// </summary>
        private static readonly Lazy<IDdvComWrapper> _Instance = new Lazy<IDdvComWrapper>(() =>
        {
            return new DdvComWrapper();
        });

        public string GetInstallationFolder()
        {
            DDVComInterface2 pDPCom = new DDVComInterface2();
            return pDPCom.GetInstallationFolder();
        }

        public IDDVPeriodic2 GetPeriodicInstance()
        {
            DDVComInterface2 pDPCom = new DDVComInterface2();
            return ((IDDVRawPeriodicInterface2)pDPCom).GetPeriodicInstance();
        }

        public void TurnOnPerformanceMode(string clientName)
        {
            DDVComInterface2 pDPCom = new DDVComInterface2();
            ((IDDVConfig2)pDPCom).TurnOnPerformanceMode(clientName);
        }

        public void TurnOffPerformanceMode(string clientName)
        {
            DDVComInterface2 pDPCom = new DDVComInterface2();
            ((IDDVConfig2)pDPCom).TurnOffPerformanceMode(clientName);
        }
    }
}
