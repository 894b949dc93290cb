namespace Torritix.Enterprise.Client.Framework.Contract
{
    /// <summary>
    /// Why a call that changes something failed.
    /// </summary>
    public enum FailCode
    {
        Undefined = 0,
        Unexpected,
        CommandFailed,
        InvalidArgument,
        InvalidParameter,
        ValueOutOfRange,
        ValueRejected,
        NotAllowed,
        NotSupported,
        OperationNotSupported,
        UnsupportedSetting,
        UnsupportedField,
        SettingLocked,
        GPO,
        NonBetaApp,
        ReceiverNotFound,
        SetValueFromReceiverFailed,
        UnableConnectService,
        LogicalExceptionOrInconsistencyDetected,
        LockWalkAwayTimerValueNotSet,
        AudioSetFail,
        AutoMuteSetFail,
        OptimizeTrafficOptionIsOn,
        TrafficPriorityOptionIsOff,
    }
}
