// Stands in for WMI (WmiPrvSE), which hosts the optimizer's WMI provider (022) on Windows. As WMI
// does with a managed provider, it finds the provider's classes and members by their WMI
// attributes (ManagementEntity, Key, Probe, Enumerator, Bind, Task) and reaches them through
// reflection only: it enumerates each class, binds one attribute and the TorritixOptimizerService
// instance by their keys and calls the SetAttribute and LockAttribute tasks, printing what comes
// back.
// Usage: mono WmiHost.exe <AttributeName> <Value>
// The enumerators list instances only while a process named TorritixOptimizer runs; Mono names a
// process after its executable, so the service must run from a copy of mono of that name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace WmiHost
{
    internal static class Program
    {
        private const string Instrumentation = "System.Management.Instrumentation.";
        private const string ServiceClass = "TorritixOptimizerService";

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

            // The provider assembly, as installutil registers it with WMI.
            var entities = Types(Assembly.Load("Torritix.Optimizer.WmiProvider")).Where(type => Find(type, "ManagementEntityAttribute") != null).ToList();
            foreach (var entity in entities)
            {
                Enumerate(entity);
            }

            // The attribute classes are keyed by AttributeName: WMI binds the instance of the class
            // that holds it.
            var attributes = entities.Where(entity => ClassName(entity) != ServiceClass).ToList();
            Console.WriteLine("Bound: " + BindAttribute(attributes, args[0]));
            var service = Bind(entities.Single(entity => ClassName(entity) == ServiceClass), ServiceClass);
            Console.WriteLine("SetAttribute(" + args[0] + ", " + args[1] + "): " + Call(service, "SetAttribute", args[0], args[1]));
            Console.WriteLine("LockAttribute(" + args[0] + ", True): " + Call(service, "LockAttribute", args[0], true));
            Console.WriteLine("Bound: " + BindAttribute(attributes, args[0]));
            Console.WriteLine("SetAttribute(" + args[0] + ", " + args[1] + ") while locked: " + Call(service, "SetAttribute", args[0], args[1]));
            Console.WriteLine("LockAttribute(" + args[0] + ", False): " + Call(service, "LockAttribute", args[0], false));
            return 0;
        }

        /// <summary>
        /// The types that load: the provider's installer (WmiInstall) stands on
        /// System.Management.Instrumentation.dll, which Mono lacks.
        /// </summary>
        private static IEnumerable<Type> Types(Assembly provider)
        {
            try
            {
                return provider.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }

        /// <summary>A query of all instances of a class: its static enumerator.</summary>
        private static void Enumerate(Type entity)
        {
            try
            {
                var enumerator = entity.GetMethods(BindingFlags.Public | BindingFlags.Static).Single(method => Find(method, "ManagementEnumeratorAttribute") != null);
                var instances = ((IEnumerable)Invoke(() => enumerator.Invoke(null, null))).Cast<object>().ToList();
                Console.WriteLine(ClassName(entity) + ": " + instances.Count + " instances");
                instances.ForEach(instance => Console.WriteLine("  " + Describe(instance)));
            }
            catch (Exception e)
            {
                Console.WriteLine(ClassName(entity) + ": " + e.GetType().Name + ": " + e.Message);
            }
        }

        private static string BindAttribute(IEnumerable<Type> attributes, string key)
        {
            foreach (var attribute in attributes)
            {
                try
                {
                    return Describe(Bind(attribute, key));
                }
                catch (Exception)
                {
                    // The class does not hold the key (InstanceNotFoundException): the next one.
                }
            }

            return "no instance of " + key;
        }

        /// <summary>A get of one instance by its key: the class's bind constructor.</summary>
        private static object Bind(Type entity, string key)
        {
            var bind = entity.GetConstructors().Single(constructor => Find(constructor, "ManagementBindAttribute") != null);
            return Invoke(() => bind.Invoke(new object[] { key }));
        }

        /// <summary>A method call on an instance: the task's in parameters, then its out parameters.</summary>
        private static string Call(object instance, string task, params object[] inputs)
        {
            var method = instance.GetType().GetMethods().Single(item => item.Name == task && Find(item, "ManagementTaskAttribute") != null);
            var parameters = method.GetParameters();
            var arguments = inputs.Concat(new object[parameters.Length - inputs.Length]).ToArray();
            try
            {
                Invoke(() => method.Invoke(instance, arguments));
            }
            catch (Exception e)
            {
                return e.GetType().Name + ": " + e.Message;
            }

            return string.Join(", ", parameters.Where(parameter => parameter.IsOut).Select(parameter => parameter.Name + " = " + arguments[parameter.Position]));
        }

        /// <summary>The instance's key and probe members, as WMI shows its properties.</summary>
        private static string Describe(object instance)
        {
            var members = instance.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance)
                .Where(member => (member is PropertyInfo || member is FieldInfo) && (Find(member, "ManagementKeyAttribute") != null || Find(member, "ManagementProbeAttribute") != null));
            return ClassName(instance.GetType()) + " " + string.Join("; ", members.Select(member => member.Name + " = " + Text(member is PropertyInfo property ? property.GetValue(instance) : ((FieldInfo)member).GetValue(instance))));
        }

        private static string Text(object value) => value is string[] values ? "[" + string.Join(", ", values) + "]" : Convert.ToString(value);

        private static string ClassName(Type entity)
        {
            var attribute = Find(entity, "ManagementEntityAttribute");
            return (string)attribute.GetType().GetProperty("Name").GetValue(attribute) ?? entity.Name;
        }

        /// <summary>
        /// A WMI attribute by its name: the provider's own build of them off Windows, System.Core's
        /// on Windows.
        /// </summary>
        private static object Find(MemberInfo member, string attributeName)
        {
            return member.GetCustomAttributes(false).FirstOrDefault(attribute => attribute.GetType().FullName == Instrumentation + attributeName);
        }

        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
