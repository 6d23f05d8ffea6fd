// Stand-in for the BepInEx loader: plug-in attribute and base class, config file with bind / reload / save and value ranges, log sources, the main-thread helper.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID;
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() => this.Config = new ConfigFile(Path.Combine(Paths.ConfigPath, this.GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        public static string ConfigPath => Directory.CreateDirectory(Path.Combine("BepInEx", "config")).FullName;
    }

    public sealed class ThreadingHelper : ISynchronizeInvoke
    {
        private static readonly Thread s_mainThread = Thread.CurrentThread;
        private static readonly ConcurrentQueue<Task<object>> s_queue = new ConcurrentQueue<Task<object>>();
        public static ISynchronizeInvoke SynchronizingObject { get; } = new ThreadingHelper();
        /// <summary>
        /// Queued work runs only when RunQueued is called, here by the example and the tests. In
        /// BepInEx, the helper runs it from its own Update each frame.
        /// </summary>
        public static void RunQueued() { while (s_queue.TryDequeue(out Task<object> task)) task.RunSynchronously(); }
        public bool InvokeRequired => Thread.CurrentThread != s_mainThread;
        public IAsyncResult BeginInvoke(Delegate method, object[] args) { var task = new Task<object>(() => method.DynamicInvoke(args)); s_queue.Enqueue(task); return task; }
        public object EndInvoke(IAsyncResult result) => ((Task<object>)result).Result;
        public object Invoke(Delegate method, object[] args) => this.EndInvoke(this.BeginInvoke(method, args));
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string m_path;
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();
        public ConfigFile(string path) => this.m_path = path;

        /// <summary>
        /// Each call adds a new entry, even for a section and key already bound. BepInEx returns
        /// the existing entry instead.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            this.m_entries.Add(entry);
            this.Reload();
            this.Save();
            return entry;
        }

        public void Reload()
        {
            if (!File.Exists(this.m_path)) return;
            string section = null;
            foreach (string line in File.ReadAllLines(this.m_path).Select(line => line.Trim()).Where(line => !line.StartsWith("#")))
            {
                string[] pair = line.Split('=', 2);
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (pair.Length == 2 && this.m_entries.Find(e => e.Section == section && e.Key == pair[0].Trim()) is ConfigEntryBase entry) entry.Serialized = pair[1].Trim();
            }
        }

        /// <summary>
        /// Writes only a description line and a key = value line per entry. BepInEx also writes a
        /// file header and setting type, default value and acceptable value comment lines.
        /// </summary>
        public void Save() => File.WriteAllLines(this.m_path, this.m_entries.GroupBy(e => e.Section).SelectMany(group => group.SelectMany(e => new[] { "## " + e.Description.Description, e.Key + " = " + e.Serialized, "" }).Prepend("[" + group.Key + "]")));
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, ConfigDescription description) { this.Section = section; this.Key = key; this.Description = description; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }
        internal string Serialized { get => Convert.ToString(this.BoxedValue, CultureInfo.InvariantCulture); set => this.BoxedValue = this.BoxedValue is Enum ? Enum.Parse(this.BoxedValue.GetType(), value) : Convert.ChangeType(value, this.BoxedValue.GetType(), CultureInfo.InvariantCulture); }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;
        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description) : base(section, key, description) => this.m_value = defaultValue;
        public event EventHandler SettingChanged;
        public override object BoxedValue { get => this.Value; set => this.Value = (T)value; }

        public T Value
        {
            get => this.m_value;
            set
            {
                // Setting Value here only clamps and raises SettingChanged; it never writes the
                // file. BepInEx saves on each change while SaveOnConfigSet is on, which is its
                // default.
                value = this.Description.AcceptableValues == null ? value : (T)this.Description.AcceptableValues.Clamp(value);
                if (Equals(value, this.m_value)) return;
                this.m_value = value;
                this.SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) { this.Description = description; this.AcceptableValues = acceptableValues; this.Tags = tags; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase { public abstract object Clamp(object value); }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T m_min, m_max;
        public AcceptableValueRange(T minValue, T maxValue) { this.m_min = minValue; this.m_max = maxValue; }
        public override object Clamp(object value) => ((T)value).CompareTo(this.m_min) < 0 ? this.m_min : ((T)value).CompareTo(this.m_max) > 0 ? this.m_max : value;
    }
}

namespace BepInEx.Logging
{
    public static class Logger { public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName); }

    public class ManualLogSource
    {
        private readonly string m_sourceName;
        public ManualLogSource(string sourceName) => this.m_sourceName = sourceName;
        public void LogDebug(object data) => this.Log("Debug", data);
        public void LogInfo(object data) => this.Log("Info", data);
        public void LogWarning(object data) => this.Log("Warning", data);
        public void LogError(object data) => this.Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{this.m_sourceName,10}] {data}");
    }
}
