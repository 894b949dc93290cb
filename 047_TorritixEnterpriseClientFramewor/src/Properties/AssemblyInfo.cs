using System.Runtime.CompilerServices;

// The contract proxies set the internal request context around each call (RequestContext.Create).
[assembly: InternalsVisibleTo("Torritix.Enterprise.Client.Framework.Contract.ServiceProxy")]
[assembly: InternalsVisibleTo("Torritix.Enterprise.Client.Framework.Contract.Tests")]
