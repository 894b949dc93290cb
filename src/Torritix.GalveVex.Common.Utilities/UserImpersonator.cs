using System.Security.Principal;

namespace Torritix.GalveVex.Common.Utilities;

public static class UserImpersonator
{
	/// <summary>The identity the calling thread runs as: the impersonated user while it impersonates one.</summary>
	public static WindowsIdentity GetCurrentUser() => WindowsIdentity.GetCurrent();
}
