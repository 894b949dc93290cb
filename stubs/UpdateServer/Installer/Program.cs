// Stands in for the product's installer, the package the update server offers: the auto-update
// plugin runs it once its signature is verified. It installs nothing, says so and succeeds (0).
using System;

namespace TorritixOptimizerSetup
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("TorritixOptimizerSetup: stand-in installer, nothing to install");
            return 0;
        }
    }
}
