using Google.Protobuf;

namespace Torritix.Ipc.EventedDcfIpc
{
    /// <summary>A protobuf message as it goes from one agent to another: its bytes.</summary>
    public sealed class SerializedBlob
    {
        public SerializedBlob(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }

        public static SerializedBlob Serialize(IMessage message) => new SerializedBlob(message.ToByteArray());

        public T Deserialize<T>() where T : IMessage<T>, new() => new MessageParser<T>(() => new T()).ParseFrom(Bytes);
    }
}
