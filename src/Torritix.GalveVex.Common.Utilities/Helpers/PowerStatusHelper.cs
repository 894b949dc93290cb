/*
 * Static entry point that forwards power-status queries to one shared implementation instance.
 */
using Torritix.GalveVex.Datatypes;

namespace Torritix.GalveVex.Common.Utilities.Helpers;

public class PowerStatusHelper
{
	private static IPowerStatusHelper _implement = new PowerStatusHelperImplement();

	public static PowerStatus GetCurrentPowerStatus()
	{
		return _implement.GetCurrentPowerStatus();
	}
}
