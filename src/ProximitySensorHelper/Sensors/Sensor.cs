using ProximitySensorHelper.Common;
using System;
using System.Runtime.InteropServices;

namespace ProximitySensorHelper.Sensors
{
    /// <summary>
    /// One sensor the Sensor API reports, read through its COM interface.
    /// </summary>
    public class Sensor : Disposable
    {
        private static readonly Guid _SensorPropertyFormat = new Guid("7F8383EC-D3EC-495C-A8CF-B8BBE85C2920");
        private static readonly PropertyKey _ManufacturerKey = new PropertyKey(_SensorPropertyFormat, 6);
        private static readonly PropertyKey _ConnectionTypeKey = new PropertyKey(_SensorPropertyFormat, 11);
        private static readonly PropertyKey _DevicePathKey = new PropertyKey(_SensorPropertyFormat, 15);
        private static readonly PropertyKey _HidUsageKey = new PropertyKey(_SensorPropertyFormat, 22);

        private ISensor _iSensor;

        internal Sensor(ISensor iSensor)
        {
            _iSensor = iSensor;
        }

        public string SensorManufacturer
        {
            get { return GetProperty(_ManufacturerKey) as string; }
        }

        /// <summary>
        /// 0 integrated, 1 attached, 2 external.
        /// </summary>
        public uint SensorConnectionType
        {
            get { return Convert.ToUInt32(GetProperty(_ConnectionTypeKey) ?? 0u); }
        }

        public uint HIDUsage
        {
            get { return Convert.ToUInt32(GetProperty(_HidUsageKey) ?? 0u); }
        }

        public string SensorDevicePath
        {
            get { return GetProperty(_DevicePathKey) as string; }
        }

        /// <summary>
        /// The property's value, or null when the sensor does not report it.
        /// </summary>
        private object GetProperty(PropertyKey key)
        {
            PropVariant property;
            if (_iSensor.GetProperty(ref key, out property) != 0)
            {
                return null;
            }

            try
            {
                return property.Value;
            }
            finally
            {
                PropVariant.PropVariantClear(ref property);
            }
        }

        protected override void DisposeManagedResources() { }

        protected override void DisposeUnmanagedResources()
        {
            if (_iSensor != null)
            {
                Marshal.ReleaseComObject(_iSensor);
                _iSensor = null;
            }
        }
    }
}
