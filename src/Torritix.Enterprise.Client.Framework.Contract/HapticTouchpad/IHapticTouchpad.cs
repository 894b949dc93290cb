namespace Torritix.Enterprise.Client.Framework.Contract.HapticTouchpad
{
    public interface IHapticTouchpad : IContract
    {
        bool EnableHapticFeedback(bool enable);

        bool IsHapticFeedbackEnabled();

        bool SetHapticFeedbackIntensity(IntensityLevel level);

        IntensityLevel GetHapticFeedbackIntensity();
    }

    public enum IntensityLevel
    {
    }
}
