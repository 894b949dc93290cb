using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Translates between two enums that name the same values, by member name, in both directions.
    /// </summary>
    public static class EnumConverter<A, B>
        where A : struct, Enum
        where B : struct, Enum
    {
        private static readonly Dictionary<A, B> _AToB = Map<A, B>();
        private static readonly Dictionary<B, A> _BToA = Map<B, A>();

        /// <summary>
        /// Throws when the value has no member of the same name in B.
        /// </summary>
        public static B Translate(A value)
        {
            return Lookup(_AToB, value);
        }

        public static A Translate(B value)
        {
            return Lookup(_BToA, value);
        }

        private static TTo Lookup<TFrom, TTo>(Dictionary<TFrom, TTo> map, TFrom value)
        {
            if (map.TryGetValue(value, out var result))
            {
                return result;
            }

            throw new ArgumentException("\"" + value + "\" has no counterpart in " + typeof(TTo).FullName, nameof(value));
        }

        private static Dictionary<TFrom, TTo> Map<TFrom, TTo>()
            where TFrom : struct, Enum
            where TTo : struct, Enum
        {
            var map = new Dictionary<TFrom, TTo>();
            foreach (TFrom value in Enum.GetValues(typeof(TFrom)))
            {
                if (Enum.TryParse(value.ToString(), false, out TTo counterpart) && Enum.IsDefined(typeof(TTo), counterpart))
                {
                    map[value] = counterpart;
                }
            }
            return map;
        }
    }
}
