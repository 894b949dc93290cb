/*
 * Picks the localized variant of a notification operation for a given culture.
 * GetLocalizedNotification switches on the operation's source type and hands off to one private
 * resolver per type. Every resolver looks for the same culture in the same order: the exact
 * culture, then its Parent, then its Parent's Parent, then the operation's default parameters. The
 * first hit is wrapped in a new NotificationOperation. If nothing matches, the input operation is
 * returned as it came in, so a caller always gets an operation back.
 */
using System.Collections.Generic;
using System.Globalization;
using Torritix.Client.Framework.Common;
using NGA.Manager.Interfaces;

namespace NGA.NotificationPlugin
{
	/// <summary>
	/// Stateless apart from the shared list below, so every call depends only on its arguments.
	/// </summary>
	internal static class LocaleHelper
	{
		/// <summary>
		/// Holds exactly the seven source types that GetLocalizedNotification's switch handles. Any
		/// other type passes through that method unchanged, so this list and the switch cases must
		/// be kept in step when a type is added.
		/// </summary>
		public static readonly List<NotificationSourceType> LocaleSupportedOperations = new()
		{
			NotificationSourceType.NewNotification,
			NotificationSourceType.NewNotificationWithButtons,
			NotificationSourceType.NewProgressBarNotification,
			NotificationSourceType.NewProgressBarNotificationWithButtons,
			NotificationSourceType.UpdateProgressBarNotification,
			NotificationSourceType.NewNotificationFromMetaData,
			NotificationSourceType.UpdateFromMetaData
		};

		/// <summary>
		/// Returns a new NotificationOperation built from the best-matching localized parameters,
		/// or the original operation when the source type has no case or no resource matches. The
		/// culture is used only as a dictionary key and in log text.
		/// </summary>
		public static INotificationOperation GetLocalizedNotification(NotificationOperationInternal operation, CultureInfo locale, ILog log)
		{
			log.Info($"{nameof(GetLocalizedNotification)} started, NotificationSourceType {operation.NotificationSourceType} locale {locale.Name}");
			// Starting from the input means every path that sets nothing returns the caller's
			// operation as is. That covers unlisted source types and resolvers that find no
			// resource.
			NotificationOperation localizedOperation = operation;
			// Each case reads a different pair of localized and default properties from the
			// operation. Routing a type to the wrong resolver would silently return the
			// unlocalized input.
			switch (operation.NotificationSourceType)
			{
				case NotificationSourceType.NewNotification:
					localizedOperation = GetLocalizedNewNotification(operation, locale, log);
					break;
				case NotificationSourceType.NewNotificationWithButtons:
					localizedOperation = GetLocalizedNewNotificationWithButtons(operation, locale, log);
					break;
				case NotificationSourceType.NewNotificationFromMetaData:
					localizedOperation = GetLocalizedNewNotificationFromMetaData(operation, locale, log);
					break;
				case NotificationSourceType.UpdateFromMetaData:
					localizedOperation = GetLocalizedUpdateFromMetaData(operation, locale, log);
					break;
				case NotificationSourceType.NewProgressBarNotification:
					localizedOperation = GetLocalizedNewProgressBarNotification(operation, locale, log);
					break;
				case NotificationSourceType.NewProgressBarNotificationWithButtons:
					localizedOperation = GetLocalizedNewProgressBarNotificationWithButtons(operation, locale, log);
					break;
				case NotificationSourceType.UpdateProgressBarNotification:
					localizedOperation = GetLocalizedUpdateProgressBarNotification(operation, locale, log);
					break;
			}


			log.Trace($"{nameof(GetLocalizedNotification)} exit");
			return localizedOperation;
		}

