using System;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;

namespace Torritix.Optimizer.Environment
{
}
