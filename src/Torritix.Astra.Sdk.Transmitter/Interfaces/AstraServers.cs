namespace Torritix.Astra.Sdk.Transmitter.Interfaces
{
    /// <summary>
    /// Known server environments.
    /// </summary>
    public static class AstraServers
    {
        /// <summary>
        /// Test environment of Astra server.
        /// </summary>
        public const string Test = "https://agent.api.astra-test.example/";

        /// <summary>
        /// Pre-Prod environment of Astra server.
        /// </summary>
        public const string PreProd = "https://agent.api.astra-stage.example/";

        /// <summary>
        /// Production environment of Astra server.
        /// </summary>
        public const string Production = "https://agent.api.astra.example/";
    }
}
