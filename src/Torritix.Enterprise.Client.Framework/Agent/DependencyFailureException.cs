/*
 * A plugin-state exception that also records a dependency fail code. When converted to a WCF
 * fault, its typed detail carries both the state and the fail code.
 */
namespace Torritix.Enterprise.Client.Framework.Agent
{
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage()]
public sealed class DependencyFailureException : InvalidPluginStateException, Obviria.ServiceModel.Dispatcher.IFaultException
{
public Torritix.Enterprise.Client.Framework.Contract.Common.DependencyFailCode FailCode {get;}
public DependencyFailureException(Torritix.Enterprise.Client.Framework.Contract.Common.PluginState state, Torritix.Enterprise.Client.Framework.Contract.Common.DependencyFailCode failCode, string reason) : base(state, reason)
{
FailCode = failCode;
}
public DependencyFailureException(Torritix.Enterprise.Client.Framework.Contract.Common.PluginState state, Torritix.Enterprise.Client.Framework.Contract.Common.DependencyFailCode failCode, string reason, System.Exception innerException) : base(state, reason, innerException)
{
FailCode = failCode;
}
/// <summary>
/// This re-implements the interface member, so callers converting through IFaultException get this
/// detail type rather than the base class's. The fault uses the exception message as its reason and
/// a sender fault code with a null subcode.
/// </summary>
System.ServiceModel.FaultException Obviria.ServiceModel.Dispatcher.IFaultException.ToFaultException()
{
return new System.ServiceModel.FaultException<Torritix.Enterprise.Client.Framework.Contract.Fault.DependencyFailurePluginStateDetail>(
new Torritix.Enterprise.Client.Framework.Contract.Fault.DependencyFailurePluginStateDetail(State, FailCode),
new System.ServiceModel.FaultReason(Message),
System.ServiceModel.FaultCode.CreateSenderFaultCode(null));
}
}
}
