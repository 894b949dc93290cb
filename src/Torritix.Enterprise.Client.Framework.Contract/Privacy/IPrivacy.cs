using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Privacy
{
    public interface IPrivacy : IContract
    {
        bool IsCameraOrMicrophonePrivacySupported();

        bool IsSafeScreenSupported();

        bool IsSetSafeScreenSupported();

        List<PrivacyCapabilities> GetCapabilities();
    }

    public enum PrivacyCapabilities
    {
        Camera = 0,
        Microphone,
        SafeScreen,
        SafeScreenSettable,
    }
}
