/*
 * Detects built-in presence sensors through SensorManager with three probes. One looks up a ToF
 * sensor by a fixed ID. One finds a vision sensor in two steps: a category and HID-usage filter,
 * then a fixed-ID lookup. The third looks up a single-driver sensor by another fixed ID. Each
 * probe disables events on a sensor it finds, logs the outcome and turns its own exceptions into
 * false. IsInternalSensorAvailable runs all three probes so each result is logged, while
 * GetInternalSensorType maps them to a single type by priority.
 */
using System;
using System.Linq;
using Torritix.Obviria.Logger;
using static ProximitySensorValidator.Constants;
using ProximitySensorHelper.Sensors;

namespace ProximitySensorValidator.SensorHelper
{
    /// <summary>
    /// This class has all methods related to getting all internal sensors like ToF, CvF, EMZA and single driver sensors.
    /// </summary>
    internal sealed class InternalSensors
    {
        internal static readonly ILog logger = LogManager.GetLogger(typeof(InternalSensors));

        /// <summary>
        /// To validate if internal sensor is available.
        /// </summary>
        /// <returns><paramref name="bool"/> returns true or false.</returns>
        internal bool IsInternalSensorAvailable()
        {
            try
            {
                // All three probes run before the OR, so each result is logged even when an
                // earlier one already found a sensor.
                bool tofSensorAvailable = IsToFSensor();                
                logger.Info(string.Format(@"ToF sensor is available: {0}.", tofSensorAvailable));
                bool cvfSensorAvailable = IsCvFSensor();
                logger.Info(string.Format(@"CvF sensor is available: {0}", cvfSensorAvailable));
                bool singleDriverSensorAvailable = IsSingleDriverSensor();
                logger.Info(string.Format(@"Single driver sensor is available: {0}", singleDriverSensorAvailable));
                // Any single hit is enough: ToF false, CvF false, single-driver true gives true.
                return tofSensorAvailable || cvfSensorAvailable || singleDriverSensorAvailable;
            }
            catch (Exception)
            {
                logger.Error(@"Exception occurred in IsInternalSensorAvailable() method.");
            }

            return false;
        }

        /// <summary>
        /// To get the internal sensor type.
        /// </summary>
        /// <returns>InternalSensorType.</returns>
        internal InternalSensorType GetInternalSensorType()
        {
            try
            {
                // Priority: ToF and vision gives ToFVision; vision alone gives Vision; ToF or
                // single-driver gives ToF; otherwise None. Because of short-circuiting, the
                // single-driver probe runs only when both other probes returned false, and it then
                // reports ToF.
                bool tofSensorAvailable = IsToFSensor();
                bool cvfSensorAvailable = IsCvFSensor();
                if (tofSensorAvailable && cvfSensorAvailable)
                {
                    return InternalSensorType.ToFVision;
                }
                else if (cvfSensorAvailable)
                {
                    return InternalSensorType.Vision;
                }
                else if (tofSensorAvailable || IsSingleDriverSensor())
                {
                    return InternalSensorType.ToF;
                }
            }
            catch (Exception)
            {
                logger.Error(@"Exception occurred in GetInternalSensorType() method.");
            }

            return InternalSensorType.None;
        }
        
        /// <summary>
        /// To validate for ToF sensor.
        /// </summary>
        /// <returns>bool.</returns>
        private bool IsToFSensor()
        {
            // Stays null when the lookup throws, so a failed lookup is reported as "not available"
            // rather than as an error.
            Sensor sensor = null;
            try
            {
                try
                {
                    sensor = SensorManager.GetSensorByID(new Guid("D3557FC2C9FF403FBC155D1A6A06CE32"));
                }
                catch (Exception)
                {
                    logger.Warn(@"Exception occurred while finding ToF Sensor.");
                }

                if (sensor != null)
                {
                    sensor.DisableEvents();
                    // A blank manufacturer only changes the log text; the sensor still counts as
                    // available.
                    string sensorManufacturer = !string.IsNullOrWhiteSpace(sensor.SensorManufacturer) ? sensor.SensorManufacturer : "Not found";
                    logger.Info(@"Sensor is available. Sensor Type is ToF and manufacture name is " + sensorManufacturer);
                    return true;
                }
                else
                {
                    logger.Warn(@"ToF Sensor is not available.");
                    return false;
                }
            }
            catch (Exception)
            {
                logger.Error(@"Exception occurred in IsToFSensor() method.");
            }

            return false;
        }

