namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    /// <summary>
    /// Represents the method that will handle the EventDataChanged events of the scheduler.
    /// </summary>
    public delegate void PluginDataChangedEventHandler(object source, PluginDataChangedEventArgs e);

    /// <summary>
    /// Represents the method that will handle the EventExpired events of the scheduler.
    /// </summary>
    public delegate void PluginSchedulerEventHandler(object source, PluginSchedulerEventArgs e);
}
