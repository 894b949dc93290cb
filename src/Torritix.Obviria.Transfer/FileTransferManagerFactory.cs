namespace Torritix.Obviria.Transfer
{
    public static class FileTransferManagerFactory
    {
        public static IFileTransferManager GetTransferManager(string appId)
        {
            return new FileTransferManager(appId);
        }
    }
}
