// Stands in for WMI (WmiPrvSE), which hosts the optimizer's WMI provider (022) on Windows. As WMI
// does for a query and a method call, it enumerates the provider's three attribute classes through
// their static enumerators, binds one attribute and the TorritixOptimizerService instance by their
// keys and calls the SetAttribute and LockAttribute tasks, printing what comes back.
// Usage: mono WmiHost.exe <AttributeName> <Value>
// The enumerators list instances only while a process named TorritixOptimizer runs; Mono names a
// process after its executable, so the service must run from a copy of mono of that name.
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using Torritix.Optimizer.WmiProvider;

namespace WmiHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: WmiHost <AttributeName> <Value>");
                return 2;
            }

            if (Process.GetProcessesByName("TorritixOptimizer").Length == 0)
            {
                Console.WriteLine("No process named TorritixOptimizer runs: the enumerators list no instances");
            }

            List("EnumerationAttribute", WmiEnumerationAttribute.EnumerateInstances);
            List("StringAttribute", WmiStringAttribute.EnumerateInstances);
            List("IntegerAttribute", WmiIntegerAttribute.EnumerateInstances);

            // The enumerators list instances only while a process named TorritixOptimizer runs;
            // WMI binds an instance by its key without that check.
            var service = new WmiTorritixOptimizerService("TorritixOptimizerService");
            Console.WriteLine("Bound: " + Describe(Bind(args[0])));
            service.SetAttribute(args[0], args[1], out int status);
            Console.WriteLine("SetAttribute(" + args[0] + ", " + args[1] + "): Status = " + status + " (" + (WmiSetAttributeStatus)status + ")");
            service.LockAttribute(args[0], true, out status);
            Console.WriteLine("LockAttribute(" + args[0] + ", True): Status = " + status + " (" + (WmiLockAttributeStatus)status + ")");
            Console.WriteLine("Bound: " + Describe(Bind(args[0])));
            service.SetAttribute(args[0], args[1], out status);
            Console.WriteLine("SetAttribute(" + args[0] + ", " + args[1] + ") while locked: Status = " + status + " (" + (WmiSetAttributeStatus)status + ")");
            service.LockAttribute(args[0], false, out status);
            Console.WriteLine("LockAttribute(" + args[0] + ", False): Status = " + status + " (" + (WmiLockAttributeStatus)status + ")");
            return 0;
        }

        private static void List(string className, Func<IEnumerable> enumerateInstances)
        {
            try
            {
                var instances = enumerateInstances().Cast<WmiAttribute>().ToList();
                Console.WriteLine(className + ": " + instances.Count + " instances");
                instances.ForEach(instance => Console.WriteLine("  " + Describe(instance)));
            }
            catch (Exception e)
            {
                // The enumeration class's enumerator binds Update.State before it lists anything.
                Console.WriteLine(className + ": " + e.GetType().Name + (className == "EnumerationAttribute" ? "; its enumerator first binds Update.State, a setting of the Update plug-in (020), which the service does not hold" : ": " + e.Message));
            }
        }

        /// <summary>
        /// As WMI binds an instance by its key: each attribute class's bind constructor in turn (a
        /// class without the attribute throws InstanceNotFoundException).
        /// </summary>
        private static WmiAttribute Bind(string attributeName)
        {
            foreach (var bind in new Func<string, WmiAttribute>[] { name => new WmiEnumerationAttribute(name), name => new WmiStringAttribute(name), name => new WmiIntegerAttribute(name) })
            {
                try
                {
                    return bind(attributeName);
                }
                catch (Exception)
                {
                }
            }

            throw new ArgumentException("No attribute " + attributeName);
        }

        private static string Describe(WmiAttribute attribute)
        {
            return attribute.GetType().Name + " " + attribute.AttributeName + " = " + attribute.CurrentValue + "; IsLocked = " + attribute.IsLocked + "; ReadOnly = " + attribute.ReadOnly
                + "; PossibleValues (" + attribute.PossibleValueCount + ") = " + string.Join(", ", attribute.PossibleValues) + "; DisplayName = " + attribute.DisplayName + " (" + attribute.DisplayNameLangCode + ")";
        }
    }
}
