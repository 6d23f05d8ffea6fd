/*
 * BepInEx entry point. Awake loads the embedded asset bundle and the collector prefab, rebinds the
 * prefab's shaders, and binds config entries that ServerSync can push from the server. It then
 * applies every Harmony patch in the assembly and watches the config file for edits. The static
 * fields it fills are read elsewhere: the bundle and prefab by the scene and database patches, the
 * two general entries by the collector and its Awake patch, and the log source by Logging.
 * Patching comes after the prefab is loaded, because the postfixes use it.
 */
using BepInEx;
using HarmonyLib;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using BepInEx.Configuration;
using BepInEx.Logging;
using GuckCollector.Functions;
using ServerSync;

namespace GuckCollector
{
    [BepInPlugin(modGUID, modName, modVersion)]
    public class Plugin : BaseUnityPlugin
    {
        private const string modGUID = "seltetor.GuckCollector";
        public const string modName = "GuckCollector";
        public const string modAuthor = "seltetor";
        public const string modVersion = "1.0.8";
        public const string modLink = "https://valheim.thunderstore.io/package/seltetor/GuckCollector/";

        static string configFileName = modGUID + ".cfg";
        static string configFileFullPath = Paths.ConfigPath + Path.DirectorySeparatorChar + configFileName;
        public static readonly ManualLogSource GCLogger = BepInEx.Logging.Logger.CreateLogSource(modName);
        private static readonly Harmony _harmony = new Harmony(modGUID);
        private static readonly ConfigSync _configSync = new ConfigSync(modGUID) { DisplayName = modName, CurrentVersion = modVersion, MinimumRequiredVersion = modVersion };
        private static ConfigEntry<Toggle> _serverConfigLocked;
        public static ConfigEntry<float> _secPerUnit;
        public static ConfigEntry<int> _maxGuck;
        public static AssetBundle _guckBundle;
        public static GameObject _guckCollector;

        /// <summary>
        /// Binds an entry in the BepInEx config file, appends its sync state to the description and
        /// registers it with ServerSync, which syncs it unless synchronizedConfig is false.
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedConfig = true)
        {
            // For example, "Maximum capacity." becomes "Maximum capacity. [Synced with Server]";
            // the value range and tags carry over unchanged.
            ConfigDescription extendedDescription = new ConfigDescription(description.Description + (synchronizedConfig ? " [Synced with Server]" : " [Not Synced with Server]"), description.AcceptableValues, description.Tags);
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);
            SyncedConfigEntry<T> syncedConfigEntry = _configSync.AddConfigEntry(configEntry);
            syncedConfigEntry.SynchronizedConfig = synchronizedConfig;

            return configEntry;
        }

        private void ConfigWatcher()
        {
            var configWatch = new FileSystemWatcher(Paths.ConfigPath, configFileName);
            configWatch.Changed += OnConfigChanged;
            configWatch.Created += OnConfigChanged;
            configWatch.Renamed += OnConfigChanged;
            configWatch.IncludeSubdirectories = true;
            // Events are raised through BepInEx's synchronizing object, so the reload runs on
            // Unity's main thread.
            configWatch.SynchronizingObject = ThreadingHelper.SynchronizingObject;
            configWatch.EnableRaisingEvents = true;
        }

        private void OnConfigChanged(object sender, FileSystemEventArgs e)
        {
            // A rename can raise an event when no file of this name exists, so nothing is reloaded
            // then.
            if (!File.Exists(configFileFullPath)) { return; }

            try
            {
                Logging.LogDebug("OnConfigChanged called..");
                // An error while reloading the edited file is caught and logged, so the game keeps
                // running.
                Config.Reload();
            }
            catch
            {
                Logging.LogError("There was an issue loading your " + configFileName);
                Logging.LogError("Please check your config entries for spelling and format!");
            }
        }
        public void Awake()
        {
            LocalizationManager.Localizer.Load();

            _guckBundle = GetAssetBundleFromResources("guckbundle");
            _guckCollector = _guckBundle.LoadAsset<GameObject>("BGC_GuckCollector");
            // The component is added only when the bundle's prefab lacks it, so CollectorSetup can
            // fetch it.
            if (!_guckCollector.GetComponent<GuckCollector>())
            {
                _guckCollector.AddComponent<GuckCollector>();
            }

            SwapShader.Init(_guckCollector);

            _serverConfigLocked = config("1- ServerSync", "Lock Configuration", Toggle.On, new ConfigDescription("If On, the configuration is locked and can be changed by server admins only."));
            // ConfigSync treats this entry as the lock; the entry is itself synced.
            _configSync.AddLockingConfigEntry(_serverConfigLocked);

            // AcceptableValueRange holds the entries to 30–300 seconds and 1–50 units.
            _secPerUnit = config("2- General", "Duration", 60f, new ConfigDescription("How long does the collector would take to collect guck from infested trees, in seconds.", new AcceptableValueRange<float>(30f, 300f)));
            _maxGuck = config("2- General", "Max Capacity", 10, new ConfigDescription("Maximum capacity.", new AcceptableValueRange<int>(1, 50)));

            _harmony.PatchAll(Assembly.GetExecutingAssembly());
            ConfigWatcher();
        }
        private void OnDestroy()
        {
            Config.Save();
        }

        private static AssetBundle GetAssetBundleFromResources(string filename)
        {
            var execAssembly = Assembly.GetExecutingAssembly();
            // Single throws unless exactly one embedded resource name ends with the given file
            // name.
            var resourceName = execAssembly.GetManifestResourceNames().Single(str => str.EndsWith(filename));

            // The stream is disposed once the bundle has been loaded from it.
            using var stream = execAssembly.GetManifestResourceStream(resourceName);
            return AssetBundle.LoadFromStream(stream);
        }

    }

    /// <summary>
    /// On or Off, for the lock entry that ConfigSync reads.
    /// </summary>
    public enum Toggle
    {
        /// <summary>
        /// Explicit values so that On is stored as 1 and Off as 0.
        /// </summary>
        On = 1,
        Off = 0
    }
}
