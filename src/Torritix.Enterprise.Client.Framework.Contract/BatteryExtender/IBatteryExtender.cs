namespace Torritix.Enterprise.Client.Framework.Contract.BatteryExtender
{
    public interface IBatteryExtender : IContract
    {
        bool OverridePersona(string persona);
    }
}
