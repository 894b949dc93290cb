using System.Runtime.CompilerServices;

// The CLI (045) maps names through the same WmiContractMapping.
[assembly: InternalsVisibleTo("Torritix.Optimizer.Cli")]
// WMI's stand-in (stubs/WmiHost) shows the status codes by their names.
[assembly: InternalsVisibleTo("WmiHost")]
