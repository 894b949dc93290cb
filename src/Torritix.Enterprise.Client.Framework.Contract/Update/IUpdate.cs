namespace Torritix.Enterprise.Client.Framework.Contract.Update
{
    public interface IUpdate : IContract
    {
        bool StartDownloadAndInstallUpdate();

        bool IsUpdateAvailable();

        void SetDeferredInstallation(bool value);
    }
}
