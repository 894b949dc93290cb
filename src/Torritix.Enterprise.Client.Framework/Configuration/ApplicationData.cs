using System;
using System.IO;

namespace Torritix.Enterprise.Client.Framework.Configuration
{
    /// <summary>
    /// Where the optimizer keeps its files: the data folder is
    /// CommonApplicationData\[DataFolderName]\TorritixOptimizer, DataFolderName being the value
    /// under HKLM\SOFTWARE\Torritix\TorritixOptimizer (none by default); the install folder is the
    /// service's own folder.
    /// </summary>
    public static class ApplicationData
    {
        private const string DATA_FOLDER_NAME_VALUE = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\TorritixOptimizer\DataFolderName";

        public static string LocalFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            Convert.ToString(Obviria.FrameworkCore.Storage.Registry.GetValue(DATA_FOLDER_NAME_VALUE, string.Empty)),
            "TorritixOptimizer");

        /// <summary>
        /// Holds the product's environment configuration (Environment\*.cfg).
        /// </summary>
        public static string EnvironmentFolder => Path.Combine(LocalFolder, "Environment");

        public static string InstallFolder => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The path of a file in the data folder; a name may hold a folder ("Environment\x.cfg").
        /// </summary>
        public static string GetLocalPathName(string name)
        {
            return Path.Combine(LocalFolder, name.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
