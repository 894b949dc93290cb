namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// Configuration handler interface
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1040:Avoid empty interfaces", Justification = "<Pending>")]
    public interface IConfigurationHandler
    {
        /// <summary>
        /// This event fires when configuration handler was created.
        /// </summary>
        /// <param name="contractName">Plugin contract name</param>
        void OnCreate(string contractName);
			
        /// <summary>
        /// This event fires when configuration handler was disposed.
        /// </summary>
        void OnDispose();
    }
}
