/*
 * Two Harmony postfixes hook the plugin into game startup. When the network scene wakes, they set
 * up the collector prefab and register the effect prefabs. When the item database wakes in the
 * main scene, they put the collector into the hammer's build list.
 */
using HarmonyLib;
using UnityEngine.SceneManagement;

namespace GuckCollector.Functions
{
    [HarmonyPatch]
    public class Patches
    {
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        [HarmonyPostfix]
        public static void Awake_Postfix(ZNetScene __instance)
        {
            if (__instance == null)
            {
                return;
            }

            var prefabs = __instance.m_prefabs;
            // Setup looks up the workbench and effect prefabs, so it is skipped while the scene
            // holds no prefabs.
            if (prefabs == null || prefabs.Count <= 0)
            {
                return;
            }

            CollectorSetup.Init(__instance);
            RegisterEffects.Init(__instance);
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.VeryHigh)]
        public static void Awake_Postfix(ObjectDB __instance)
        {
            // Only the scene named "main" gets the build piece; an ObjectDB woken in any other
            // scene is left unchanged.
            if (SceneManager.GetActiveScene().name != "main")
            {
                return;
            }

            if (__instance == null || __instance.m_items.Count <= 0)
            {
                return;
            }

            var buildTable = __instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            // Removing first keeps the list from holding the collector twice when ObjectDB wakes
            // more than once.
            if (buildTable.m_pieces.Contains(Plugin._guckCollector))
            {
                buildTable.m_pieces.Remove(Plugin._guckCollector);
            }
            buildTable.m_pieces.Add(Plugin._guckCollector);

            __instance.UpdateItemHashes();
        }

    }
}
