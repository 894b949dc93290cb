using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using PInvoke;
using Torritix.GalveVex.Sdk.Exceptions;

namespace Torritix.GalveVex.Plugins.SystemNotification
{
    /// <summary>
    /// The one hidden message-only window, on its own thread, that receives the Win32 notifications
    /// the providers register for, and raises every message it gets to
    /// <see cref="OnWin32MessagesReceived"/> on that thread. The window comes up with the first
    /// registration. Registrations are counted per GUID, so several users of one GUID share one
    /// native registration.
    /// </summary>
    internal sealed class Win32EventCore
    {
        private const string WindowClassName = "Torritix.GalveVex.SystemNotification.Win32EventCore";
        private static readonly Lazy<Win32EventCore> _instance = new Lazy<Win32EventCore>(() => new Win32EventCore());

        private readonly Dictionary<Guid, Registration> _devices = new();
        private readonly Dictionary<Guid, Registration> _powerSettings = new();
        private readonly Dictionary<Guid, Registration> _suspendResume = new();
        private readonly User32.WndProc _wndProc;
        private bool _classRegistered;
        private IntPtr _hwnd;

        private sealed class Registration
        {
            public IntPtr Handle;
            public int Count;
            public Func<IntPtr, bool> Unregister;
        }

        private Win32EventCore()
        {
            _wndProc = WndProc;
        }

        public static Win32EventCore Instance => _instance.Value;

        public object Sync { get; } = new object();

        public event EventHandler<Win32MessageArgument> OnWin32MessagesReceived;

        public void RegisterDeviceNotification(Guid classId) =>
            Register(_devices, classId, hwnd =>
            {
                var filter = new User32.DEV_BROADCAST_DEVICEINTERFACE
                {
                    dbcc_size = Marshal.SizeOf<User32.DEV_BROADCAST_DEVICEINTERFACE>(),
                    dbcc_devicetype = User32.Constants.DBT_DEVTYP_DEVICEINTERFACE,
                    dbcc_classguid = classId
                };
                return User32.RegisterDeviceNotification(hwnd, ref filter, User32.Constants.DEVICE_NOTIFY_WINDOW_HANDLE);
            }, User32.UnregisterDeviceNotification);

        public void DeregisterDeviceNotification(Guid classId) => Deregister(_devices, classId);

        public void RegisterPowerSettingNotification(Guid powerSetting) =>
            Register(_powerSettings, powerSetting,
                hwnd => User32.RegisterPowerSettingNotification(hwnd, ref powerSetting, User32.Constants.DEVICE_NOTIFY_WINDOW_HANDLE),
                User32.UnregisterPowerSettingNotification);

        public void DeregisterPowerSettingNotification(Guid powerSetting) => Deregister(_powerSettings, powerSetting);

        public void RegisterSuspendResumeNotification() =>
            Register(_suspendResume, Guid.Empty,
                hwnd => User32.RegisterSuspendResumeNotification(hwnd, User32.Constants.DEVICE_NOTIFY_WINDOW_HANDLE),
                User32.UnregisterSuspendResumeNotification);

        public void DeregisterSuspendResumeNotification() => Deregister(_suspendResume, Guid.Empty);

