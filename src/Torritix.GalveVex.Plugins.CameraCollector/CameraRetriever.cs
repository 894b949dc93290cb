/*
 * Finds camera devices by enumerating the devices under three driver class GUIDs in a fixed
 * preference order, then builds one CameraDataEx per device. Control runs from GetAllCameraData to
 * GetCameraDataExByDriverClassGuid for each GUID. For each device, that method calls
 * GetCameraUSBData to match it to a USB root hub port, then CreateCameraDataEx to build the
 * record. Failures in the USB lookup fall back to unknown USB values, and a failure while building
 * a record drops that device; neither stops the scan. The only shared state is the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.GalveVex.Datatypes;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;
using static Torritix.GalveVex.Sdk.Common.Utilities.Helpers.DeviceEnumeration;
using Google.Protobuf.WellKnownTypes;


namespace Torritix.GalveVex.Plugins
{
    /// <summary>
    /// Interface for Camera retriever.
    /// </summary>
    public interface ICameraRetriever
    {
        /// <summary>
        /// Methos to retrieve all the camera data.
        /// </summary>
        /// <returns>The retrieved list of CameraDataEx contains camera related.</returns>
        List<CameraDataEx> GetAllCameraData();
    }

    /// <summary>
    /// The `CameraRetriever` class is responsible for retrieving camera data by enumerating devices using specific driver class GUIDs.
    /// </summary>
    public class CameraRetriever : ICameraRetriever
    {
        private readonly IDtpLog _log;

        /// <summary>
        /// SystemGuid devices are used when any pass the name filter; CameraGuid and ImageGuid are
        /// queried only as a fallback.
        /// </summary>
        private const string SystemGuid = "{4d36e97d-e325-11ce-bfc1-08002be10318}";
        private const string CameraGuid = "{ca3e7ab9-b4c3-4ae6-8251-579ef933890f}";
        private const string ImageGuid = "{6bdd1fc6-810f-11d0-bec7-08002be2092f}";

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraRetriever"/> class.
        /// </summary>
        /// <param name="log">IDtpLog instance for logging.</param>
        public CameraRetriever(IDtpLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Retrieves a list of CameraDataEx objects containing information about the cameras.
        /// </summary>
        /// <returns>A list of CameraDataEx objects representing the cameras found on the system.</returns>
        public List<CameraDataEx> GetAllCameraData()
        {
            List<CameraDataEx> systemCamerasResult = GetCameraDataExByDriverClassGuid(SystemGuid);
            // Any match under SystemGuid wins, and the other two classes are then not queried at
            // all.
            if (systemCamerasResult.Count > 0)
            {
                return systemCamerasResult;
            }

            List<CameraDataEx> camerasResult = GetCameraDataExByDriverClassGuid(CameraGuid);
            List<CameraDataEx> imageCamerasResult = GetCameraDataExByDriverClassGuid(ImageGuid);
            // In the fallback, CameraGuid devices come first, then ImageGuid devices; the two
            // lists are joined without removing duplicates.
            return camerasResult.Concat(imageCamerasResult).ToList();
        }

        private List<CameraDataEx> GetCameraDataExByDriverClassGuid(string guid)
        {
            List<DeviceInformation> driverObject = new();
            // The call's return value is discarded; the results come back only through the list it
            // fills.
            _ = DeviceEnumeration.GetAllDevInfoForClassGuid(guid, driverObject);
            List<CameraDataEx> cameraData = new();

            foreach (var driver in driverObject)
            {
                // Under SystemGuid, a device is kept only if its Name contains "camera" (any case)
                // and its DeviceId has no "_BUS".
                if (guid.Equals(SystemGuid) && (!driver.Name.Contains("camera", StringComparison.InvariantCultureIgnoreCase) ||
                                                driver.DeviceId.Contains("_BUS", StringComparison.InvariantCultureIgnoreCase)))
                {
                    continue;
                }
                // Devices with no PnPClass are skipped for every GUID.
                if (string.IsNullOrEmpty(driver.PnPClass))
                {
                    continue;
                }

                // The id is cut four characters past "PID_". For example,
                // "USB\VID_ABCD&PID_1234&MI_00\x" has "PID_" at index 13, so Substring(0, 21)
                // gives "USB\VID_ABCD&PID_1234", which is then searched for among USB device
                // instance ids.
                string deviceIdSubstring = driver.DeviceId?.Substring(0, driver.DeviceId.IndexOf("PID_") + 8);
                (int? portNo, USBVersion USBversion, int? maxPowerComsUsptionInmA) cameraUsbData = GetCameraUSBData(deviceIdSubstring);
                CameraDataEx cameraDataObject = CreateCameraDataEx(driver,cameraUsbData);
                // A null record means CreateCameraDataEx failed and already logged it, so the
                // device is left out.
                if (cameraDataObject != null)
                {
                    cameraData.Add(cameraDataObject);
                }
            }

            return cameraData;
        }

        /// <summary>
        /// The GetCameraUSBData method retrieves information about USB devices that contain a specific device ID substring.
        /// </summary>
        /// <param name="deviceIdSubstring">The substring to search for in the device ID of each USB device.</param>
        /// <returns>A tuple containing the port number, USB version, and maximum power consumption in milliamperes for the matching USB device. If no matching device is found, the port number and power consumption are null and the USB version is unknown.</returns>
        public (int? PortNo, USBVersion USBversion, int ? maxPowerComsUsptionInmA) GetCameraUSBData(string deviceIdSubstring)
        {
            try
            {
                int maxPowerConsumptionInmA = 0;
                USBVersion USBversion = USBVersion.UsbUnknown;
                // Only ports on each host controller's root hub are checked; ports flagged IsHub
                // are skipped, not searched.
                foreach (var controller in USBEnumerationHelper.GetHostControllers())
                {
                    foreach (var port in controller.GetRootHub().GetPorts())
                    {
                        if (port.IsHub)
                        {
                            continue;
                        }

                        var device = port.GetDevice();
                        if (device is null)
                        {
                            continue;
                        }

                        // The first device whose instance id contains the substring wins, and the
                        // search stops there.
                        if (device.DevInstanceID.Contains(deviceIdSubstring))
                        {
                            // Low and full speed map to USB 1.1 at 100 mA, SuperSpeed to USB 3.0
                            // at 900 mA, and any other speed string to USB 2.0 at 500 mA.
                            if (port.Speed == "UsbLowSpeed"||port.Speed =="UsbFullSpeed")
                            {
                                USBversion = USBVersion.Usb11;
                                maxPowerConsumptionInmA = 100;
                            }
                            else if (port.Speed == "UsbSuperSpeed")
                            {
                                USBversion = USBVersion.Usb30;
                                maxPowerConsumptionInmA = 900;
                            }
                            else
                            {
                                USBversion = USBVersion.Usb20;
                                maxPowerConsumptionInmA = 500;
                            }
                            return (device.PortNumber, USBversion, maxPowerConsumptionInmA);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(CameraCollector.ErrorMessage)
                     .Debug(ex, message: "Exception Occurred while getting USB Port Info.");
            }
            // Reached both when no port matched and after a logged exception, so callers cannot
            // tell the two apart.
            return (null,USBVersion.UsbUnknown,null);
        }

        private CameraDataEx CreateCameraDataEx(DeviceInformation driverObj, (int? PortNo, USBVersion USBversion, int? maxPowerComsUsptionInmA) usbDeviceData)
        {
            try
            {
                Array splitDataArr = Array.Empty<string>();
                string vendorId = string.Empty;
                string revision = string.Empty;

                // An empty HardwareIds list throws here; the catch below turns that into a null
                // record.
                string hardwareId = driverObj.HardwareIds[0];
                string classGuid = driverObj.ClassGuid;
                string deviceId = driverObj.DeviceId;
                var deviceLocator = $"{hardwareId}/{classGuid}";

                //Spliting vendor Id
                if (hardwareId.Contains("VID_"))
                {
                    // For "USB\VID_ABCD&PID_1234&REV_0100" the parts are "USB\", "ABCD",
                    // "PID_1234" and "REV_0100", so index 1 gives "ABCD". The VEN_ branch works
                    // the same way.
                    splitDataArr = hardwareId.Split(new[] { "VID_", "&" }, StringSplitOptions.RemoveEmptyEntries);
                    vendorId = splitDataArr.Length > 1 ? (string)splitDataArr.GetValue(1) : string.Empty;
                }
                else if (hardwareId.Contains("VEN_"))
                {
                    splitDataArr = hardwareId.Split(new[] { "VEN_", "&" }, StringSplitOptions.RemoveEmptyEntries);
                    vendorId = splitDataArr.Length > 1 ? (string)splitDataArr.GetValue(1) : string.Empty;
                }

                //spliting revision
                if (hardwareId.Contains("REV_"))
                {
                    // For the same id, splitting on "REV_" and "&" gives "USB\VID_ABCD",
                    // "PID_1234" and "0100", so index 2 gives "0100".
                    splitDataArr = hardwareId.Split(new[] { "REV_", "&" }, StringSplitOptions.RemoveEmptyEntries);
                    revision = splitDataArr.Length > 2 ? (string)splitDataArr.GetValue(2) : string.Empty;
                }

                // The driver date is marked as UTC before conversion, because
                // Timestamp.FromDateTime rejects values whose Kind is not UTC.
                CameraDataEx cameraDataEx = new()
                {
                    ItemId = new("Webcam_" + deviceId),
                    CollectionTime = DateTimeOffset.UtcNow,
                    Data = new CameraInfo
                    {
                        Name = driverObj.Description,
                        Description = "Camera",
                        HardwareID = hardwareId,
                        DeviceLocator = deviceLocator,
                        FriendlyName = driverObj.FriendlyName,
                        Manufacturer = driverObj.Manufacturer,
                        DriverVersion = driverObj.DriverVersion,
                        InfName = driverObj.InfFile,
                        DriverProvider = driverObj.DriverProvider,
                        VendorID = vendorId,
                        DeviceInstanceId = deviceId,
                        Revision = revision,
                        DriverDate = Timestamp.FromDateTime(DateTime.SpecifyKind(driverObj.DriverDate, DateTimeKind.Utc)),
                        ParentPort = usbDeviceData.PortNo,
                        USBVersion = usbDeviceData.USBversion,
                        MaxPowerConsumptionInmA = usbDeviceData.maxPowerComsUsptionInmA,
                    }
                };
                 // These three capability strings are added to every record.
                 cameraDataEx.Data.Capability.Add("Camera");
                 cameraDataEx.Data.Capability.Add("VideoCapture");
                 cameraDataEx.Data.Capability.Add("VideoCaptureBaseFilter");
                return cameraDataEx;
            }
            catch (Exception ex)
            {
               // Returning null lets the caller skip this device and keep going with the rest.
               _log.Error(CameraCollector.ErrorMessage).Debug(ex, message: $"While creating {nameof(CameraDataEx)} by {driverObj.Name} under {driverObj.PnPClass}.");
               return null;
            }
        }
    }
}
