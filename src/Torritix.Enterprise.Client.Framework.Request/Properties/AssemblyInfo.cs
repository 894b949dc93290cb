using System.Runtime.CompilerServices;

// The contract proxies set the internal request context around each call (RequestContext.Create).
[assembly: InternalsVisibleTo("Torritix.Enterprise.Client.Framework.Contract.ServiceProxy")]
[assembly: InternalsVisibleTo("Torritix.Enterprise.Client.Framework.Contract.Tests")]
// The command router's dispatcher runs each external call in the caller's context (RequestContext.Create(ClientInfo)).
[assembly: InternalsVisibleTo("Torritix.Enterprise.Client.Framework.Dispatcher")]
