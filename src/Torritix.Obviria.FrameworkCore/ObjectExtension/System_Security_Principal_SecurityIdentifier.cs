using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Principal;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// The built-in Windows roles (local groups such as Administrators) an account belongs to.
    /// </summary>
    public static class System_Security_Principal_SecurityIdentifier
    {
        private const string BUILTIN_DOMAIN_PREFIX = "S-1-5-32-";

        /// <summary>
        /// Logs the account on by its principal name (no password, S4U) and asks its token for each
        /// role. Throws where that logon is refused, as for most local accounts.
        /// </summary>
        public static IReadOnlyList<WindowsBuiltInRole> IdentityGetBuiltInRoles(this SecurityIdentifier securityIdentifier)
        {
            var account = ((NTAccount)securityIdentifier.Translate(typeof(NTAccount))).Value;
            int index = account.IndexOf('\\');
            var principalName = index < 0 ? account : account.Substring(index + 1) + "@" + account.Substring(0, index);

            using (var identity = new WindowsIdentity(principalName))
            {
                var principal = new WindowsPrincipal(identity);
                return Enum.GetValues(typeof(WindowsBuiltInRole)).Cast<WindowsBuiltInRole>().Where(principal.IsInRole).ToList();
            }
        }

        /// <summary>
        /// Reads the account's direct local group memberships through WMI and keeps the built-in
        /// groups, whose relative ids are the role values. Without throwOnError a failed query gives
        /// no roles at all.
        /// </summary>
        public static IReadOnlyList<WindowsBuiltInRole> WmiGetBuiltInRoles(this SecurityIdentifier securityIdentifier, bool throwOnError)
        {
            var roles = new List<WindowsBuiltInRole>();
            try
            {
                using (var accounts = new ManagementObjectSearcher("SELECT * FROM Win32_Account WHERE SID = '" + securityIdentifier.Value + "'"))
                {
                    foreach (ManagementObject account in accounts.Get())
                    {
                        var query = "ASSOCIATORS OF {" + account.Path.RelativePath + "} WHERE AssocClass = Win32_GroupUser Role = PartComponent";
                        using (var groups = new ManagementObjectSearcher(query))
                        {
                            foreach (ManagementBaseObject group in groups.Get())
                            {
                                var sid = group["SID"] as string;
                                if (sid != null && sid.StartsWith(BUILTIN_DOMAIN_PREFIX, StringComparison.Ordinal)
                                    && int.TryParse(sid.Substring(BUILTIN_DOMAIN_PREFIX.Length), out int rid)
                                    && Enum.IsDefined(typeof(WindowsBuiltInRole), rid))
                                {
                                    roles.Add((WindowsBuiltInRole)rid);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) when (!throwOnError)
            {
                roles.Clear();
            }
            return roles;
        }
    }
}
