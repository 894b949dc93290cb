/*
 * Command-line entry point that reports platform, service, sensor and IPF driver details on the
 * console and in the log. With no arguments it works out a numeric service code, writes it and
 * returns it as the process exit code. With arguments, each recognised keyword is handled in turn
 * and the exit code is 0. Platform detection scans WMI Win32_PnPEntity device IDs for specific PCI
 * device numbers and falls back to the DriverHelper IPF check. The service code combines that
 * platform with internal sensor availability and the DTT or IPF driver checks. Most handlers catch
 * and log their own exceptions, so one failing keyword does not stop the rest.
 */
using System;
using System.Management;
using System.Text.RegularExpressions;
using Torritix.Obviria.Logger;

namespace ProximitySensorValidator
{
    public class Program
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so this logger is
        /// obtained before the CustomLogger below is constructed.
        /// </summary>
        internal static readonly ILog logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Runs once, before Main. The CustomLogger instance is not kept, so only the work done by
        /// its constructor matters.
        /// </summary>
        static Program()
        {
            new LogHelper.CustomLogger();
        }

        /// <summary>
        /// Returns the service code when no arguments are given and 0 otherwise, including after an
        /// exception.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                // Only an empty argument array selects service-code mode, so for example "SERVICE"
                // prints a name rather than setting a numeric exit code.
                if (args.Length != 0)
                {
                    foreach (var arg in args)
                    {
                        // A failing argument is reported and skipped, and later arguments are
                        // still processed.
                        if (!IsArgumentValid(arg))
                        {
                            Console.WriteLine("Invalid characters are found in the argument.");
                            logger.Error("Invalid characters are found in the argument.");
                            continue;
                        }

                        // Upper-casing makes keywords case-insensitive, so "platform" is accepted
                        // as PLATFORM. Anything that is not a member name of ArgumentList is
                        // rejected here, before Enum.Parse sees it.
                        if (!Enum.IsDefined(typeof(Constants.ArgumentList), arg.ToUpper()))
                        {
                            Console.WriteLine("Unsupported commands are passed as arguments.");
                            logger.Error("Unsupported commands are passed as arguments.");
                            continue;
                        }

                        // Several keywords in one call run in the order given, each printing its
                        // own line. A defined member without a case below produces no output.
                        switch ((Constants.ArgumentList)Enum.Parse(typeof(Constants.ArgumentList), arg.ToUpperInvariant()))
                        {
                            case Constants.ArgumentList.PLATFORM:
                                ReturnPlatform();
                                break;

                            case Constants.ArgumentList.SERVICE:
                                ReturnService();
                                break;

                            case Constants.ArgumentList.SENSOR:
                                ReturnSensor();
                                break;

                            case Constants.ArgumentList.INTERNALSENSORTYPE:
                                ReturnInternalSensorType();
                                break;

                            case Constants.ArgumentList.EXTERNALSENSORTYPE:
                                ReturnExternalSensorType();
                                break;

                            case Constants.ArgumentList.IPFVERSION:
                                ReturnIPFVersion();
                                break;

                            case Constants.ArgumentList.HELP:
                                ReturnHelpCommands();
                                break;
                        }
                    }
                }
                else
                {
                    return ReturnServiceCodes();
                }
            }
            catch (Exception)
            {
                // An exception that reaches here ends the processing of any remaining arguments,
                // and Main then returns 0.
                logger.Error("Exception occurred in Main() method.");
            }

            // Reached after the argument loop or after an exception, so keyword runs always exit
            // with 0.
            return 0;
        }

        /// <summary>
        /// Prints one of four SensorCategory values from two availability checks. Both checks
        /// always run, even when the first one is true. For example, internal true and external
        /// false prints Internal.
        /// </summary>
        private static void ReturnSensor()
        {
            try
            {
                var internalSensors = new SensorHelper.InternalSensors();
                var externalSensors = new SensorHelper.ExternalSensors();
                var isInternalSensor = internalSensors.IsInternalSensorAvailable();
                var isExternalSensor = externalSensors.IsExternalSensorAvailable();

                if (isInternalSensor && isExternalSensor)
                {
                    Console.WriteLine(Constants.SensorCategory.InternalExternal);
                    logger.Info($"Sensor: {Constants.SensorCategory.InternalExternal}");
                }
                else if (isInternalSensor)
                {
                    Console.WriteLine(Constants.SensorCategory.Internal);
                    logger.Info($"Sensor: {Constants.SensorCategory.Internal}");
                }
                else if (isExternalSensor)
                {
                    Console.WriteLine(Constants.SensorCategory.External);
                    logger.Info($"Sensor: {Constants.SensorCategory.External}");
                }
                else
                {
                    Console.WriteLine(Constants.SensorCategory.None);
                    logger.Info($"Sensor: {Constants.SensorCategory.None}. Sensor is not available.");
                }
            }
            catch (Exception)
            {
                logger.Error("Exception occurred in ReturnSensor() method.");
            }
        }

        /// <summary>
        /// Maps the platform and the sensor and driver state to a code. The codes are: 0 for none
        /// or unsupported; 1 for IUAS on CML with an internal sensor; 2 for ICSS on TGL with an
        /// internal sensor and the DTT driver; -2 for TGL with an internal sensor but no DTT
        /// driver; 3 for ICST on ADL or ADLPlus with IPF; -3 for ADL without IPF. Each result is
        /// written to the console, stored in Environment.ExitCode and returned.
        /// </summary>
        private static int ReturnServiceCodes()
        {
            try
            {
                // DetectPlatform rethrows its exceptions, so a WMI failure lands in the catch
                // below and produces code 0.
                var platform = DetectPlatform();
                var internalSensors = new SensorHelper.InternalSensors();
                var externalSensors = new SensorHelper.ExternalSensors();
                // Both availability checks run and are logged before any platform test, even on
                // platforms where the result is not used.
                var isInternalSensorAvailable = internalSensors.IsInternalSensorAvailable();
                logger.Info($"Is Internal Sensor Available: {isInternalSensorAvailable}");

                // External availability is only logged here. It decides none of the codes below.
                var isExternalSensorAvailable = externalSensors.IsExternalSensorAvailable();
                logger.Info($"Is External Sensor Available: {isExternalSensorAvailable}");

                // Unsupported or unrecognised platforms return 0 before any driver is checked.
                if (platform == Constants.Platform.WHLU || platform == Constants.Platform.Others)
                {
                    Console.Write(0);
                    logger.Info("Exit Code: 0");
                    logger.Info($"Service: {Constants.ServiceType.None}");
                    Environment.ExitCode = 0;
                    return 0;
                }

                // CML needs only an internal sensor. No driver check is made for it.
                if (platform == Constants.Platform.CMLU || platform == Constants.Platform.CMLH)
                {
                    if (isInternalSensorAvailable)
                    {
                        Console.Write(1);
                        logger.Info("Exit Code: 1");
                        logger.Info($"Service: {Constants.ServiceType.IUAS}");
                        Environment.ExitCode = 1;
                        return 1;
                    }

                    Console.Write(0);
                    logger.Info("Exit Code: 0");
                    logger.Info($"Service: {Constants.ServiceType.None}. No sensor detected in the device.");
                    Environment.ExitCode = 0;
                    return 0;
                }

                // TGL has three outcomes: an internal sensor with DTT gives 2, an internal sensor
                // without DTT gives -2, and no internal sensor gives 0.
                if (platform == Constants.Platform.TGL)
                {
                    if (isInternalSensorAvailable)
                    {
                        // DTT is queried only when an internal sensor exists, so a TGL device
                        // without one gives 0 rather than -2.
                        var isDTTAvailable = DriverHelper.DTTHelper.IsDTTDriverInstalled();

                        if (isDTTAvailable)
                        {
                            Console.Write(2);
                            logger.Info("Exit Code: 2");
                            logger.Info($"Service: {Constants.ServiceType.ICSS}");
                            Environment.ExitCode = 2;
                            return 2;
                        }

                        Console.Write(-2);
                        logger.Error("Exit Code: -2");
                        logger.Error("DTT driver is not installed on the device.");
                        Environment.ExitCode = -2;
                        return -2;
                    }

                    Console.Write(0);
                    logger.Info("Exit Code: 0");
                    logger.Info($"Service: {Constants.ServiceType.None}. No sensor detected in the device.");
                    Environment.ExitCode = 0;
                    return 0;
                }

                // On ADL the sensor flags are ignored. The IPF driver alone decides between 3 and
                // -3.
                if (platform == Constants.Platform.ADL || platform == Constants.Platform.ADLPlus)
                {
                    var isIpfAvailable = DriverHelper.IPFHelper.IsIPFInstalled();

                    if (isIpfAvailable)
                    {
                        Console.Write(3);
                        logger.Info("Exit Code: 3");
                        logger.Info($"Service: {Constants.ServiceType.ICST}");
                        Environment.ExitCode = 3;
                        return 3;
                    }
                    Console.Write(-3);
                    logger.Info("Exit Code: -3");
                    logger.Info("IPF driver is not installed on the device.");
                    Environment.ExitCode = -3;
                    return -3;
                }
            }
            catch (Exception)
            {
                logger.Error("Exception occurred in ReturnServiceCodes() method. Exit Code: 0");
            }

            // Reached after a caught exception, or when the platform matched none of the branches
            // above. Both cases yield 0.
            Console.Write(0);
            Environment.ExitCode = 0;
            return 0;
        }

        /// <summary>
        /// Prints the service name using the same platform grouping as ReturnServiceCodes, but
        /// without the DTT or IPF driver checks. For example, TGL with an internal sensor prints
        /// ICSS even when DTT is absent.
        /// </summary>
        private static void ReturnService()
        {
            try
            {
                var platform = DetectPlatform();
                var internalSensors = new SensorHelper.InternalSensors();
                var externalSensors = new SensorHelper.ExternalSensors();
                var isInternalSensorAvailable = internalSensors.IsInternalSensorAvailable();

                externalSensors.IsExternalSensorAvailable();

                // CML and TGL both print None when no internal sensor is present.
                if (platform == Constants.Platform.CMLU || platform == Constants.Platform.CMLH)
                {
                    if (isInternalSensorAvailable)
                    {
                        Console.WriteLine(Constants.ServiceType.IUAS.ToString());
                        logger.Info($"Service: {Constants.ServiceType.IUAS}");
                    }
                    else
                    {
                        Console.WriteLine(Constants.ServiceType.None.ToString());
                        logger.Info($"Service: {Constants.ServiceType.None}. No sensor is available on the device.");
                    }
                }
                else if (platform == Constants.Platform.TGL)
                {
                    if (isInternalSensorAvailable)
                    {
                        Console.WriteLine(Constants.ServiceType.ICSS.ToString());
                        logger.Info($"Service: {Constants.ServiceType.ICSS}");
                    }
                    else
                    {
                        Console.WriteLine(Constants.ServiceType.None.ToString());
                        logger.Info($"Service: {Constants.ServiceType.None}. No sensor is available on the device.");
                    }
                }
                else if (platform == Constants.Platform.ADL || platform == Constants.Platform.ADLPlus)
                {
                    // ADL and ADLPlus print ICST whatever the sensor state.
                    Console.WriteLine(Constants.ServiceType.ICST.ToString());
                    logger.Info($"Service: {Constants.ServiceType.ICST}");
                }
                else if (platform == Constants.Platform.WHLU || platform == Constants.Platform.Others)
                {
                    Console.WriteLine(Constants.ServiceType.None.ToString());
                    logger.Info($"Service: {Constants.ServiceType.None}. This platform is not supported or unable to detect the platform.");
                }
            }
            catch (Exception)
            {
                logger.Error("Exception occurred in ReturnService()");
            }
        }

        /// <summary>
        /// Collapses the platform into a short console label. CMLU and CMLH both print CML, and ADL
        /// and ADLPlus both print "ADL and Above".
        /// </summary>
        private static void ReturnPlatform()
        {
            try
            {
                var platform = DetectPlatform();

                switch (platform)
                {
                    case Constants.Platform.WHLU:
                        Console.WriteLine("WHL");
                        logger.Info("Platform: Whiskey Lake (WHL-U or WHL-H)");
                        break;

                    case Constants.Platform.CMLU:
                    case Constants.Platform.CMLH:
                        Console.WriteLine("CML");
                        logger.Info("Platform: Comet Lake (CML-U or CML-H)");
                        break;

                    case Constants.Platform.TGL:
                        Console.WriteLine("TGL");
                        logger.Info("Platform: Tiger Lake (TGL-U or TGL-H)");
                        break;

                    case Constants.Platform.ADL:
                    case Constants.Platform.ADLPlus:
                        Console.WriteLine("ADL and Above");
                        logger.Info("Platform: > Alder Lake (ADL)");
                        break;

                    case Constants.Platform.Others:
                        Console.WriteLine("Other");
                        logger.Info("Platform: Other");
                        break;
                }
            }
            catch (Exception)
            {
                logger.Error("Exception occurred in ReturnPlatform() method.");
            }
        }

        /// <summary>
        /// Returns the platform for the first Win32_PnPEntity, in enumeration order, whose DeviceID
        /// contains one of the listed PCI device numbers. If none match, it returns ADL when the
        /// IPF driver is installed and Others otherwise. Unlike the other helpers here, it logs and
        /// then rethrows, which leaves handling to its callers.
        /// </summary>
        private static Constants.Platform DetectPlatform()
        {
            try
            {
                var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity");
                var collection = searcher.Get();

                foreach (var queryObj in collection)
                {
                    // Convert.ToString turns a null DeviceID into an empty string, so the Contains
                    // calls below do not throw.
                    var deviceId = System.Convert.ToString(queryObj["DeviceID"]);

                    // Only IDs with this vendor prefix are logged and compared further. All others
                    // are skipped without a log line.
                    if (deviceId.Contains(@"PCI\VEN_8086"))
                    {
                        logger.Info(@"Device Id: " + deviceId);
                        // Contains matches the vendor and device prefix whatever follows it in the
                        // instance ID.
                        if (deviceId.Contains(@"PCI\VEN_8086&DEV_02FC"))
                        {
                            logger.Info($"Chipset: CML-U and Device ID: {queryObj["DeviceID"]}");
                            return Constants.Platform.CMLU;
                        }

                        if (deviceId.Contains(@"PCI\VEN_8086&DEV_06FC"))
                        {
                            logger.Info($"Chipset: CML-H and Device ID: {queryObj["DeviceID"]}");
                            return Constants.Platform.CMLH;
                        }

                        if (deviceId.Contains(@"PCI\VEN_8086&DEV_9DFC"))
                        {
                            logger.Info($"Chipset: WHL-U and Device ID: {queryObj["DeviceID"]}");
                            return Constants.Platform.WHLU;
                        }

                        // Either of these two device numbers maps to TGL.
                        if (deviceId.Contains(@"PCI\VEN_8086&DEV_A0FC") || deviceId.Contains(@"PCI\VEN_8086&DEV_43FC"))
                        {
                            logger.Info($"Chipset: Others and Device ID: {queryObj["DeviceID"]}");
                            return Constants.Platform.TGL;
                        }
                    }
                }

                // Reached only when no listed device matched. This driver check is the only path
                // here that yields ADL.
                if (DriverHelper.IPFHelper.IsIPFInstalled())
                {
                    logger.Info($"IPF is installed on this device and so the platform is > ADL.");
                    return Constants.Platform.ADL;
                }
            }
            catch (Exception)
            {
                logger.Error("Exception occurred in DetectPlatform() method.");
                // A bare throw keeps the original stack trace for the caller's catch.
                throw;
            }

            return Constants.Platform.Others;
        }

        /// <summary>
        /// The constructor call is outside the try, so an exception thrown by it reaches Main's
        /// catch and not this one.
        /// </summary>
        private static void ReturnInternalSensorType()
        {
            var internalSensors = new SensorHelper.InternalSensors();
            try
            {
                // Each case prints the enum member name, such as "ToFVision". A returned value
                // with no case prints nothing.
                switch (internalSensors.GetInternalSensorType())
                {
                    case Constants.InternalSensorType.ToF:
                        Console.WriteLine(Constants.InternalSensorType.ToF);
                        logger.Info("Internal Sensor Type is ToF.");
                        break;

                    case Constants.InternalSensorType.Vision:
                        Console.WriteLine(Constants.InternalSensorType.Vision);
                        logger.Info("Internal Sensor Type is Vision.");
                        break;

                    case Constants.InternalSensorType.ToFVision:
                        Console.WriteLine(Constants.InternalSensorType.ToFVision);
                        logger.Info("Internal Sensor Type is ToFVision.");
                        break;

                    case Constants.InternalSensorType.None:
                        Console.WriteLine(Constants.InternalSensorType.None);
                        logger.Info("Internal Sensor Type is None.");
                        break;
                }
            }
            catch (Exception)
            {
                logger.Error("Exception occurred in ReturnInternalSensorType() method.");
            }
        }

        /// <summary>
        /// As in ReturnInternalSensorType, constructing the helper sits outside the try.
        /// </summary>
        private static void ReturnExternalSensorType()
        {
            var externalSensors = new SensorHelper.ExternalSensors();
            try
            {
                // GetExternalSensorType catches its own exceptions and returns None, so this
                // switch receives a value even when the sensor query fails.
                switch (externalSensors.GetExternalSensorType())
                {
                    case Constants.ExternalSensorType.ToF:
                        Console.WriteLine(Constants.ExternalSensorType.ToF);
                        logger.Info("External Sensor Type is ToF.");
                        break;

                    case Constants.ExternalSensorType.Vision:
                        Console.WriteLine(Constants.ExternalSensorType.Vision);
                        logger.Info("External Sensor Type is Vision.");
                        break;

                    case Constants.ExternalSensorType.ToFVision:
                        Console.WriteLine(Constants.ExternalSensorType.ToFVision);
                        logger.Info("External Sensor Type is ToFVision.");
                        break;

                    case Constants.ExternalSensorType.None:
                        Console.WriteLine(Constants.ExternalSensorType.None);
                        logger.Info("External Sensor Type is None.");
                        break;
                }
            }
            catch (Exception)
            {
                logger.Error("Exception occurred in ReturnExternalSensorType() method.");
            }
        }

        /// <summary>
        /// This handler has no try/catch. An exception from GetIpfSdkVersion goes to Main's catch,
        /// which stops any remaining arguments and exits with 0.
        /// </summary>
        private static void ReturnIPFVersion()
        {
            var ipfVersion = DriverHelper.IPFHelper.GetIpfSdkVersion();
            Console.WriteLine(ipfVersion);
            logger.Info($"IPF version is {ipfVersion}");
        }

        /// <summary>
        /// Prints fixed usage text that lists each keyword the switch in Main handles. It does not
        /// query the system.
        /// </summary>
        private static void ReturnHelpCommands()
        {
            try
            {
                Console.WriteLine("Commands available for Usage:");
                Console.WriteLine("1. First Command PresenceDetectionValidator.exe");
                Console.WriteLine("2. After the first command is executed a log file will be generated in the location C:\\Users\\{username}\\AppData\\Local\\Temp\\PresenceDetectionValidator_{Timestamp}");
                Console.WriteLine("3. After this, the below commands can be executed.");
                Console.WriteLine(string.Empty);
                Console.WriteLine("PLATFORM");
                Console.WriteLine("Example: PresenceDetectionValidator.exe PLATFORM");
                Console.WriteLine("Description: This will return the current Platform type based on Intel Chipset. [TGL/CML/ADL/ADLPlus/Others]");
                Console.WriteLine(string.Empty);
                Console.WriteLine("SERVICE");
                Console.WriteLine("Example: PresenceDetectionValidator.exe SERVICE");
                Console.WriteLine("Description: This will return the Intel Service type supported on the platform. [IUAS/ICSS/ICST/None]");
                Console.WriteLine(string.Empty);
                Console.WriteLine("SENSOR");
                Console.WriteLine("Example: PresenceDetectionValidator.exe SENSOR");
                Console.WriteLine("Description: This will return the Sensor category on the platform. [Internal/External/InternalExternal/None]");
                Console.WriteLine(string.Empty);
                Console.WriteLine("INTERNALSENSORTYPE");
                Console.WriteLine("Example: PresenceDetectionValidator.exe INTERNALSENSORTYPE");
                Console.WriteLine("Description: This will return the Internal Sensor type on the platform. [ToF/Vision/ToFVision/None]");
                Console.WriteLine(string.Empty);
                Console.WriteLine("EXTERNALSENSORTYPE");
                Console.WriteLine("Example: PresenceDetectionValidator.exe EXTERNALSENSORTYPE");
                Console.WriteLine("Description: This will return the External sensor type on the platform. [ToF/Vision/ToFVision/None]");
                Console.WriteLine(string.Empty);
                Console.WriteLine("IPFVERSION");
                Console.WriteLine("Example: PresenceDetectionValidator.exe IPFVERSION");
                Console.WriteLine("Description: This will return the IPF version on the platform.");
            }
            catch (Exception)
            {
                logger.Error("Exception occurred in ReturnHelpCommands() method.");
            }
        }

        /// <summary>
        /// Checked in Main before the keyword lookup. An argument that fails it is reported and
        /// skipped.
        /// </summary>
        private static bool IsArgumentValid(string arg) => Regex.IsMatch(arg, @"[a-zA-Z0-9:=\\""]+");
    }
}
