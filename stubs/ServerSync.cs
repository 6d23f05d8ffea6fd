// Stand-in for the ServerSync library: no server is present, so this peer is the source of truth and local values stand; it keeps the entries.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync
    {
        public string DisplayName, CurrentVersion, MinimumRequiredVersion;
        private readonly List<object> m_entries = new List<object>();
        private object m_lockingEntry;
        public ConfigSync(string name) { }
        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry) { var synced = new SyncedConfigEntry<T>(configEntry); this.m_entries.Add(synced); return synced; }
        public void AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) => this.m_lockingEntry = lockingConfig;
    }

    public class SyncedConfigEntry<T>
    {
        public readonly ConfigEntry<T> SourceConfig;
        public bool SynchronizedConfig = true;
        public SyncedConfigEntry(ConfigEntry<T> sourceConfig) => this.SourceConfig = sourceConfig;
    }
}
