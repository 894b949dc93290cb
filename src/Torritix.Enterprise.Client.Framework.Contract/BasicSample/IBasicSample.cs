namespace Torritix.Enterprise.Client.Framework.Contract.BasicSample
{
    public interface IBasicSample : IContract
    {
        void Initialize();

        bool SampleMethod(bool sampleFlag);
    }
}
