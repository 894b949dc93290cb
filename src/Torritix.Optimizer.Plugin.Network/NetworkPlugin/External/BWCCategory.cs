/*
 * Pairs a category name with an integer priority; the constructor sets both and both stay settable
 * afterwards. Neither value is checked, so a null name or any priority passes through.
 */
namespace NetworkPlugin.External
{
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.ServiceProcess;
    using NetworkPlugin.External;
    using Microsoft.Win32;
    using Torritix.Obviria.Logger;
    using static NetworkPlugin.External.NativeMethods;


    internal class BWCCategory
    {
        public BWCCategory(string cat, int pri)
        {
            Category = cat;
            Priority = pri;
        }

        public string Category { get; set; }
        public int Priority { get; set; }
    }
}
