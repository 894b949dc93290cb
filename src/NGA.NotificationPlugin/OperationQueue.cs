/*
 * A first-in, first-out queue of notification operations for one sid, where reading from an empty
 * queue yields null.
 */
using System.Collections.Generic;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;

namespace NGA.NotificationPlugin
{
	internal class OperationQueue : IOperationQueue
	{
		private ILog Log { get; }

		private Queue<INotificationOperation> Queue { get; } = new Queue<INotificationOperation>();

		public OperationQueue(ILog log)
		{
			Log = log;
		}

		public void Add(INotificationOperation notificationOperation)
		{
			Log.Info($"{nameof(OperationQueue)}{nameof(Add)} {notificationOperation.NotificationParameters.NotificationId}, {notificationOperation.NotificationSourceType}");

			Queue.Enqueue(notificationOperation);
		}

		/// <summary>
		/// Returns null when the queue is empty instead of calling Dequeue, which would throw on an
		/// empty Queue.
		/// </summary>
		public INotificationOperation? GetNext()
		{
			Log.Info($"{nameof(OperationQueue)}.{nameof(GetNext)} started");

			if (Queue.Count <= 0)
			{
				return null;
			}

			return Queue.Dequeue();
		}
	}
}
