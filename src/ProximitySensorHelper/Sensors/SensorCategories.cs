using System;

namespace ProximitySensorHelper.Sensors
{
    /// <summary>
    /// Sensor category IDs of the Windows Sensor API.
    /// </summary>
    public static class SensorCategories
    {
        /// <summary>
        /// Every category.
        /// </summary>
        public static readonly Guid All = new Guid("C317C286-C468-4288-9975-D4C4587C442C");
    }
}
