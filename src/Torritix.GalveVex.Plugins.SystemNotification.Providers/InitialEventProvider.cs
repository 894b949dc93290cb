/*
 * Tracks per-user activation and remembers the latest event, so a user who asked for it receives
 * the current state once on activation. Subclasses call OnUserAdded and OnUserRemoved from
 * registration and OnEventDelivery when a new event arrives; OnUserActivation and
 * OnUserDeactivation toggle each user's active flag. All state is changed under a lock on the user
 * map, and DeliverEvent is called only after that lock is released.
 */
using System;
using System.Collections.Generic;

namespace Torritix.GalveVex.Plugins.SystemNotification.Providers
{
    internal class InitialEventProvider<TEvent> : BaseEventNotificationProvider<TEvent> where TEvent : BaseEvent
    {
        private class UserData
        {
            public bool IsActivated;
            public bool IsInitialEventRequested;
            /// <summary>
            /// Set once the user has been sent any event, live or cached, which keeps the cached
            /// state from being sent to them again.
            /// </summary>
            public bool IsAnyEventReceived;

            public UserData(bool isRequested)
            {
                IsInitialEventRequested = isRequested;
                IsAnyEventReceived = false;
                IsActivated = false;
            }
        }

        private readonly Dictionary<Guid, UserData> _userMap = new();

        /// <summary>
        /// Latest event passed to OnEventDelivery; null until the first one arrives.
        /// </summary>
        private TEvent _currentStateEvent;

        #region protected methods

        protected void OnEventDelivery(TEvent e)
        {
            var recipients = new List<Guid>();

            lock (_userMap)
            {
                _currentStateEvent = e;

                // Inactive users neither receive the event nor get marked, so they can still get
                // it as the cached state when they activate.
                foreach (var (id, data) in _userMap)
                {
                    if (data.IsActivated)
                    {
                        recipients.Add(id);
                        data.IsAnyEventReceived = true;
                    }
                }
            }

            recipients.ForEach(id => DeliverEvent(e, id));
        }

        protected void OnUserAdded(Guid userId, bool isInitialStateEventRequested)
        {
            lock (_userMap)
            {
                // Dictionary.Add throws if the same userId is added twice without removal in
                // between.
                _userMap.Add(userId, new UserData(isInitialStateEventRequested));
            }
        }

        protected void OnUserRemoved(Guid userId)
        {
            lock (_userMap)
            {
                _userMap.Remove(userId);
            }
        }

        #endregion

        #region NotificationProvider overrides

        public override void OnUserActivation(Guid userId, object[] e)
        {
            TEvent eventToDeliver;

            lock (_userMap)
            {
                if (!_userMap.TryGetValue(userId, out UserData data) || data is null)
                {
                    return;
                }

                data.IsActivated = true;

                // Example: a user registers asking for the initial event, an event arrives while
                // they are inactive, then they activate; the cache is set, the request flag is
                // true and nothing was received, so the cached event is sent and marked. A later
                // reactivation finds the received flag set and sends nothing.
                if ((_currentStateEvent is null)
                    || !data.IsInitialEventRequested
                    || data.IsAnyEventReceived)
                {
                    return;
                }

                data.IsAnyEventReceived = true;
                eventToDeliver = _currentStateEvent;
            }

            DeliverEvent(eventToDeliver, userId);
        }

        public override void OnUserDeactivation(Guid userId, object[] e)
        {
            lock (_userMap)
            {
                if (!_userMap.TryGetValue(userId, out UserData data) || data is null)
                {
                    return;
                }

                // Clears only the active flag; the received flag is kept, so reactivation does not
                // resend the cached state.
                data.IsActivated = false;
            }
        }

        #endregion
    }
}
