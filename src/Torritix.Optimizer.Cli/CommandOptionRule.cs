using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Optimizer.Cli.Exceptions;

namespace Torritix.Optimizer.Cli
{
    /// <summary>
    /// The options a command requires and allows: "--option value", and flags without a value.
    /// </summary>
    internal sealed class CommandOptionRule
    {
        public CommandOptionRule(string verb, string description, string[] required = null, string[] allowed = null, string[] flags = null)
        {
            Verb = verb;
            Description = description;
            Required = required ?? new string[0];
            Allowed = allowed ?? new string[0];
            Flags = flags ?? new string[0];
        }

        public string Verb { get; }

        public string Description { get; }

        public string[] Required { get; }

        public string[] Allowed { get; }

        public string[] Flags { get; }

        public string Usage => string.Concat(new[] { Verb }
            .Concat(Required.Select(option => " --" + option + " <" + option + ">"))
            .Concat(Allowed.Select(option => " [--" + option + " <" + option + ">]"))
            .Concat(Flags.Select(flag => " [--" + flag + "]")));

        /// <summary>
        /// The options by name (a flag's value is empty); an option the command does not take, a
        /// missing value or a missing required option is refused.
        /// </summary>
        public IReadOnlyDictionary<string, string> Parse(IReadOnlyList<string> arguments)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int index = 0; index < arguments.Count; index++)
            {
                var name = arguments[index].StartsWith("--", StringComparison.Ordinal) ? arguments[index].Substring(2) : null;
                if (Flags.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    options[name] = string.Empty;
                }
                else if (Required.Concat(Allowed).Contains(name, StringComparer.OrdinalIgnoreCase) && index + 1 < arguments.Count)
                {
                    options[name] = arguments[++index];
                }
                else
                {
                    throw new InvalidValueProvidedException("\"" + arguments[index] + "\" is not an option of " + Verb + " (usage: " + Usage + ")");
                }
            }

            var missing = Required.FirstOrDefault(option => !options.ContainsKey(option));
            if (missing != null)
            {
                throw new InvalidValueProvidedException(Verb + " needs --" + missing + " (usage: " + Usage + ")");
            }

            return options;
        }
    }
}
