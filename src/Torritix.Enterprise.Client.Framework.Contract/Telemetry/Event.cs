using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Telemetry
{
    public abstract class Event
    {
    }

    public sealed class EventTag : IEquatable<EventTag>
    {
        public string Value { get; set; }

        public EventTag()
        {
        }

        public EventTag(string value)
        {
            Value = value;
        }

        public bool Equals(EventTag other)
        {
            return other != null && Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EventTag);
        }

        public override int GetHashCode()
        {
            return Value?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Value;
        }
    }

    public sealed class EventValue
    {
        public string Value { get; set; }

        public EventValue()
        {
        }

        public EventValue(string value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// An event named by its tag. Events are equal when their tags are, whatever else they carry,
    /// so a tag list can say which events are privileged.
    /// </summary>
    public class SimpleEvent : Event
    {
        public EventTag Tag { get; set; }

        public SimpleEvent()
        {
        }

        public SimpleEvent(EventTag tag)
        {
            Tag = tag;
        }

        public override bool Equals(object obj)
        {
            return obj is SimpleEvent other && Equals(Tag, other.Tag);
        }

        public override int GetHashCode()
        {
            return Tag?.GetHashCode() ?? 0;
        }
    }

    public class ScalarEvent : SimpleEvent
    {
        public EventValue Value { get; set; }

        public ScalarEvent()
        {
        }

        public ScalarEvent(EventTag tag, EventValue value)
            : base(tag)
        {
            Value = value;
        }
    }

    public class ComplexEvent : SimpleEvent
    {
        public List<KeyValuePair<string, string>> KeyValuePairs { get; set; }

        public ComplexEvent()
        {
        }

        public ComplexEvent(EventTag tag, List<KeyValuePair<string, string>> keyValuePairs)
            : base(tag)
        {
            KeyValuePairs = keyValuePairs;
        }
    }

    /// <summary>
    /// A key/value pair that XML serialization can write.
    /// </summary>
    [Serializable]
    public struct SerializableKeyValuePair<TKey, TValue>
    {
        public TKey Key { get; set; }

        public TValue Value { get; set; }

        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// A log file to upload, with the data that describes it.
    /// </summary>
    public class FileEvent : Event
    {
        public string Path { get; set; }

        public List<SerializableKeyValuePair<string, string>> Data { get; set; }

        public FileEvent()
        {
        }

        public FileEvent(string path, List<SerializableKeyValuePair<string, string>> data)
        {
            Path = path;
            Data = data;
        }
    }

    /// <summary>
    /// A folder of log files to upload, with the data that describes it.
    /// </summary>
    public class FolderEvent : Event
    {
        public string Path { get; set; }

        public List<SerializableKeyValuePair<string, string>> Data { get; set; }

        public FolderEvent()
        {
        }

        public FolderEvent(string path, List<SerializableKeyValuePair<string, string>> data)
        {
            Path = path;
            Data = data;
        }
    }
}
