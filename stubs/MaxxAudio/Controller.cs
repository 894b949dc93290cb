// Stands in for the audio driver SDK's MaxxAudioAPOShellFactory.Controller (the controller a client
// opens on the driver); the driver is a device and is not here. Only the members 013 calls; each call
// goes to the in-process MaxxAudioDevice.
using System;
using MaxxAudioCommon;

namespace MaxxAudioAPOShellFactory.Controller
{
    /// <summary>
    /// Raised with the changed value's name (a DOAPIValueType) and its new value.
    /// </summary>
    public delegate void ChangeNotificationCallback(object parameter, object value);

    public interface IController
    {
        event ChangeNotificationCallback ValueChangeCallback;

        bool Initialize(string path, int flags, string options);

        void Uninitialize();

        Version GetMAVersion();

        bool GetParameter(uint parameterId, out double value);

        bool SetParameter(uint parameterId, double value);

        bool SetParameter(uint parameterId, uint value);

        /// <summary>
        /// With a null buffer, size receives the element count; otherwise up to size elements are
        /// written to the buffer and size receives the number written.
        /// </summary>
        bool GetChunk(uint chunkType, IntPtr buffer, ref ulong size);

        bool SetChunk(uint chunkType, IntPtr buffer, ulong size);
    }

    public class ControllerFactory
    {
        public IController Create(string clientName)
        {
            return new Controller();
        }
    }

    internal sealed class Controller : IController
    {
        public event ChangeNotificationCallback ValueChangeCallback;

        public bool Initialize(string path, int flags, string options)
        {
            MaxxAudioDevice.Attach(this);
            return true;
        }

        public void Uninitialize()
        {
            MaxxAudioDevice.Detach(this);
        }

        public Version GetMAVersion()
        {
            return MaxxAudioDevice.Version;
        }

        public bool GetParameter(uint parameterId, out double value)
        {
            return MaxxAudioDevice.GetParameter((MADevID)parameterId, out value);
        }

        public bool SetParameter(uint parameterId, double value)
        {
            return MaxxAudioDevice.SetParameter((MADevID)parameterId, value);
        }

        public bool SetParameter(uint parameterId, uint value)
        {
            return SetParameter(parameterId, (double)value);
        }

        public bool GetChunk(uint chunkType, IntPtr buffer, ref ulong size)
        {
            return MaxxAudioDevice.GetChunk(chunkType, buffer, ref size);
        }

        public bool SetChunk(uint chunkType, IntPtr buffer, ulong size)
        {
            return MaxxAudioDevice.SetChunk(chunkType, buffer, size);
        }

        internal void Notify(object parameter, object value)
        {
            ValueChangeCallback?.Invoke(parameter, value);
        }
    }
}
