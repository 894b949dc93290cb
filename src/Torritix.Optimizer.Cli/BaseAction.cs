using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Optimizer.Cli
{
    /// <summary>
    /// One command of the CLI: its options and what it does.
    /// </summary>
    internal abstract class BaseAction
    {
        protected BaseAction(CommandOptionRule commandOptionRule)
        {
            CommandOptionRule = commandOptionRule;
        }

        public CommandOptionRule CommandOptionRule { get; }

        /// <summary>
        /// Runs the command with the options its rule accepted, printing what it reads.
        /// </summary>
        public abstract Result Execute(IReadOnlyDictionary<string, string> options);

        /// <summary>
        /// Calls a contract of the service by its name ("ISettings") and the method's name; of a
        /// method's overloads the one whose parameters take the arguments given is called.
        /// </summary>
        public static object InvokeContractMethod(string contract, string method, params object[] args)
        {
            var reference = ClientUtility.ClientReference;
            var client = reference.GetType().GetProperties().FirstOrDefault(item => item.PropertyType.Name == contract)
                ?? throw new ArgumentException("The CLI has no client of " + contract, nameof(contract));
            var contractType = client.PropertyType;
            var methodInfo = new[] { contractType }.Concat(contractType.GetInterfaces()).SelectMany(item => item.GetMethods())
                .FirstOrDefault(item => item.Name == method && Accepts(item.GetParameters(), args))
                ?? throw new MissingMethodException(contract, method);
            try
            {
                return methodInfo.Invoke(client.GetValue(reference), args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static bool Accepts(ParameterInfo[] parameters, object[] args)
        {
            return parameters.Length == args.Length
                && parameters.Zip(args, (parameter, arg) => arg == null ? !parameter.ParameterType.IsValueType : parameter.ParameterType.IsInstanceOfType(arg)).All(accepted => accepted);
        }
    }
}
