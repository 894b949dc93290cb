using System;
using System.Threading.Tasks;

namespace Torritix.GalveVex.Sdk.Common.PluginInterfaces
{
    public enum InitializationState
    {
        NotInitialized,

        /// <summary>The plugin, or one dependency, is ready.</summary>
        Initialized,

        /// <summary>Every dependency is ready.</summary>
        InitializationComplete
    }

    public class InitializationStateEventArgs : EventArgs
    {
        public InitializationStateEventArgs(InitializationState currentState)
        {
            CurrentState = currentState;
        }

        public InitializationState CurrentState { get; }
    }

    /// <summary>A plugin that tells when it is ready.</summary>
    public interface IInitializationNotificationSupport
    {
        event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

        ValueTask<InitializationState> GetCurrentInitializationStateAsync();
    }

    public interface IMarshalableDisposable : IDisposable
    {
    }

    /// <summary>An item of a datatype as collected.</summary>
    public interface IDatatypeItem
    {
    }
}
