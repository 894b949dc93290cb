namespace Torritix.Enterprise.Client.Framework.Contract.ToastAdapter
{
    public interface IToastAdapter : IContract
    {
        void Awake();
    }
}
