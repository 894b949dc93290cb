namespace Torritix.Optimizer.Endpoint
{
    /// <summary>
    /// The command routers of the optimizer service. An id is also the appSettings key that holds
    /// the router's address, in the service's configuration and in each client's.
    /// </summary>
    public static class TorritixOptimizerCommandRouterId
    {
        /// <summary>The router of the service itself, which serves every plugin's contract.</summary>
        public const string System = "TorritixOptimizer.CommandRouter.System";
    }
}
