namespace NetworkPlugin
{

    // this are the unique dropdown item keys from the toast payload which has metadata
    // if dropdown keys change make sure you update that in that place as well
    public enum SampleToastDropdownItemKey
    {
        /// <summary>
        /// Names must equal the dropdown item keys in the toast payload; a rename stops that item
        /// from matching.
        /// </summary>
        HelloDropdownItem1,
        HelloDropdownItem2,
        HelloDropdownItem2Hyphen1,
        HelloDropdownItem2Hyphen2,
    }

    // this are the unique text box/dropdown item keys from the toast payload which has metadata
    // if toast keys change make sure you update that in that place as well
    public enum SampleToastInputKey
    {
        // 0 - text box input key
        HelloTextBoxKey,

        // 1 - drop down input key
        HelloTextDropdownKey,

        // 2 - drop down input key
        HelloTextDropdown2Key,

        // 3 - drop down input key
        CustomSnoozeTextDropdownKey,
    }

    // this are the button text we are using in the test notification. This is to avoid hard coding.
    public enum SampleToastAction
    {
        // BYO context regular button
        HelloOk,

        // BYO context regular button
        HelloCancel,

        // BYO context menu button item 1
        HelloContextMenu1,

        // BYO context regular button
        SampleStopWorkload,

        // BYO context regular button
        SampleStopSystemAnalysis,

        // BYO context regular button
        LaunchNetworkSettingPage,

        // BYO context regular button
        NotLaunchNetworkSettingPage,
    }
    // 600 series are for external component consumption
    internal enum SchedulerEvent
    {
        /// <summary>
        /// Explicit values from 600 put these events in the range kept for external components;
        /// keep new members within 600-series numbers.
        /// </summary>
        Undefined = 600,
        OneTimeAction = 601,
        PeriodicScan = 602,
        OneTimeTest = 603
    }
}
