/*
 * Each member's name becomes one storage class's StorageWrapper store name.
 */
namespace NGA.Manager.Common
{
    public enum StoreType
    {
        NotificationDetail,
        LatestResponseType,
        OperationHistory,
        OperationResult,
        UserAction
    }
}