		/// <summary>
		/// Resolves the body parameters by walking up the culture chain. For "en-US" it tries
		/// "en-US", then "en", then the invariant culture, and finally DefaultBodyParameters. The
		/// duration and creation time are copied unchanged into the new operation.
		/// </summary>
		private static NotificationOperation GetLocalizedNewNotification(NotificationOperationInternal operation,
			CultureInfo locale, ILog log)
		{
			log.Info($"{nameof(GetLocalizedNewNotification)} started");
			// Stays the input operation when no dictionary entry and no default exist.
			NotificationOperation localizedOperation = operation;

			// The null check is repeated in every branch because the localized dictionary may be
			// absent entirely. In that case the code falls straight through to the default branch.
			if (operation.LocalizedBodyParameters != null && operation.LocalizedBodyParameters.ContainsKey(locale))
			{
				var localizedBody = operation.LocalizedBodyParameters[locale];

				localizedOperation = new NotificationOperation(operation.NotificationParameters, localizedBody,
					operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
			}
			else if (operation.LocalizedBodyParameters != null &&
			         operation.LocalizedBodyParameters.ContainsKey(locale.Parent))
			{
				var localizedBody = operation.LocalizedBodyParameters[locale.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
			}
			else if (operation.LocalizedBodyParameters != null &&
			         operation.LocalizedBodyParameters.ContainsKey(locale.Parent.Parent))
			{
				var localizedBody = operation.LocalizedBodyParameters[locale.Parent.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
			}
			else if ((object)operation.DefaultBodyParameters != null)
			{
				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					operation.DefaultBodyParameters, operation.NotificationDuration,
					operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: default resources are loaded");
			}
			return localizedOperation;
		}


		/// <summary>
		/// Same culture walk as the plain notification, but over the with-buttons dictionary and
		/// default.
		/// </summary>
		private static NotificationOperation GetLocalizedNewNotificationWithButtons(
			NotificationOperationInternal operation,
			CultureInfo locale, ILog log)
		{
			log.Info($"{nameof(GetLocalizedNewNotificationWithButtons)} started");
			NotificationOperation localizedOperation = operation;

			// Only the exact culture is tried here. A miss moves on to Parent, then Parent.Parent.
			if (operation.LocalizedNewNotificationWithButtonsParameters != null &&
			    operation.LocalizedNewNotificationWithButtonsParameters.ContainsKey(locale))
			{
				var localizedBody = operation.LocalizedNewNotificationWithButtonsParameters[locale];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
			}
			else if (operation.LocalizedNewNotificationWithButtonsParameters != null &&
			         operation.LocalizedNewNotificationWithButtonsParameters.ContainsKey(locale.Parent))
			{
				var localizedBody = operation.LocalizedNewNotificationWithButtonsParameters[locale.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
			}
			else if (operation.LocalizedNewNotificationWithButtonsParameters != null &&
			         operation.LocalizedNewNotificationWithButtonsParameters.ContainsKey(locale.Parent.Parent))
			{
				var localizedBody = operation.LocalizedNewNotificationWithButtonsParameters[locale.Parent.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
			}
			else if ((object)operation.DefaultNewNotificationWithButtonsParameters != null)
			{
				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					operation.DefaultNewNotificationWithButtonsParameters, operation.NotificationDuration,
					operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: default resources are loaded");
			}
			return localizedOperation;
		}

		/// <summary>
		/// Metadata notifications need two things per culture: an XML payload and a dictionary of
		/// bind values. A culture level is accepted only when both dictionaries hold that same key.
		/// </summary>
		private static NotificationOperation GetLocalizedNewNotificationFromMetaData(
			NotificationOperationInternal operation,
			CultureInfo locale, ILog log)
		{
			log.Info($"{nameof(GetLocalizedNewNotificationFromMetaData)} started");
			NotificationOperation localizedOperation = operation;
			
			// Example: if the payload has "fr-FR" but the bind values have only "fr", this branch
			// is skipped. The next branch then requires "fr" in both dictionaries, so a payload
			// and values from different cultures are never combined.
			if (operation.LocalizedXmlPayload != null && operation.LocalizedXmlPayload.ContainsKey(locale) &&
			    operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale))
			{
				var localizedBody = operation.LocalizedXmlPayload[locale];
				var localizedValueDictionary = operation.LocalizedBindValues[locale];

				// This constructor overload also carries the bind values alongside the payload and
				// duration.
				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, localizedValueDictionary,
					operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
			}
			else if (operation.LocalizedXmlPayload != null && operation.LocalizedXmlPayload.ContainsKey(locale.Parent) && 
			         operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale.Parent))
			{
				var localizedBody = operation.LocalizedXmlPayload[locale.Parent];
				var localizedValueDictionary = operation.LocalizedBindValues[locale.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, localizedValueDictionary,
					operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
			}
			else if (operation.LocalizedXmlPayload != null && operation.LocalizedXmlPayload.ContainsKey(locale.Parent.Parent) &&
			         operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale.Parent.Parent))
			{
				var localizedBody = operation.LocalizedXmlPayload[locale.Parent.Parent];
				var localizedValueDictionary = operation.LocalizedBindValues[locale.Parent.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, localizedValueDictionary,
					operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
			}
			else if (operation.DefaultXmlPayload != null)
			{
				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					operation.DefaultXmlPayload, operation.NotificationDuration, operation.DefaultBindValues,
					operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: default resources are loaded");
			}
			
			return localizedOperation;
		}

		/// <summary>
		/// An update from metadata carries only new bind values, with no payload or duration. So
		/// only the bind-value dictionary is walked, and the three-argument constructor is used.
		/// </summary>
		private static NotificationOperation GetLocalizedUpdateFromMetaData(NotificationOperationInternal operation,
			CultureInfo locale, ILog log)
		{
			log.Info($"{nameof(GetLocalizedUpdateFromMetaData)} started");
			NotificationOperation localizedOperation = operation;
			
			// Exact culture first. With no LocalizedBindValues at all, every culture branch is
			// skipped.
			if (operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale))
			{
				var localizedValueDictionary = operation.LocalizedBindValues[locale];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedValueDictionary, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
			}
			else if (operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale.Parent))
			{
				var localizedValueDictionary = operation.LocalizedBindValues[locale.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedValueDictionary, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
			}
			else if (operation.LocalizedBindValues != null && operation.LocalizedBindValues.ContainsKey(locale.Parent.Parent))
			{
				var localizedValueDictionary = operation.LocalizedBindValues[locale.Parent.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedValueDictionary, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
			}
			else if (operation.DefaultBindValues != null)
			{
				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					operation.DefaultBindValues, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: default resources are loaded");
			}
			
			return localizedOperation;
		}

		/// <summary>
		/// Same four-step walk over the new-progress-bar parameters, keeping the duration and
		/// creation time from the input.
		/// </summary>
		private static NotificationOperation GetLocalizedNewProgressBarNotification(NotificationOperationInternal operation,
			CultureInfo locale, ILog log)
		{
			log.Info($"{nameof(GetLocalizedNewProgressBarNotification)} started");
			NotificationOperation localizedOperation = operation;

			if (operation.LocalizedNewProgressBarParameters != null &&
			    operation.LocalizedNewProgressBarParameters.ContainsKey(locale))
			{
				var localizedBody = operation.LocalizedNewProgressBarParameters[locale];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
			}
			else if (operation.LocalizedNewProgressBarParameters != null &&
			         operation.LocalizedNewProgressBarParameters.ContainsKey(locale.Parent))
			{
				var localizedBody = operation.LocalizedNewProgressBarParameters[locale.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
			}
			else if (operation.LocalizedNewProgressBarParameters != null &&
			         operation.LocalizedNewProgressBarParameters.ContainsKey(locale.Parent.Parent))
			{
				var localizedBody = operation.LocalizedNewProgressBarParameters[locale.Parent.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
			}
			else if ((object)operation.DefaultNewProgressBarParameters != null)
			{
				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					operation.DefaultNewProgressBarParameters, operation.NotificationDuration,
					operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: default resources are loaded");
			}
			return localizedOperation;
		}


		/// <summary>
		/// Same four-step walk over the progress-bar-with-buttons parameters.
		/// </summary>
		private static NotificationOperation GetLocalizedNewProgressBarNotificationWithButtons(
			NotificationOperationInternal operation,
			CultureInfo locale, ILog log)
		{
			log.Info($"{nameof(GetLocalizedNewProgressBarNotificationWithButtons)} started");
			NotificationOperation localizedOperation = operation;

			if (operation.LocalizedNewProgressBarWithButtonsParameters != null &&
			    operation.LocalizedNewProgressBarWithButtonsParameters.ContainsKey(locale))
			{
				var localizedBody = operation.LocalizedNewProgressBarWithButtonsParameters[locale];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
			}
			else if (operation.LocalizedNewProgressBarWithButtonsParameters != null &&
			         operation.LocalizedNewProgressBarWithButtonsParameters.ContainsKey(locale.Parent))
			{
				var localizedBody = operation.LocalizedNewProgressBarWithButtonsParameters[locale.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
			}
			else if (operation.LocalizedNewProgressBarWithButtonsParameters != null &&
			         operation.LocalizedNewProgressBarWithButtonsParameters.ContainsKey(locale.Parent.Parent))
			{
				var localizedBody = operation.LocalizedNewProgressBarWithButtonsParameters[locale.Parent.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.NotificationDuration, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
			}
			else if ((object)operation.DefaultNewProgressBarWithButtonsParameters != null)
			{
				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					operation.DefaultNewProgressBarWithButtonsParameters, operation.NotificationDuration,
					operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: default resources are loaded");
			}
			
			return localizedOperation;
		}
		/// <summary>
		/// Progress updates are resolved like the others but built with the overload that takes no
		/// duration. An update only changes an existing notification's content.
		/// </summary>
		private static NotificationOperation GetLocalizedUpdateProgressBarNotification(
			NotificationOperationInternal operation,
			CultureInfo locale, ILog log)
		{
			log.Info($"{nameof(GetLocalizedUpdateProgressBarNotification)} started");
			NotificationOperation localizedOperation = operation;

			if (operation.LocalizedUpdateProgressBarParameters != null &&
			    operation.LocalizedUpdateProgressBarParameters.ContainsKey(locale))
			{
				var localizedBody = operation.LocalizedUpdateProgressBarParameters[locale];

				// No NotificationDuration here, unlike the new-notification resolvers.
				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Name} resources are loaded");
			}
			else if (operation.LocalizedUpdateProgressBarParameters != null &&
			         operation.LocalizedUpdateProgressBarParameters.ContainsKey(locale.Parent))
			{
				var localizedBody = operation.LocalizedUpdateProgressBarParameters[locale.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Name} resources are loaded");
			}
			else if (operation.LocalizedUpdateProgressBarParameters != null &&
			         operation.LocalizedUpdateProgressBarParameters.ContainsKey(locale.Parent.Parent))
			{
				var localizedBody = operation.LocalizedUpdateProgressBarParameters[locale.Parent.Parent];

				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					localizedBody, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: {locale.Parent.Parent.Name} resources are loaded");
			}
			else if ((object)operation.DefaultUpdateProgressBarParameters != null)
			{
				localizedOperation = new NotificationOperation(operation.NotificationParameters,
					operation.DefaultUpdateProgressBarParameters, operation.CreateDateTime);

				log.Trace(
					$"{operation.NotificationParameters.PluginId}: default resources are loaded");
			}
			
			return localizedOperation;
		}
	}
}
