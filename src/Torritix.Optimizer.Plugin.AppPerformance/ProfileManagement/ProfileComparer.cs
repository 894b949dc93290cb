using System;
using System.Collections.Generic;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>
    /// Identity is the Guid alone. Compare returns 0 only for equal Guids. Otherwise the lower
    /// Priority sorts first, and equal Priority (or a null profile, which sorts first) goes by
    /// the Guid.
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
                else if (x?.Priority > y?.Priority)
                {
                    return 1;
                }
                else
                {
                    return Comparer<Guid?>.Default.Compare(x?.Guid, y?.Guid);
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
