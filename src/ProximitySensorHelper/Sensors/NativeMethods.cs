using ProximitySensorHelper.Common;
using System;
using System.Runtime.InteropServices;

namespace ProximitySensorHelper.Sensors
{
    /// <summary>
    /// The Windows Sensor API's COM interfaces (sensorsapi.h), in vtable order. Slots the helper
    /// does not call are declared with untyped arguments only to keep the order.
    /// </summary>
    [ComImport, Guid("BD77DB67-45A8-42DC-8D00-6DCF15F8377A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ISensorManager
    {
        [PreserveSig]
        int GetSensorsByCategory([In, MarshalAs(UnmanagedType.LPStruct)] Guid sensorCategory, out ISensorCollection sensorsFound);

        [PreserveSig]
        int GetSensorsByType([In, MarshalAs(UnmanagedType.LPStruct)] Guid sensorType, out ISensorCollection sensorsFound);

        [PreserveSig]
        int GetSensorByID([In, MarshalAs(UnmanagedType.LPStruct)] Guid sensorId, out ISensor sensor);

        void SetEventSink(IntPtr events);

        void RequestPermissions(IntPtr parent, ISensorCollection sensors, [MarshalAs(UnmanagedType.Bool)] bool modal);
    }

    [ComImport, Guid("23571E11-E545-4DD8-A337-B89BF44B10DF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ISensorCollection
    {
        ISensor GetAt(uint index);

        uint GetCount();

        void Add(ISensor sensor);

        void Remove(ISensor sensor);

        void RemoveByID([In, MarshalAs(UnmanagedType.LPStruct)] Guid sensorId);

        void Clear();
    }

    [ComImport, Guid("5FA08F80-2657-458E-AF75-46F73FA6AC5C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ISensor
    {
        Guid GetID();

        Guid GetCategory();

        Guid GetType();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFriendlyName();

        [PreserveSig]
        int GetProperty([In] ref PropertyKey key, out PropVariant property);

        void GetProperties(IntPtr keys, out IntPtr properties);

        void GetSupportedDataFields(out IntPtr dataFields);

        void SetProperties(IntPtr properties, out IntPtr results);

        void SupportsDataField([In] ref PropertyKey key, [MarshalAs(UnmanagedType.VariantBool)] out bool isSupported);

        void GetState(out int state);

        void GetData(out IntPtr dataReport);

        void SupportsEvent([In, MarshalAs(UnmanagedType.LPStruct)] Guid eventGuid, [MarshalAs(UnmanagedType.VariantBool)] out bool isSupported);

        void GetEventInterest(out IntPtr values, out uint count);

        void SetEventInterest(IntPtr values, uint count);

        void SetEventSink(ISensorEvents events);
    }

    [ComImport, Guid("5D8DCC91-4641-47E7-B7C3-B74F48A6C391"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ISensorEvents
    {
    }

    [ComImport, Guid("77A1C827-FCD2-4689-8915-9D613CC5FA3E"), ClassInterface(ClassInterfaceType.None)]
    internal class SensorManagerClass
    {
    }

    /// <summary>
    /// A PROPVARIANT holding one of the scalar or string types the sensor properties use.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PropVariant
    {
        private const ushort VT_I4 = 3;
        private const ushort VT_UI2 = 18;
        private const ushort VT_UI4 = 19;
        private const ushort VT_LPWSTR = 31;

        private ushort _valueType;
        private ushort _reserved1;
        private ushort _reserved2;
        private ushort _reserved3;
        private IntPtr _value;
        private IntPtr _value2;

        internal object Value
        {
            get
            {
                switch (_valueType)
                {
                    case VT_LPWSTR:
                        return Marshal.PtrToStringUni(_value);
                    case VT_UI2:
                        return (ushort)(_value.ToInt64() & 0xFFFF);
                    case VT_UI4:
                        return (uint)(_value.ToInt64() & 0xFFFFFFFF);
                    case VT_I4:
                        return (int)(_value.ToInt64() & 0xFFFFFFFF);
                    default:
                        return null;
                }
            }
        }

        [DllImport("ole32.dll")]
        internal static extern int PropVariantClear(ref PropVariant propVariant);
    }
}
