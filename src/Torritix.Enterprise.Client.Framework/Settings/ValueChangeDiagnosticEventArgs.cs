/*
 * Carries a diagnostic record of one settings value change: the request context, the plugin name,
 * the setting name, the old and new values, and the operation's result.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    public class ValueChangeDiagnosticEventArgs : EventArgs
    {
        public Request.IRequestContext RequestContext { get; }
        public string PluginName { get; }
        public Contract.Settings.SettingsName PropertyName { get; }
        public object From { get; }
        public object To { get; }
        public Contract.Result Result { get; }


        /// <summary>
        /// Every value is stored as given, with no null checks, and cannot change afterwards
        /// because the properties are get-only.
        /// </summary>
        public ValueChangeDiagnosticEventArgs(Request.IRequestContext requestContext, string pluginName, Contract.Settings.SettingsName propertyName, object from, object to, Contract.Result result)
        {
            RequestContext = requestContext;
            PluginName = pluginName;
            PropertyName = propertyName;
            From = from;
            To = to;
            Result = result;
        }
    }
}
