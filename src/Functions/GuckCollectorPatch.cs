/*
 * Runs after every GuckCollector.Awake to tie the instance to the two config entries. It copies
 * the current values in and adds one handler per entry that keeps them updated while the instance
 * lives.
 */
using HarmonyLib;
using System;

namespace GuckCollector.Functions
{
    [HarmonyPatch(typeof(GuckCollector), "Awake")]
    public class GuckCollectorPatch
    {
        public static void Postfix(ref float ___m_secPerUnit, ref int ___m_maxGuck, GuckCollector __instance)
        {
            // Each instance keeps its handlers, so its OnDestroy can remove them from the config entry.
            Plugin._secPerUnit.SettingChanged += __instance.m_onSecPerUnit = new EventHandler((object sender, EventArgs e) =>
            {
                __instance.m_secPerUnit = Plugin._secPerUnit.Value;
            });
            // Written through Harmony's field reference, so it overrides the value the instance
            // got from the prefab.
            ___m_secPerUnit = Plugin._secPerUnit.Value;

            Plugin._maxGuck.SettingChanged += __instance.m_onMaxGuck = new EventHandler((object sender, EventArgs e) =>
            {
                __instance.m_maxGuck = Plugin._maxGuck.Value;
            });
            ___m_maxGuck = Plugin._maxGuck.Value;
        }
    }
}
