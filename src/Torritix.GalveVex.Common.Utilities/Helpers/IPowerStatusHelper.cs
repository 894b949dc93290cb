using Torritix.GalveVex.Datatypes;

namespace Torritix.GalveVex.Common.Utilities.Helpers;

public interface IPowerStatusHelper
{
	PowerStatus GetCurrentPowerStatus();
}
