using System.Runtime.CompilerServices;

// The CLI (045) maps names through the same WmiContractMapping.
[assembly: InternalsVisibleTo("Torritix.Optimizer.Cli")]
