using Torritix.Enterprise.Client.Framework;

namespace Torritix.Optimizer.Environment
{
}
