using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.Client.Framework.Plugin.SecureStorage.Interfaces
{
    /// <summary>
    /// Protected key-value stores, each named and identified by a GUID; values are strings.
    /// </summary>
    public interface ISecureDataStorageAsync
    {
        /// <summary>Adds a key; throws InvalidOperationException when it exists.</summary>
        Task AddAsync(Guid storeId, string storeName, string key, string value);

        /// <summary>Replaces a key's value; throws KeyNotFoundException when it does not exist.</summary>
        Task UpdateAsync(Guid storeId, string storeName, string key, string value);

        /// <summary>Throws KeyNotFoundException when the key does not exist.</summary>
        Task<string> GetAsync(Guid storeId, string storeName, string key);

        Task<bool> KeyExistsAsync(Guid storeId, string storeName, string key);

        /// <summary>Returns false when the key did not exist.</summary>
        Task<bool> RemoveAsync(Guid storeId, string storeName, string key);

        Task<Dictionary<string, string>> GetAllAsync(Guid storeId, string storeName);
    }

    /// <summary>
    /// The secure storage plugin is not there (not loaded or not started).
    /// </summary>
    public class SecureStorageNotInitializedException : Exception
    {
        public SecureStorageNotInitializedException() : base("The secure storage plugin is not available")
        {
        }
    }
}
