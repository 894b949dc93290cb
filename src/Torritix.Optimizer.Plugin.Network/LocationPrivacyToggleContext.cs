/*
 * Holds one boolean toggle state, which is set once in the constructor and serialized as
 * ToggleState.
 */
using System.Runtime.Serialization;

[DataContract(Name = "LocationPrivacyToggleContext")]
[System.Serializable]
public class LocationPrivacyToggleContext
{
    [DataMember(Name = "ToggleState")]
    public bool ToggleState { get; private set; }

    public LocationPrivacyToggleContext(bool toggle)
    {
        ToggleState = toggle;
    }
}
