namespace Torritix.Enterprise.Client.Framework.Contract
{
    /// <summary>
    /// Outcome of a contract call that changes something.
    /// </summary>
    public abstract class Result
    {
    }

    public class SuccessResult : Result
    {
    }

    public class FailResult : Result
    {
        public FailCode FailCode { get; }

        public string Reason { get; }

        public FailResult(FailCode failCode)
            : this(failCode, null)
        {
        }

        public FailResult(FailCode failCode, string reason)
        {
            FailCode = failCode;
            Reason = reason;
        }
    }
}
