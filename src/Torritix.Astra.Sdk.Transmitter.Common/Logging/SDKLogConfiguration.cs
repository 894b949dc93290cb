/*
 * Holds the SDK log level, the per-file size cap and the number of retained files, defaulting to 4
 * MB (4,194,304 bytes) and four files.
 */
namespace Torritix.Astra.Sdk.Transmitter.Common.Logging
{
    public class SDKLogConfiguration
    {
        internal const long DEFAULT_FILE_SIZE_LIMIT = 1024 * 1024 * 4;//default file size limit is 4 MB
        internal const int DEFAULT_RETAIN_FILE_COUNT_LIMIT = 4;

        public SDKLogLevel LogLevel { get; set; }
        public long FileSizeLimitInBytes { get; set; } = DEFAULT_FILE_SIZE_LIMIT;
        public int RetainedFileCountLimit { get; set; } = DEFAULT_RETAIN_FILE_COUNT_LIMIT;

    }
}
