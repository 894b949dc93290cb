/*
 * Callback shape taking one UpdateToastEvents value; Update.RaiseUpdaterToastEvent matches it.
 */
namespace Torritix.Optimizer.Plugin.Update
{
    public delegate void EventHandler(UpdateToastEvents e);
}
