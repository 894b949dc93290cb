/*
 * Reads the plugin lists from an XML config file into the Plugins settings and answers which
 * contract names to load. The constructor requires the file to exist, resets all Plugins values
 * and then imports the file, so the lists reflect only that file. Each query reads the current
 * settings and treats a missing list as empty. Names in the exclusion list are dropped from the
 * load lists on top of blocked ones.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Transform;

namespace Torritix.Enterprise.Client.Framework.Agent
{
	public sealed class PluginSourcesManager : IPluginSourcesManager
	{
		private readonly IList<string> _ExclusionList;

		public PluginSourcesManager(string configPathName, IList<string> exclusionList = null)
		{
			if (!new FileInfo(configPathName).Exists)
			{
				throw new FileNotFoundException("Plugins config file not found");
			}
			_ExclusionList = exclusionList ?? new List<string>();
			ReloadConfig(configPathName);
		}

		public IEnumerable<string> GetPlugins()
		{
			string[] licensed = (string[])Plugins.Licensed ?? new string[0];
			string[] unlicensed = (string[])Plugins.Unlicensed ?? new string[0];
			string[] blocked = (string[])Plugins.Blocked ?? new string[0];

			// Unlicensed names come before licensed ones. Except also drops duplicates, so a name
			// listed twice appears once.
			return unlicensed.Concat(licensed).Except(blocked).Except(_ExclusionList); // Plugins that are not blocked
		}

		public IEnumerable<string> GetBootstrapPlugins()
		{
			return (string[])Plugins.Bootstrap ?? new string[0];
		}

		/// <summary>
		/// The file keeps one Licensed list, which either license type unlocks; blocked and
		/// excluded names are left out as in GetPlugins.
		/// </summary>
		public IEnumerable<string> GetLicensedPlugins(LicenseType licenseType)
		{
			string[] licensed = (string[])Plugins.Licensed ?? new string[0];
			return licensed.Except(GetBlockedPlugins()).Except(_ExclusionList);
		}

		public IEnumerable<string> GetBlockedPlugins()
		{
			return (string[])Plugins.Blocked ?? new string[0];
		}

		private static void ReloadConfig(string configPathName)
		{
			ConfigManager.ResetAll(typeof(Plugins), true);
			using (Stream stream = File.OpenRead(configPathName))
			{
				ConfigManager.Import(typeof(Plugins), new XmlImporter(stream, false), true);
			}
		}
	}
}
