using System.ComponentModel;
using System.Configuration.Install;
using System.Management.Instrumentation;

namespace Torritix.Optimizer.WmiProvider
{
    [RunInstaller(true)]
    public class WmiInstall : DefaultManagementInstaller
    {
    }
}
