// Stands in for the IntelConnectPrivacy part of the Intel connectivity SDK: reads the Windows
// location-services switch and the Windows release from the host.
using System;

namespace IntelConnectPrivacy
{
	public static class LocationPrivacyHelper
	{
		/// <summary>True when the location capability consent of the machine is "Allow".</summary>
		public static bool isLocationServicesToggleOn()
		{
			try
			{
				using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location"))
				{
					return (key?.GetValue("Value") as string) == "Allow";
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>True on Windows 11 24H2 (build 26100) or later.</summary>
		public static bool isOS_24H2()
		{
			return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Build >= 26100;
		}
	}
}