        /// <summary>Ends every registration and closes the window; the next registration opens it again.</summary>
        public void Exit()
        {
            lock (Sync)
            {
                foreach (var registrations in new[] { _devices, _powerSettings, _suspendResume })
                {
                    foreach (Guid id in new List<Guid>(registrations.Keys))
                    {
                        registrations[id].Count = 1;
                        Deregister(registrations, id);
                    }
                }

                if (_hwnd != IntPtr.Zero)
                {
                    // The window's WM_DESTROY ends its thread.
                    User32.PostMessage(_hwnd, User32.Constants.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    _hwnd = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Reads the POWERBROADCAST_SETTING that a power-setting message points to, and its data; a
        /// message without one (a null pointer) gives an empty setting and no data.
        /// </summary>
        public static void ExtractPowerSettingData(nint psPtr, out User32.POWERBROADCAST_SETTING ps, out byte[] data)
        {
            if (psPtr == 0)
            {
                ps = default;
                data = Array.Empty<byte>();
                return;
            }

            ps = Marshal.PtrToStructure<User32.POWERBROADCAST_SETTING>(psPtr);
            data = new byte[ps.DataLength];
            Marshal.Copy(psPtr + Marshal.SizeOf<User32.POWERBROADCAST_SETTING>(), data, 0, data.Length);
        }

        private void Register(Dictionary<Guid, Registration> registrations, Guid id, Func<IntPtr, IntPtr> register, Func<IntPtr, bool> unregister)
        {
            lock (Sync)
            {
                if (registrations.TryGetValue(id, out Registration existing))
                {
                    existing.Count++;
                    return;
                }

                IntPtr handle = register(EnsureWindow());
                if (handle == IntPtr.Zero)
                {
                    throw new DtpException($"unable to register the window for the notifications of {id}")
                    {
                        HResult = Marshal.GetHRForLastWin32Error()
                    };
                }

                registrations[id] = new Registration { Handle = handle, Count = 1, Unregister = unregister };
            }
        }

        private void Deregister(Dictionary<Guid, Registration> registrations, Guid id)
        {
            lock (Sync)
            {
                if (!registrations.TryGetValue(id, out Registration existing) || --existing.Count > 0)
                {
                    return;
                }

                registrations.Remove(id);
                if (!existing.Unregister(existing.Handle))
                {
                    Shared.Log.Error($"unable to end the registration for the notifications of {id}: error {Marshal.GetLastWin32Error()}");
                }
            }
        }

        /// <summary>The window, created on a new thread that then pumps its messages.</summary>
        private IntPtr EnsureWindow()
        {
            if (_hwnd != IntPtr.Zero)
            {
                return _hwnd;
            }

            Exception error = null;
            using (var created = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        _hwnd = CreateWindow();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }

                    created.Set();
                    while (error == null && User32.GetMessage(out User32.MSG msg, IntPtr.Zero, 0, 0) > 0)
                    {
                        User32.DispatchMessage(ref msg);
                    }
                })
                {
                    IsBackground = true,
                    Name = nameof(Win32EventCore)
                };
                thread.Start();
                created.Wait();
            }

            if (error != null)
            {
                throw new DtpException("unable to create the window for Win32 notifications", error);
            }

            return _hwnd;
        }

        private IntPtr CreateWindow()
        {
            IntPtr instance = Marshal.GetHINSTANCE(typeof(Win32EventCore).Module);
            if (!_classRegistered)
            {
                var windowClass = new User32.WNDCLASSEX
                {
                    cbSize = Marshal.SizeOf<User32.WNDCLASSEX>(),
                    lpfnWndProc = _wndProc,
                    hInstance = instance,
                    lpszClassName = WindowClassName
                };
                if (User32.RegisterClassEx(ref windowClass) == 0)
                {
                    throw new Win32Exception();
                }

                _classRegistered = true;
            }

            IntPtr hwnd = User32.CreateWindowEx(0, WindowClassName, string.Empty, 0, 0, 0, 0, 0, User32.HWND_MESSAGE, IntPtr.Zero, instance, IntPtr.Zero);
            if (hwnd == IntPtr.Zero)
            {
                throw new Win32Exception();
            }

            return hwnd;
        }

        private IntPtr WndProc(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam)
        {
            if (message == User32.Constants.WM_DESTROY)
            {
                User32.PostQuitMessage(0);
            }

            try
            {
                OnWin32MessagesReceived?.Invoke(this, new Win32MessageArgument(message, (ulong)wParam.ToInt64(), (ulong)lParam.ToInt64()));
            }
            catch (Exception e)
            {
                // Nothing may leave a window procedure.
                Shared.Log.Error($"a handler of the Win32 message {message} failed").Debug(e);
            }

            return User32.DefWindowProc(hwnd, message, wParam, lParam);
        }
    }
}
