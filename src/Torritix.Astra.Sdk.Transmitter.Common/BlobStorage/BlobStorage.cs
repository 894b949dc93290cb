using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Helper;
using Torritix.Astra.Sdk.Transmitter.Common.Interfaces;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Torritix.Astra.Sdk.Transmitter.Common.BlobStorage
{
    /// <summary>
    /// Singleton that writes large payloads to the blob container named by the large payload policy,
    /// authorised by the policy's SAS token; obtained only through Instance.
    /// </summary>
    public sealed class BlobStorage : IBlobStorage
    {
        private static readonly object LockObj = new object();
        private static BlobStorage _instance = null;

        private BlobStorage()
        {
        }

        public static IBlobStorage Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (LockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new BlobStorage();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Writes the data as blob "{container}/{blob path}/{fileName}". Data above the storage
        /// library threshold goes in blocks of the policy's chunk size and is then committed with a
        /// block list; smaller data goes in one request. Each request is retried up to the
        /// policy's retry count. A failure is reported in ExceptionMessage as "BlobPath: ...,
        /// Exception: ..., FileName: ..., FileSizeInBytes: ..., Retries: ...", the form the blob
        /// metadata payload parses.
        /// </summary>
        public BlobUploadResult UploadFromString(ClientConfiguration configuration, LargePayloadUploadPolicy largePayloadUploadPolicy,
            byte[] data, int totalDataLength, string fileName)
        {
            BlobUploadResult blobUploadResult = new BlobUploadResult();
            UploadPolicy uploadPolicy = largePayloadUploadPolicy?.BlobUploadPolicy;
            StorageLibraryOptions options = uploadPolicy?.StorageLibraryOptions;
            string folderPath = $"{uploadPolicy?.ContainerName}/{uploadPolicy?.BlobPath?.Trim('/')}".TrimEnd('/') + "/";
            int retries = 0;
            Stopwatch stopwatch = Stopwatch.StartNew();

            try
            {
                string baseAddress = largePayloadUploadPolicy?.ServiceRoutingPolicy?.StorageBaseAddress;
                string sasToken = largePayloadUploadPolicy?.ServiceSecurityPolicy?.SasToken;
                if (string.IsNullOrWhiteSpace(baseAddress) || string.IsNullOrWhiteSpace(uploadPolicy?.ContainerName) || string.IsNullOrWhiteSpace(sasToken))
                {
                    throw new InvalidOperationException("Large payload policy has no storage address, container or SAS token");
                }
                if (uploadPolicy.EnabledUploadType == -1)
                {
                    throw new InvalidOperationException("All uploaders are disabled");
                }
                int maxFileSize = largePayloadUploadPolicy.ServiceManagementPolicy?.MaxOriginalFileSizeInBytes ?? 0;
                if (maxFileSize > 0 && totalDataLength > maxFileSize)
                {
                    throw new InvalidOperationException($"Payload of {totalDataLength} bytes is above the limit of {maxFileSize} bytes");
                }

                string blobUri = baseAddress.TrimEnd('/') + "/" + folderPath + fileName + "?" + sasToken.TrimStart('?');
                HttpClient httpClient = HttpClientHelper.GetDefaultHttpClient(configuration, false);
                if (options != null && options.TimeOutInSeconds > 0)
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(options.TimeOutInSeconds);
                }
                int retryCount = Math.Max(0, options?.RetryCount ?? 0);

                if (options == null || options.ChunkSizeInBytes <= 0 || data.Length <= options.BlobThresholdInBytes)
                {
                    Put(httpClient, blobUri, new ArraySegment<byte>(data), true, retryCount, ref retries);
                }
                else
                {
                    StringBuilder blockList = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><BlockList>");
                    int chunkSize = (int)Math.Min(options.ChunkSizeInBytes, int.MaxValue);
                    for (int offset = 0, index = 0; offset < data.Length; offset += chunkSize, index++)
                    {
                        // Block ids are base64 strings of one length within a blob.
                        string blockId = Convert.ToBase64String(Encoding.UTF8.GetBytes(index.ToString("D6")));
                        Put(httpClient, blobUri + "&comp=block&blockid=" + Uri.EscapeDataString(blockId),
                            new ArraySegment<byte>(data, offset, Math.Min(chunkSize, data.Length - offset)), false, retryCount, ref retries);
                        blockList.Append("<Latest>").Append(blockId).Append("</Latest>");
                    }
                    blockList.Append("</BlockList>");
                    Put(httpClient, blobUri + "&comp=blocklist", new ArraySegment<byte>(Encoding.UTF8.GetBytes(blockList.ToString())),
                        false, retryCount, ref retries);
                }

                blobUploadResult.UploadStatus = true;
                blobUploadResult.FolderPath = folderPath;
                blobUploadResult.FileKey = folderPath.Substring(folderPath.IndexOf('/') + 1) + fileName;
            }
            catch (Exception exception)
            {
                // Commas and ": " separate the fields of the message, so they are kept out of the
                // exception text.
                string error = exception.GetBaseException().Message.Replace(Environment.NewLine, " ").Replace(",", ";").Replace(": ", " - ");
                blobUploadResult.ExceptionMessage = $"BlobPath: {folderPath}, Exception: {error}, FileName: {fileName}, FileSizeInBytes: {totalDataLength}, Retries: {retries}";
                SDKLogger.Error($"Blob upload of {fileName} failed: {error}");
            }

            stopwatch.Stop();
            blobUploadResult.TimeTakenForUpload = stopwatch.ElapsedMilliseconds.ToString();
            return blobUploadResult;
        }

        /// <summary>
        /// One PUT, sent again on the retry status codes and on connection failures while retries
        /// are left; other failures throw at once.
        /// </summary>
        private static void Put(HttpClient httpClient, string uri, ArraySegment<byte> content, bool wholeBlob, int retryCount, ref int retries)
        {
            for (int attempt = 0; ; attempt++)
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, uri)
                {
                    Content = new ByteArrayContent(content.Array, content.Offset, content.Count)
                };
                if (wholeBlob)
                {
                    request.Headers.Add("x-ms-blob-type", "BlockBlob");
                }
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                Exception failure;
                try
                {
                    using (HttpResponseMessage response = httpClient.SendAsync(request).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return;
                        }
                        failure = new HttpRequestException($"{(int)response.StatusCode} ({response.ReasonPhrase})");
                        if (!RetryLogic.Retry.httpStatusCodes.Contains(response.StatusCode))
                        {
                            throw failure;
                        }
                    }
                }
                catch (AggregateException exception)
                {
                    failure = exception.GetBaseException();
                }

                if (attempt >= retryCount)
                {
                    throw failure;
                }
                retries++;
                SDKLogger.Info($"Blob upload retry {retries} due to {failure.Message}");
            }
        }
    }
}
