using System;

namespace Torritix.Enterprise.Client.Framework.Contract.Test
{
    /// <summary>
    /// Calls a test plugin answers to exercise the framework: arguments, states, notifications.
    /// </summary>
    public interface ITest : IContract
    {
        void TakeArguments(Guid id, int intValue, string stringValue, string anotherString, SimpleData simpleData, SimpleData anotherData);

        long TakeArgumentsWithResult(double doubleValue);

        void ReportPluginInvocationError();

        void ReportBlockedState();

        void ReportSoftDependencyFailureState();

        void ReportHardDependencyFailureState();

        void NotifyOthers();

        void NotifyOtherOne();

        void NotifySome();

        void SendMessage();
    }

    public sealed class SimpleData
    {
    }
}
