using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore.IO;
using Xunit;

namespace Torritix.Obviria.Configuration.Tests
{
    /// <summary>
    /// Config classes written the way the plugins write theirs, one per test so that the static
    /// bindings of one test do not reach another.
    /// </summary>
    public class ConfigTests
    {
        private sealed class Description : ConfigMetadata
        {
        }

        private sealed class Persistent : Config<Persistent>
        {
            public static ConfigValue<int> PopUpCount { get { return Get(0); } set { Set(value); } }

            public sealed class Analysis : Config<Analysis>
            {
                public static ConfigItem<DateTime> StartTime => Get(defaultValue: DateTime.MinValue, metadata: new Description());
            }
        }

        private sealed class Layered : Config<Layered>
        {
            public static ConfigValue<string> Mode { get { return Get("none"); } set { Set(value); } }
        }

        private sealed class Plugins : Config<Plugins>
        {
            public static ConfigValue<string[]> Licensed { get { return Get(new string[0], nameof(Licensed)); } set { Set(value, nameof(Licensed)); } }
            public static ConfigValue<int> Interval { get => Get(Default: 43200); private set => Set(value); }
            public static ConfigItem<bool> State => Get(Default: true, Metadata: new Description());

            public sealed class Beta : Config<Beta>
            {
                public static ConfigValue<DateTime> Since { get; private set; } = Of(DateTime.MinValue);
            }
        }

        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cfg");
        }

        [Fact]
        public void XmlFileStorageKeepsValuesAcrossReconfigure()
        {
            var file = TempFile();
            var start = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            ConfigManager.Configure(typeof(Persistent), new FirstReadLastWriteSelector(new XmlFileStorage(file)), true);
            Persistent.PopUpCount++;
            Persistent.PopUpCount += 1;
            Persistent.Analysis.StartTime.Value = start;

            ConfigManager.ResetAll(typeof(Persistent), true);
            Assert.Equal(0, (int)Persistent.PopUpCount);
            ConfigManager.Configure(typeof(Persistent), new FirstReadLastWriteSelector(new XmlFileStorage(file)), true);

            Assert.Equal(2, (int)Persistent.PopUpCount);
            Assert.Equal(start, Persistent.Analysis.StartTime.Value);
            File.Delete(file);
        }

        [Fact]
        public void FirstStorageWinsOnReadAndLastTakesTheWrites()
        {
            var policy = new InMemoryStorage();
            var user = new InMemoryStorage();
            ConfigManager.Configure(typeof(Layered), new FirstReadLastWriteSelector(policy, user), true);

            Layered.Mode = "user";
            Assert.Equal("user", (string)Layered.Mode);
            policy.Write(nameof(Layered.Mode), "policy");
            Layered.Mode = "again";

            Assert.Equal("policy", (string)Layered.Mode);
            Assert.True(user.TryRead(nameof(Layered.Mode), typeof(string), out var written));
            Assert.Equal("again", written);

            Layered.Mode = ConfigValue<string>.Default;
            Assert.False(user.TryRead(nameof(Layered.Mode), typeof(string), out _));
        }

        [Fact]
        public void ImportOfXmlSetsTheSettingsItNames()
        {
            var xml = "<Plugins><Licensed><Item>IAudio</Item><Item>INetwork</Item></Licensed><Interval>14</Interval>"
                + "<State>False</State><Beta><Since>2024-01-02T03:04:05Z</Since></Beta><Unknown>1</Unknown></Plugins>";
            ConfigManager.ResetAll(typeof(Plugins), true);
            ConfigManager.Configure(typeof(Plugins), new FirstReadLastWriteSelector(new InMemoryStorage()), true);
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                ConfigManager.Import(typeof(Plugins), new XmlImporter(stream, false), true);
            }

            Assert.Equal(new[] { "IAudio", "INetwork" }, (string[])Plugins.Licensed);
            Assert.Equal(14, (int)Plugins.Interval);
            Assert.False(Plugins.State.Value);
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), (DateTime)Plugins.Beta.Since);
        }

        [Fact]
        public void SettingsByPathConvertAndRefuseReadOnlyValues()
        {
            ConfigManager.ResetAll(typeof(Plugins), true);

            Assert.True(Config<Plugins>.Exists(new Path<Dot>("Beta.Since")));
            Assert.False(Config<Plugins>.Exists(new Path<Dot>("Missing")));
            Assert.Null(Config<Plugins>.SetValue(new Path<Dot>("State"), "False"));
            Assert.Equal(false, Config<Plugins>.GetValue(new Path<Dot>("State")));
            Assert.IsType<Description>(Config<Plugins>.GetMetadata(new Path<Dot>("State")));
            Assert.Throws<ReadOnlyPropertyException>(() => Config<Plugins>.SetValue(new Path<Dot>("Interval"), 5));
            Assert.Equal(43200, (int)Plugins.Interval);
        }

        private sealed class RecordingExporter : IConfigExporter
        {
            public readonly List<string> Lines = new List<string>();
            public void Start() { }
            public void EnterScope(string scopeName) { Lines.Add("{" + scopeName); }
            public void Add(string propertyName, Type valueType, object propertyValue, bool isDefault, ConfigMetadata configMetadata) { Lines.Add(propertyName + "=" + propertyValue + (isDefault ? " default" : "")); }
            public void ExitScope(string scopeName) { Lines.Add("}"); }
            public void Finish() { }
        }

        [Fact]
        public void ExportWalksTheClassAndItsNestedClasses()
        {
            ConfigManager.ResetAll(typeof(Persistent), true);
            Persistent.PopUpCount = 3;
            var exporter = new RecordingExporter();

            ConfigManager.Export(typeof(Persistent), exporter, true);

            Assert.Equal(new[] { "{Persistent", "PopUpCount=3", "{Analysis", "StartTime=" + DateTime.MinValue + " default", "}", "}" }, exporter.Lines);
        }
    }
}
