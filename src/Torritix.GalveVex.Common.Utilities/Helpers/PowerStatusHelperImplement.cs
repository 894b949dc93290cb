/*
 * Reads the system power status through Kernel32 GetSystemPowerStatus and reduces it to online,
 * offline or unknown. A failed call, an unknown line status or any thrown exception all yield
 * unknown.
 */
using Torritix.GalveVex.Datatypes;
using static PInvoke.Kernel32;

namespace Torritix.GalveVex.Common.Utilities.Helpers;

internal class PowerStatusHelperImplement : IPowerStatusHelper
{
	public PowerStatus GetCurrentPowerStatus()
	{
		try
		{
			SystemPowerStatus systemPowerStatus = new SystemPowerStatus();
			if (!GetSystemPowerStatus(systemPowerStatus) || systemPowerStatus.ACLineStatus == ACLineStatus.Unknown)
			{
				return PowerStatus.Unknown;
			}
			return (systemPowerStatus.ACLineStatus == ACLineStatus.Online) ? PowerStatus.OnLine : PowerStatus.OffLine;
		}
		catch (Exception)
		{
			return PowerStatus.Unknown;
		}
	}
}
