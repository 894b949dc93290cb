/*
 * Converts between Windows built-in roles and ClientPermissionLevel in both directions;
 * ExternalRequestContext uses the role-to-level direction to rank a caller's roles.
 */
using System;
using System.Security.Principal;

namespace Torritix.Enterprise.Client.Framework.Request
{
    internal static class ClientPermissionLevelMap
    {
        /// <summary>
        /// Each of the nine WindowsBuiltInRole members gets a level: the four with a same-named
        /// level map by name, and the operator roles and Replicator collapse to User.
        /// </summary>
        public static ClientPermissionLevel Translate(WindowsBuiltInRole builtInRole)
        {
            switch (builtInRole)
            {
                case WindowsBuiltInRole.Administrator:
                    return ClientPermissionLevel.Administrator;
                case WindowsBuiltInRole.User:
                    return ClientPermissionLevel.User;
                case WindowsBuiltInRole.Guest:
                    return ClientPermissionLevel.Guest;
                case WindowsBuiltInRole.PowerUser:
                    return ClientPermissionLevel.PowerUser;
                case WindowsBuiltInRole.AccountOperator:
                    return ClientPermissionLevel.User;
                case WindowsBuiltInRole.SystemOperator:
                    return ClientPermissionLevel.User;
                case WindowsBuiltInRole.PrintOperator:
                    return ClientPermissionLevel.User;
                case WindowsBuiltInRole.BackupOperator:
                    return ClientPermissionLevel.User;
                case WindowsBuiltInRole.Replicator:
                    return ClientPermissionLevel.User;
            }

            // Reached only for a value outside the handled cases, such as an integer cast to the
            // enum; the unhandled value is reported as the actual value.
            throw new ArgumentOutOfRangeException(nameof(builtInRole), builtInRole, default);
        }

        /// <summary>
        /// Covers only the four levels, so level to role and back returns the same level, while
        /// role to level to role turns an operator role into User.
        /// </summary>
        public static WindowsBuiltInRole Translate(ClientPermissionLevel permissionLevel)
        {
            switch (permissionLevel)
            {
                case ClientPermissionLevel.Guest:
                    return WindowsBuiltInRole.Guest;
                case ClientPermissionLevel.User:
                    return WindowsBuiltInRole.User;
                case ClientPermissionLevel.PowerUser:
                    return WindowsBuiltInRole.PowerUser;
                case ClientPermissionLevel.Administrator:
                    return WindowsBuiltInRole.Administrator;
            }

            throw new ArgumentOutOfRangeException(nameof(permissionLevel), permissionLevel, default);
        }
    }
}
