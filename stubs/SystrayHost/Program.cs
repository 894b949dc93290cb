using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using NGA.Manager.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Torritix.Client.Framework.Ipc;

namespace SystrayHost;

/// <summary>
/// Stand-in for the systray, a program of the user's session (a host program of the maker): it
/// reaches the running notification manager through its published interfaces, pulls the user's
/// notification operations in the user's culture, prints each, acknowledges it and activates the
/// first button of a new toast. To have something to pull it first sends, as a producer, a toast
/// with buttons in English (default), French and German; the manager lets only elevated callers
/// send, so run unelevated it prints the refusal and pulls what is there.
/// </summary>
internal static class Program
{
    private const string Manager = "NGA.NotificationManager";

    /// <summary>The example producer's id; its answers wait in the response cache, as no plugin has it.</summary>
    private static readonly Guid ProducerId = new( "{0b6f3a9c-5d24-4e17-a8c2-7f9e1d3b6a50}" );

    private static readonly JsonSerializerSettings PrintSettings = new() { NullValueHandling = NullValueHandling.Ignore, Converters = { new StringEnumConverter() } };

    private static int Main( string[] args )
    {
        if ( args.Length != 2 )
        {
            Console.Error.WriteLine( "usage: SystrayHost.exe SID CULTURE" );
            return 2;
        }

        string sid = args[0];
        var culture = new CultureInfo( args[1] );
        INotificationSystray systray = PublishedInterfaceClient.Get<INotificationSystray>( Manager );
        if ( systray == null )
        {
            Console.Error.WriteLine( $"{Manager} is not running" );
            return 1;
        }

        systray.NewNotificationOperation += ( sender, e ) => Console.WriteLine( $"The manager tells: new operations available {e.NewOperationAvailable}" );
        try
        {
            var toast = new LocaleNewNotificationWithButtonsParameters( Toast( "Updates are ready", "Restart now?", "Restart", "Later" ),
                new Dictionary<CultureInfo, NewNotificationWithButtonsParameters>
                {
                    [new CultureInfo( "fr" )] = Toast( "Mises à jour prêtes", "Redémarrer maintenant ?", "Redémarrer", "Plus tard" ),
                    [new CultureInfo( "de" )] = Toast( "Updates sind bereit", "Jetzt neu starten?", "Neu starten", "Später" ),
                } );
            DateTime expiry = DateTime.UtcNow.AddHours( 1 );
            try
            {
                var request = PublishedInterfaceClient.Get<INotificationRequest>( Manager );
                Guid sent = request.NewNotificationWithButtonsAsync( ProducerId, toast, new NotificationDuration( expiry, expiry ), sid, CancellationToken.None ).Result;
                Console.WriteLine( $"Sent notification {sent} for {sid}" );
            }
            catch ( UnauthorizedAccessException e )
            {
                Console.WriteLine( $"Sending refused: {e.Message}" );
            }

            NotificationOperation operation;
            while ( ( operation = systray.GetNextNotificationOperationAsync( sid, culture, CancellationToken.None ).Result ) != null )
            {
                Console.WriteLine( $"Pulled in {culture.Name}: {JsonConvert.SerializeObject( operation, Formatting.Indented, PrintSettings )}" );
                NotificationParameters parameters = operation.NotificationParameters;
                systray.NotificationOperationAcknowledgedAsync( new OperationResult
                {
                    PluginId = parameters.PluginId,
                    NotificationId = parameters.NotificationId,
                    Sid = sid,
                    NotificationOperationType = operation.NotificationOperationType,
                    ResultType = ResultType.Succeeded
                }, CancellationToken.None ).Wait();
                Console.WriteLine( $"Acknowledged {operation.NotificationOperationType} of {parameters.NotificationId}" );

                ButtonParameters button = operation.NewNotificationWithButtonsParameters?.Buttons[0];
                if ( button != null )
                {
                    systray.NotificationActivatedAsync( new UserAction
                    {
                        PluginId = parameters.PluginId,
                        NotificationId = parameters.NotificationId,
                        Sid = sid,
                        ActivationData = new Dictionary<string, string>( button.ActivationData ?? new Dictionary<string, string>() ) { ["arguments"] = button.Arguments }
                    }, CancellationToken.None ).Wait();
                    Console.WriteLine( $"Activated \"{button.Text}\" of {parameters.NotificationId}" );
                }
            }

            Console.WriteLine( "Nothing more to pull" );
        }
        catch ( AggregateException e )
        {
            Console.WriteLine( $"{e.InnerException.GetType().Name}: {e.InnerException.Message}" );
            return 1;
        }

        return 0;
    }

    private static NewNotificationWithButtonsParameters Toast( string heading, string subHeading, string accept, string later ) =>
        new( new BodyParameters( heading, subHeading ), new List<ButtonParameters>
        {
            new( accept, "accept" ),
            new( later, "later" ),
        } );
}
