namespace Torritix.Obviria.Transfer
{
    public enum TransferOperationStatus
    {
        Pending,
        Running,
        Completed,
        Failed,
        Canceled
    }
}
