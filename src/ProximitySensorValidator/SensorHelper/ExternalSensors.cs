/*
 * Decides whether a matching external proximity sensor is present, and of which kind. It filters
 * sensors from the ProximitySensorHelper sensor manager on connection type 2, a HID usage value,
 * and a device path containing "413C". Availability searches all categories for usage 17. The type
 * check queries one category GUID twice, once per usage value, and combines the two results.
 * Exceptions are logged and reported as false or None.
 */
using Torritix.Obviria.Logger;
using System.Linq;

namespace ProximitySensorValidator.SensorHelper
{
    internal sealed class ExternalSensors
    {
        internal static readonly ILog logger = LogManager.GetLogger(typeof(ExternalSensors));

        internal bool IsExternalSensorAvailable()
        {
            try
            {
                var sensors = ProximitySensorHelper.Sensors.SensorManager.GetSensorsByCategory(ProximitySensorHelper.Sensors.SensorCategories.All);

                // Only the first sensor that passes both Where filters has its device path tested.
                // The path is upper-cased so the marker matches whatever its letter case.
                var sensor = sensors.Where(x => x.SensorConnectionType == 2).Where(y => y.HIDUsage.ToString() == "17").FirstOrDefault();
                return sensor != null && sensor.SensorDevicePath.ToUpperInvariant().Contains("413C");
            }
            catch (System.Exception)
            {
                logger.Error("Exception occurred in IsExternalSensorAvailable() method.");
            }

            return false;
        }

        internal Constants.ExternalSensorType GetExternalSensorType()
        {
            try
            {
                var isTofSensor = IsTofSensor();
                var isVisionSensor = IsVisionSensor();

                // Both checks have already run, so the order here only matters when one of them is
                // true. Vision true with ToF false gives Vision, and both true gives ToFVision.
                if (isTofSensor && isVisionSensor)
                {
                    return Constants.ExternalSensorType.ToFVision;
                }

                if (isVisionSensor)
                {
                    return Constants.ExternalSensorType.Vision;
                }

                if (isTofSensor)
                {
                    return Constants.ExternalSensorType.ToF;
                }

                return Constants.ExternalSensorType.None;
            }
            catch (System.Exception)
            {
                logger.Error("Exception occurred in GetExternalSensorType() method.");
            }

            return Constants.ExternalSensorType.None;
        }

        private bool IsTofSensor()
        {
            // Uses the same filters as IsExternalSensorAvailable, but limited to this one
            // category. It has no try/catch, so failures reach the catch in GetExternalSensorType.
            var sensor = ProximitySensorHelper.Sensors.SensorManager.GetSensorsByCategory(new System.Guid("2c90e7a9f4c94fa2af3756d471fe5a3d")).Where(x => x.SensorConnectionType == 2).Where(y => y.HIDUsage.ToString() == "17").FirstOrDefault();
            return sensor != null && sensor.SensorDevicePath.ToUpperInvariant().Contains("413C");
        }

        private bool IsVisionSensor()
        {
            // Differs from IsTofSensor only in the HID usage value compared.
            var sensor = ProximitySensorHelper.Sensors.SensorManager.GetSensorsByCategory(new System.Guid("2c90e7a9f4c94fa2af3756d471fe5a3d")).Where(x => x.SensorConnectionType == 2).Where(y => y.HIDUsage.ToString() == "551").FirstOrDefault();
            return sensor != null && sensor.SensorDevicePath.ToUpperInvariant().Contains("413C");
        }
    }
}
