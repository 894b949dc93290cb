namespace NetworkPlugin
{
    // this are the unique dropdown item keys from the toast payload which has metadata
    // if dropdown keys change make sure you update that in that place as well
    public enum IntelConnectToastDropdownItemKey
    {
        /// <summary>
        /// Members are matched by name against the toast payload keys, so renaming one breaks the
        /// match silently.
        /// </summary>
        HelloDropdownItem1,
        HelloDropdownItem2,
        /// <summary>
        /// Hyphen1 and Hyphen2 sit under HelloDropdownItem2 as its sub-items.
        /// </summary>
        HelloDropdownItem2Hyphen1,
        HelloDropdownItem2Hyphen2,
    }

    // this are the unique text box/dropdown item keys from the toast payload which has metadata
    // if toast keys change make sure you update that in that place as well
    public enum IntelConnectToastInputKey
    {
        // 0 - text box input key
        HelloTextBoxKey,

        // 1 - drop down input key
        HelloTextDropdownKey,

        // 2 - drop down input key
        HelloTextDropdown2Key,
    }

    // this are the button text we are using in the test notification. This is to avoid hard coding.
    public enum IntelConnectToastAction
    {
        // BYO context regular button
        ConnectSuggested,

        // BYO context regular button
        CancelSuggested,

        // BYO context menu button item 1
        APSuggestionContextMenu1,

        // BYO context regular button
        HelloOk,

        // BYO context regular button
        HelloCancel,

        // BYO context menu button item 1
        HelloContextMenu1,

        // BYO context regular button
        LaunchNetworkSettingPage,
    }
}
