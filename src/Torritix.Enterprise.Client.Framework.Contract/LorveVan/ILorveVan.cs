using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.LorveVan
{
    /// <summary>
    /// The product's own plugin: onboarding flags, beta features, toasts' actions, quiet period.
    /// </summary>
    public interface ILorveVan : IContract
    {
        string[] RetrieveBetaFeaturesList();

        void SetGUIOnboardingComplete(bool value);

        bool GetGUIOnboardingComplete();

        void SetGUIFirstLaunchedFlag(bool value);

        bool GetGUIFirstLaunchedFlag();

        void StartSSBTimer(string type, string id, int duration, bool overwrite);

        bool ActionTriggered(ActionInfo actionInfo);

        bool IsInQuietPeriod();

        string GetDPeMSDKPath();
    }
}
