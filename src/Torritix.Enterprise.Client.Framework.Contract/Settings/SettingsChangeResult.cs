namespace Torritix.Enterprise.Client.Framework.Contract.Settings
{
    public enum ValueSetState
    {
        Unknown = 0,
        Applied,
        RebootRequired,
        ChangeRequiresReboot = RebootRequired,
    }

    /// <summary>
    /// A change that was made, and whether it needs a reboot to take effect.
    /// </summary>
    public sealed class SuccessChangeResult : SuccessResult
    {
        public ValueSetState State { get; }

        public SuccessChangeResult(ValueSetState state)
        {
            State = state;
        }
    }

    /// <summary>
    /// A change a ValueChanging or MetadataChanging handler cancelled.
    /// </summary>
    public sealed class CancelledChangeResult : Result
    {
    }

    public static class SettingsChangeResult
    {
        public static Result Success()
        {
            return new SuccessChangeResult(ValueSetState.Applied);
        }

        public static Result Success(ValueSetState state)
        {
            return new SuccessChangeResult(state);
        }

        public static Result ReadOnly()
        {
            return new FailResult(FailCode.NotAllowed, "The setting is read-only");
        }

        public static Result Fail()
        {
            return new FailResult(FailCode.Undefined);
        }

        public static Result Fail(FailCode failCode)
        {
            return new FailResult(failCode);
        }

        public static Result Fail(FailCode failCode, string reason)
        {
            return new FailResult(failCode, reason);
        }

        public static Result Fail(FailCode failCode, DisplayableValue<string> reason)
        {
            return new FailResult(failCode, reason?.Localized);
        }
    }

    public static class SettingsChangeResultEx
    {
        public static bool IsSucceeded(this Result result)
        {
            return result is SuccessResult;
        }

        public static bool IsFailed(this Result result)
        {
            return result is FailResult;
        }

        public static bool IsCancelled(this Result result)
        {
            return result is CancelledChangeResult;
        }
    }
}
