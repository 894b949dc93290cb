using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Contract.ProximitySensor
{
    /// <summary>
    /// The presence sensor: which sensor and platform, on-look detection snooze, and the networks
    /// where on-looker detection and adaptive dimming are active.
    /// </summary>
    public interface IProximitySensor : IContract
    {
        void SetOnboardingCompletionStatus(bool value);

        SensorType GetSensorType();

        PlatformType GetPlatform();

        ServiceType GetService();

        SensorCategory GetSensorCategory();

        bool IsDPeMInstalled();

        string GetDPeMPath();

        bool IsODSnoozeEnabled();

        Task StopODSnooze();

        bool StartODSnooze();

        bool IsOnlookerPaused();

        bool IsAdaptiveDimmingPaused();

        Dictionary<string, bool> GetOnlookerNBCPActiveSettings();

        Dictionary<string, bool> GetAdaptiveDimmingNBCPActiveSettings();

        bool UpdateOnlookerNBCPActiveSetting(string ssid, bool activate);

        bool UpdateAdaptiveDimmingNBCPActiveSetting(string ssid, bool activate);

        SystemInfo GetSystemInfo();
    }

    public static class ProximitySensorEvent
    {
        public static readonly Guid OnActivity = new Guid("2A7C5E93-4B1D-4E68-8F0A-9D3B6C1E5F01");
    }

    public enum SensorType
    {
        Camera = 0,
        Vision,
    }

    public enum PlatformType
    {
        OptiPlex = 0,
        PrecisionMobile,
        LatitudeDesktop,
    }

    public enum ServiceType
    {
    }

    public enum SensorCategory
    {
        ProximitySensorUnknown = 0,
        OnboardSensor,
        LatitudeDesktop,
    }

    public sealed class SystemInfo
    {
    }
}