        /// <summary>
        /// To validate CvF or Vision based sensor.
        /// </summary>
        /// <returns>bool.</returns>
        private bool IsCvFSensor()
        {
            Sensor sensor = null;
            try
            {
                try
                {
                    Sensor[] sensors = SensorManager.GetSensorsByCategory(SensorCategories.All);
                    logger.Info(string.Format(@"Count of Custom Sensors: {0}", sensors.Length));
                    // Takes the first sensor with connection type 0 whose HID usage prints as
                    // "551"; FirstOrDefault leaves sensor null when none match.
                    sensor = sensors.Where(x => (x.SensorConnectionType == 0)).FirstOrDefault(y => y.HIDUsage.ToString() == "551");
                }
                catch (Exception)
                {
                    logger.Warn(@"Exception occurred while finding CvF Sensor.");
                }

                if (sensor != null)
                {
                    // The second step runs only after the first step found a match, and the sensor
                    // finally reported is the one found by ID; both must exist for true.
                    sensor.DisableEvents();
                    try
                    {
                        sensor = SensorManager.GetSensorByID(new Guid("EB019CD6822749158D2460C414B79815"));
                    }
                    catch (Exception)
                    {
                        logger.Warn(@"Exception occurred while finding vision based Sensor.");
                        // An exception in this second lookup returns false at once, without the
                        // "not available" warning below.
                        return false;
                    }

                    if (sensor != null)
                    {
                        sensor.DisableEvents();

                        if (!string.IsNullOrWhiteSpace(sensor.SensorManufacturer))
                        {
                            string sensorManufacturer = sensor.SensorManufacturer;
                            // A manufacturer equal to "INTEL" in any case is logged as CvF and any
                            // other as EMZA; both return true, so the label affects only the log.
                            logger.Info(sensorManufacturer.ToUpperInvariant().Equals("INTEL") ? @"Vision based Sensor is available. Sensor Type is CvF and manufacture name is " + sensorManufacturer :
                                @"Vision based Sensor is available. Sensor Type is EMZA and manufacture name is " + sensorManufacturer);
                        }
                        else
                        {
                            logger.Info(@"Vision based Sensor is available. But Manufacturer Name not found");
                        }

                        return true;
                    }
                }

                // Reached when the filter found nothing or the ID lookup returned null.
                logger.Warn(@"Vision based Sensor is not available.");
                return false;
            }
            catch (Exception)
            {
                logger.Error(@"Exception occurred in IsCvFSensor() method.");
            }

            return false;
        }

        /// <summary>
        /// To validate single driver sensor.
        /// </summary>
        private bool IsSingleDriverSensor()
        {
            Sensor sensor = null;
            try
            {
                try
                {
                    sensor = SensorManager.GetSensorByID(new Guid("00110000-0001-0001-0000-000000000000"));
                }
                catch (Exception)
                {
                    logger.Warn(@"Exception occurred while finding Single driver sensor in Latitude 7400 2-in-1.");
                }

                if (sensor != null)
                {
                    sensor.DisableEvents();
                    logger.Info(@"Sensor is available. Sensor Type is Single Driver Sensor from Latitude 7400 2-in-1.");
                    return true;
                }
                else
                {
                    // Falls through to the shared false return below.
                    logger.Info(@"Single driver sensor is not available.");
                }
            }
            catch (Exception)
            {
                logger.Error(@"Exception occurred in IsSingleDriverSensor() method.");
            }

            return false;
        }
    }
}
