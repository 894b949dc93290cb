using System.ServiceModel;

namespace Torritix.Obviria.ServiceModel.Dispatcher
{
    /// <summary>
    /// An exception that knows the fault a service call returns for it; the dispatcher hands
    /// other exceptions back as they are.
    /// </summary>
    public interface IFaultException
    {
        FaultException ToFaultException();
    }
}
