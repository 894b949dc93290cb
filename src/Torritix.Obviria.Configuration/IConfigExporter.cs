using System;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Receives the settings of a config class: each class is a scope, nested classes are scopes
    /// inside it, and each setting is added to the scope it belongs to.
    /// </summary>
    public interface IConfigExporter
    {
        void Start();
        void EnterScope(string scopeName);
        void Add(string propertyName, Type valueType, Object propertyValue, bool isDefault, ConfigMetadata configMetadata);
        void ExitScope(string scopeName);
        void Finish();
    }
}
