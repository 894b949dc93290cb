/*
 * A plugin invocation exception that records the plugin state involved. It can be converted to a
 * WCF fault whose detail holds that state.
 */
namespace Torritix.Enterprise.Client.Framework.Agent
{
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage()]
public class InvalidPluginStateException : PluginInvocationException, Obviria.ServiceModel.Dispatcher.IFaultException
{
public Contract.Common.PluginState State {get;}
public InvalidPluginStateException(Torritix.Enterprise.Client.Framework.Contract.Common.PluginState state, string reason) : base(reason)
{
State = state;
}
public InvalidPluginStateException(Torritix.Enterprise.Client.Framework.Contract.Common.PluginState state, string reason, System.Exception innerException) : base(reason, innerException)
{
State = state;
}
/// <summary>
/// Picks the exception type from the runtime type of the state info. For example, a
/// DependencyFailurePluginStateInfo yields a DependencyFailureException carrying its fail code,
/// while any other info yields this base type with only state and reason. A null stateInfo fails
/// the type check and then throws NullReferenceException on the State read.
/// </summary>
public static InvalidPluginStateException Create(Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo stateInfo)
{
var failureInfo = stateInfo as Torritix.Enterprise.Client.Framework.Contract.Common.DependencyFailurePluginStateInfo;
if (failureInfo != null)
{
return new DependencyFailureException(failureInfo.State, failureInfo.FailCode, failureInfo.Reason);
}
return new InvalidPluginStateException(stateInfo.State, stateInfo.Reason);
}
/// <summary>
/// The fault detail carries only State. The reason comes from Message, and the fault code is a
/// sender code with a null subcode.
/// </summary>
System.ServiceModel.FaultException Obviria.ServiceModel.Dispatcher.IFaultException.ToFaultException()
{
return new System.ServiceModel.FaultException<Torritix.Enterprise.Client.Framework.Contract.Fault.InvalidPluginStateDetail>(
new Torritix.Enterprise.Client.Framework.Contract.Fault.InvalidPluginStateDetail(State),
new System.ServiceModel.FaultReason(Message),
System.ServiceModel.FaultCode.CreateSenderFaultCode(null));
}
}
}
