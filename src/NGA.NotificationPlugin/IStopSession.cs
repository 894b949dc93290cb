/*
 * Single synchronous call that stops the session for a sid.
 */
namespace NGA.NotificationPlugin
{
    internal interface IStopSession
    {
        void StopSession(string sid);
    }
}
