namespace Torritix.Optimizer.Plugin.AppPerformance.PrestosThree
{
    /// <summary>
    /// A tracked foreground process and its processor use in percent of the sampling interval.
    /// </summary>
    internal sealed class PrestosThreeProcess
    {
        public string procName;
        public float procUsage;

        public PrestosThreeProcess(string name, int usage)
        {
            procName = name;
            procUsage = usage;
        }
    }
}
