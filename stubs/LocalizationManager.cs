// Stand-in for the LocalizationManager library: loads the calling plug-in's embedded English words into the game's Localization (YamlDotNet).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using YamlDotNet.Serialization;

namespace LocalizationManager
{
    public static class Localizer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Load()
        {
            Assembly plugin = Assembly.GetCallingAssembly();
            using var reader = new StreamReader(plugin.GetManifestResourceStream(plugin.GetManifestResourceNames().Single(name => name.EndsWith("English.yml"))));
            foreach (KeyValuePair<string, string> word in new DeserializerBuilder().Build().Deserialize<Dictionary<string, string>>(reader)) Localization.instance.AddWord(word.Key, word.Value);
        }
    }
}
