using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torritix.Optimizer.Cli.Tests")]
