using System;
using System.IO;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Folders the framework's programs share, under the common application data folder.
    /// </summary>
    public static class KnownFolders
    {
        private static readonly string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix");

        public static string Logs { get; } = Path.Combine(Root, "Logs");

        /// <summary>Data kept per client application.</summary>
        public static string Clients { get; } = Path.Combine(Root, "Clients");
    }
}
