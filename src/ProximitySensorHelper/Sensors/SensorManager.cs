using System;
using System.Runtime.InteropServices;

namespace ProximitySensorHelper.Sensors
{
    /// <summary>
    /// Finds sensors through the Windows Sensor API. Where the system has no such API, creating
    /// the manager throws and so does every look-up.
    /// </summary>
    public static class SensorManager
    {
        private const int S_OK = 0;

        private static ISensorManager CreateManager()
        {
            return (ISensorManager)new SensorManagerClass();
        }

        /// <summary>
        /// The sensor with this ID, or null when none is connected.
        /// </summary>
        public static Sensor GetSensorByID(Guid sensorId)
        {
            ISensor sensor;
            int result = CreateManager().GetSensorByID(sensorId, out sensor);
            return result == S_OK && sensor != null ? new Sensor(sensor) : null;
        }

        /// <summary>
        /// The sensors of the category; empty when there are none.
        /// </summary>
        public static Sensor[] GetSensorsByCategory(Guid category)
        {
            ISensorCollection collection;
            int result = CreateManager().GetSensorsByCategory(category, out collection);
            if (result != S_OK || collection == null)
            {
                return new Sensor[0];
            }

            var sensors = new Sensor[collection.GetCount()];
            for (uint i = 0; i < sensors.Length; i++)
            {
                sensors[i] = new Sensor(collection.GetAt(i));
            }
            Marshal.ReleaseComObject(collection);
            return sensors;
        }
    }
}
