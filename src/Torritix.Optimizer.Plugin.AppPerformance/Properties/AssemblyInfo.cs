using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torritix.Optimizer.Plugin.AppPerformance.Tests")]
