using System;
using System.Security.Cryptography;
using System.Text;
using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Common
{
    /// <summary>Ids of client applications known by name.</summary>
    public static class ApplicationContracts
    {
        private static readonly Guid Namespace = new Guid("{3f1e8a52-9c47-4b6d-8e21-5a7c0d9b4f63}");

        /// <summary>The application's id: a name-based (version 5) GUID, the same for the same name everywhere.</summary>
        public static ClientAppId ApplicationGuid(string applicationName)
        {
            byte[] space = Namespace.ToByteArray();
            SwapByteOrder(space);
            byte[] name = Encoding.UTF8.GetBytes(applicationName);
            byte[] hash;
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] input = new byte[space.Length + name.Length];
                Buffer.BlockCopy(space, 0, input, 0, space.Length);
                Buffer.BlockCopy(name, 0, input, space.Length, name.Length);
                hash = sha1.ComputeHash(input);
            }

            byte[] guid = new byte[16];
            Array.Copy(hash, guid, 16);
            guid[6] = (byte)((guid[6] & 0x0F) | 0x50);
            guid[8] = (byte)((guid[8] & 0x3F) | 0x80);
            SwapByteOrder(guid);
            return new ClientAppId(new Guid(guid).ToString());
        }

        /// <summary>Between the GUID's network byte order and .NET's little-endian first fields.</summary>
        private static void SwapByteOrder(byte[] guid)
        {
            Array.Reverse(guid, 0, 4);
            Array.Reverse(guid, 4, 2);
            Array.Reverse(guid, 6, 2);
        }
    }

    /// <summary>One collected item of a datatype.</summary>
    public sealed class CollectionDatatypeItem<T> : Sdk.Common.PluginInterfaces.IDatatypeItem
    {
        public CollectionDatatypeItem(T data, ItemId itemId, DateTimeOffset collectionTime)
        {
            Data = data;
            ItemId = itemId;
            CollectionTime = collectionTime;
        }

        public T Data { get; }

        public ItemId ItemId { get; }

        public DateTimeOffset CollectionTime { get; }
    }
}
