/*
 * Loads four sound and visual effect prefabs from the plugin's asset bundle and registers each
 * with the network scene, replacing any same-named entry. It is called from the ZNetScene Awake
 * postfix right after the collector prefab is set up.
 */
using UnityEngine;

namespace GuckCollector.Functions
{
    public static class RegisterEffects
    {
        public static void Init(ZNetScene zScene)
        {
            zScene.AddClonedObject(Plugin._guckBundle.LoadAsset<GameObject>("bgc_sfx_build_hammer_wood"));
            zScene.AddClonedObject(Plugin._guckBundle.LoadAsset<GameObject>("bgc_sfx_wood_destroyed"));
            zScene.AddClonedObject(Plugin._guckBundle.LoadAsset<GameObject>("bgc_vfx_Place_beehive"));
            zScene.AddClonedObject(Plugin._guckBundle.LoadAsset<GameObject>("bgc_vfx_SawDust"));
        }
    }
}
