using System.Net;
using System.Reflection;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Common.Attributes;
using Torritix.GalveVex.Common.PluginInterfaces.Transmission;
using Torritix.GalveVex.Datatypes;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Common.Utilities.BaseClasses;

/// <summary>
/// A data-platform plugin of an agent: its identity comes from its [DtpPlugin] attribute; start
/// and stop reach <see cref="OnPluginStart"/> and <see cref="OnPluginStop"/>.
/// </summary>
public abstract class BaseDtpPlugin : IAgentPlugin
{
	protected readonly IDtpLog _log;

	protected BaseDtpPlugin(string logId)
	{
		_log = DtpLog.Create(logId);
	}

	public AgentPluginInfo GetAgentPluginInfo()
	{
		DtpPluginAttribute plugin = GetType().GetCustomAttribute<DtpPluginAttribute>();
		string version = GetType().Assembly.GetName().Version.ToString();
		return new AgentPluginInfo
		{
			PluginName = plugin?.Name ?? GetType().Name,
			PluginGuid = plugin != null ? new Guid(plugin.Id) : Guid.Empty,
			PluginVersion = version,
			PluginDescription = plugin?.Description,
			PluginApiVersion = version,
			PluginEnabled = true
		};
	}

	public void OnStartPlugin() => OnPluginStart();

	public void OnStopPlugin() => OnPluginStop();

	protected virtual void OnPluginStart()
	{
	}

	protected virtual void OnPluginStop()
	{
	}
}

/// <summary>Base of the plugins that send data units to one kind of server.</summary>
public abstract class BaseTransmitterPlugin : BaseDtpPlugin, ITransmitter
{
	protected BaseTransmitterPlugin(string logId) : base(logId)
	{
	}

	public abstract Transmitter TransmitterSupport { get; }

	public abstract void Initialize(SystemEnvelope envelope);

	public abstract Task<ITransmissionResultAction> TransmitDataAsync(TransmissionDataUnit dataUnit, IWebProxy proxy, CancellationToken ct);

	/// <summary>Which plugin sends, for the log.</summary>
	protected string GetTransmissionInfo()
	{
		AgentPluginInfo info = GetAgentPluginInfo();
		return $"{info.PluginName} {info.PluginVersion} ({TransmitterSupport})";
	}
}

/// <summary>Base of the plugins that collect a datatype through their [CollectionMethod].</summary>
public abstract class BaseCollectorPlugin : BaseDtpPlugin
{
	protected BaseCollectorPlugin(string logId) : base(logId)
	{
	}
}
