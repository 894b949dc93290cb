/*
 * Gives one plugin contract a scoped view of a shared scheduler. Each register, unregister and
 * query call passes the contract type's name to the wrapped scheduler as the owner key and wraps
 * library results in plugin types. The constructor subscribes to the scheduler's events and
 * Dispose unsubscribes. Expired events are forwarded only when they belong to this contract, while
 * data-change events are forwarded for all owners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Scheduler;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    public sealed class PluginScheduler<TPlugin> : IPluginScheduler, IDisposable
        where TPlugin : IContract
    {
        /// <summary>
        /// Computed once per closed generic type, so every PluginScheduler for the same TPlugin
        /// shares this owner key, both for calls and for filtering expired events.
        /// </summary>
        private static readonly string _ContractName = PluginMetadata<TPlugin>.ContractType.Name;
        private readonly bool _LeaveActive;
        private readonly Obviria.Scheduler.IScheduler _Scheduler;

        public event PluginSchedulerEventHandler EventExpired;
        public event PluginDataChangedEventHandler EventDataChanged;


        public PluginScheduler(Obviria.Scheduler.IScheduler scheduler, bool leaveActive)
        {
            _LeaveActive = leaveActive;
            _Scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));

            _Scheduler.EventExpired += Scheduler_EventExpired;
            _Scheduler.EventDataChanged += Scheduler_EventDataChanged;
        }


        public void Dispose()
        {
            // Unsubscribing first stops the scheduler's event lists from keeping this instance
            // reachable and from calling into it after disposal.
            _Scheduler.EventExpired -= Scheduler_EventExpired;
            _Scheduler.EventDataChanged -= Scheduler_EventDataChanged;

            // With leaveActive false this instance owns the scheduler and disposes it; the cast
            // throws InvalidCastException if the scheduler does not implement IDisposable.
            if (!_LeaveActive)
                ((IDisposable)_Scheduler).Dispose();
        }


        public IPluginScheduledEvent RegisterMonthlyEvent(int eventID, int day, TimeSpan time)
        {
            // The int ID is cast to EventID, and DelegateRegister wraps the returned library
            // event.
            return DelegateRegister(contractName => _Scheduler.RegisterMonthlyEvent(contractName, (EventID)eventID, day, time));
        }


        public IPluginScheduledEvent RegisterWeeklyEvent(int eventID, DayOfWeek dayOfWeek, TimeSpan time)
        {
            return DelegateRegister(contractName => _Scheduler.RegisterWeeklyEvent(contractName, (EventID)eventID, dayOfWeek, time));
        }


        public IPluginScheduledEvent RegisterEveryNumberOfDaysEvent(int eventID, int dayInterval, TimeSpan time)
        {
            return DelegateRegister(contractName => _Scheduler.RegisterEveryNumberOfDaysEvent(contractName, (EventID)eventID, dayInterval, time));
        }


        public IPluginScheduledEvent RegisterOneTimeEvent(int eventID, DateTime time)
        {
            return DelegateRegister(contractName => _Scheduler.RegisterOneTimeEvent(contractName, (EventID)eventID, time));
        }


        public bool UnregisterEvent(int eventID)
        {
            return Delegate(contractName => _Scheduler.UnregisterEvent(contractName, (EventID)eventID),
                result => result);
        }


        public IReadOnlyList<IPluginScheduledEvent> GetEvents()
        {
            // Builds a new read-only list of wrappers, so the caller gets a snapshot of which
            // events exist while each wrapper still reads its live event.
            return Delegate(contractName => _Scheduler.GetEvents(contractName),
                result => result.Select(item => new PluginScheduledEvent(item)).ToList().AsReadOnly());
        }


        private void Scheduler_EventExpired(object source, SchedulerEventArgs e)
        {
            // Compares the event's AppID with the contract name by ordinal string equality; events
            // of other contracts are dropped.
            if (e.ScheduledEvent.AppID == _ContractName)
            {
                OnEventExpired(new PluginSchedulerEventArgs(e));
            }
        }


        private void Scheduler_EventDataChanged(object source, DataChangedEventArgs e)
        {
            // No owner filter here: every data change from the shared scheduler reaches this
            // plugin's handlers.
            OnEventDataChanged(new PluginDataChangedEventArgs(e));
        }


        private void OnEventExpired(PluginSchedulerEventArgs e)
        {
            EventExpired?.Invoke(this, e);
        }


        private void OnEventDataChanged(PluginDataChangedEventArgs e)
        {
            EventDataChanged?.Invoke(this, e);
        }


        private IPluginScheduledEvent DelegateRegister(Func<string, Obviria.Scheduler.IScheduledEvent> execute)
        {
            return Delegate(execute, result => new PluginScheduledEvent(result));
        }


        private TResult Delegate<TResult, TOriginalResult>(Func<string, TOriginalResult> execute, Func<TOriginalResult, TResult> translate)
        {
            // Injects the contract name, runs the library call, then hands its result to
            // translate; exceptions from either pass straight through.
            return translate(execute(_ContractName));
        }
    }
}
