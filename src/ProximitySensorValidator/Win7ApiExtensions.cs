/*
 * Uses reflection to reach the private _iSensor field of ProximitySensorHelper Sensor objects and
 * clear that object's event sink. This is done by invoking SetEventSink with null.
 */
using System.Reflection;

namespace ProximitySensorValidator
{
    internal static class Win7ApiExtensions
    {
        private static readonly FieldInfo _ISensorFieldInfo;
        private static readonly MethodInfo _SetEventSinkMethodInfo;

        /// <summary>
        /// Both lookups run once per process. If the field is absent, GetField returns null and
        /// type initialization fails.
        /// </summary>
        static Win7ApiExtensions()
        {
            _ISensorFieldInfo = typeof(ProximitySensorHelper.Sensors.Sensor).GetField("_iSensor", BindingFlags.NonPublic | BindingFlags.Instance);
            _SetEventSinkMethodInfo = _ISensorFieldInfo.FieldType.GetMethod("SetEventSink");
        }

        public static void DisableEvents(this ProximitySensorHelper.Sensors.Sensor sensor)
        {
            var iSensor = _ISensorFieldInfo.GetValue(sensor);
            // Sensors whose inner object is null are left unchanged.
            if (iSensor != null)
            {
                _SetEventSinkMethodInfo.Invoke(iSensor, new object[] { null });
            }
        }
    }
}
