/*
 * Wraps a LocationPrivacyToggleContext as a serializable event payload, and the context stays
 * fixed after construction because the property setter is private.
 */
using System.Runtime.Serialization;

[DataContract(Name = "LocationPrivacyToggleChangedContextEventArgs")]
[System.Serializable]
public class LocationPrivacyToggleChangedContextEventArgs
{
    /// <summary>
    /// Serialized under the contract name CurrentLocationPrivacyToggleContext, which matches the
    /// property name.
    /// </summary>
    [DataMember(Name = "CurrentLocationPrivacyToggleContext")]
    public LocationPrivacyToggleContext CurrentLocationPrivacyToggleContext { get; private set; }

    public LocationPrivacyToggleChangedContextEventArgs(LocationPrivacyToggleContext currentLocationPrivacyToggleContext)
    {
        CurrentLocationPrivacyToggleContext = currentLocationPrivacyToggleContext;
    }
}
