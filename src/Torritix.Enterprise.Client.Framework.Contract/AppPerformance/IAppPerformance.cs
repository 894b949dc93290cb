using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;

namespace Torritix.Enterprise.Client.Framework.Contract.AppPerformance
{
    /// <summary>
    /// Foreground prioritisation and adaptive workload optimization; takes DTP subscription data.
    /// </summary>
    public interface IAppPerformance : IContract, IDtpCallback
    {
        Result RestoreToDefault();

        void SetForegroundProcessChanged(int processId);

        bool IsPrestos3Supported();
    }
}
