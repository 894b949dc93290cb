using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torritix.Client.Framework.Plugin.DataStore")]
