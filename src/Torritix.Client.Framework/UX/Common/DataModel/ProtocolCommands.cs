using System;

namespace Torritix.Client.Framework.UX.Common.DataModel
{
    /// <summary>Commands a protocol launch string carries to the console.</summary>
    public enum CommandType
    {
        ShowPlugin
    }

    /// <summary>
    /// Outer layer of a protocol launch string: its format version and the serialized command.
    /// </summary>
    public class Root
    {
        public Root(int version, string data)
        {
            Version = version;
            Data = data;
        }

        public int Version { get; }
        public string Data { get; }
    }

    /// <summary>
    /// A command, the version of its parameter format and its serialized parameters.
    /// </summary>
    public class ParamModel
    {
        public ParamModel(CommandType command, int version, string parameters)
        {
            Command = command;
            Version = version;
            Parameters = parameters;
        }

        public CommandType Command { get; }
        public int Version { get; }
        public string Parameters { get; }
    }

    /// <summary>
    /// Parameters of <see cref="CommandType.ShowPlugin"/>: the page plugin to show, what it is
    /// handed and its priority (null: none).
    /// </summary>
    public class ShowPluginCommand
    {
        public ShowPluginCommand(Guid pluginId, string pluginParameter, int? pluginPriority)
        {
            PluginId = pluginId;
            PluginParameter = pluginParameter;
            PluginPriority = pluginPriority;
        }

        public Guid PluginId { get; }
        public string PluginParameter { get; }
        public int? PluginPriority { get; }
    }
}
