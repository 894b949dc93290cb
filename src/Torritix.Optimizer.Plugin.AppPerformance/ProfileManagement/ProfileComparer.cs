using System;
using System.Collections.Generic;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>
    /// Identity is the Guid alone. Compare returns 0 only for equal Guids. Otherwise the lower
    /// Priority sorts first, and every other case, including equal Priority, returns 1.
    /// </summary>
    public class ProfileComparer : IComparer<Profile>, IEqualityComparer<Profile>
    {
        public bool Equals(Profile x, Profile y)
        {
            return Object.Equals(x?.Guid, y?.Guid);
        }

        public int GetHashCode(Profile profile)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(profile.Guid);
        }

        public int Compare(Profile x, Profile y)
        {
            if (!Object.Equals(x?.Guid, y?.Guid))
            {
                if (x?.Priority < y?.Priority)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
