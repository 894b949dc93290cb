using System;
using System.Management;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Extensions
{
    public static class ManagementExtensions
    {
        /// <summary>
        /// A WMI property's value converted to <typeparamref name="T"/> (WMI hands unsigned types where
        /// callers read signed ones); default when the object has no such property or it is null.
        /// </summary>
        public static T GetValueOrDefault<T>(this ManagementBaseObject obj, string propertyName)
        {
            object value;
            try
            {
                value = obj[propertyName];
            }
            catch (ManagementException e) when (e.ErrorCode == ManagementStatus.NotFound)
            {
                return default;
            }

            return value switch
            {
                null => default,
                T typed => typed,
                _ => (T)Convert.ChangeType(value, typeof(T))
            };
        }
    }
}
