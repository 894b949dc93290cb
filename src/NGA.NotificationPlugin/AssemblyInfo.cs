using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("NGA.NotificationPlugin.Tests")]
