/*
 * Defines the four plugin-name lists read from the plugins config file: Bootstrap, Unlicensed,
 * Licensed and Blocked. Each property reads or writes the config entry named after itself, passing
 * an empty array as the default.
 */
using Torritix.Obviria.Configuration;

namespace Torritix.Enterprise.Client.Framework.Agent
{
	internal sealed class Plugins : Config<Plugins>
	{
		public static ConfigValue<string[]> Bootstrap
		{
			get
			{
				return Plugins.Get(new string[0], nameof(Bootstrap));
			}

			set
			{
				Plugins.Set(value, nameof(Bootstrap));
			}
		}

		public static ConfigValue<string[]> Unlicensed
		{
			get
			{
				return Plugins.Get(new string[0], nameof(Unlicensed));
			}

			set
			{
				Plugins.Set(value, nameof(Unlicensed));
			}
		}

		public static ConfigValue<string[]> Licensed
		{
			get
			{
				return Plugins.Get(new string[0], nameof(Licensed));
			}

			set
			{
				Plugins.Set(value, nameof(Licensed));
			}
		}

		public static ConfigValue<string[]> Blocked
		{
			get
			{
				return Plugins.Get(new string[0], nameof(Blocked));
			}

			set
			{
				Plugins.Set(value, nameof(Blocked));
			}
		}
	}
}
