using UnityEngine;

namespace GuckCollector.Functions
{
    /// <summary>
    /// Adds bundle effect prefabs to the scene so networked effects can be resolved by name.
    /// </summary>
    public static class RegisterEffects
    {
        public static void Init(ZNetScene zScene)
        {
            GameObject sfx_pickable_pick_new = Plugin._guckBundle.LoadAsset<GameObject>("bgc_sfx_build_hammer_wood");
            zScene.AddClonedObject(sfx_pickable_pick_new);

            GameObject sfx_wood_destroyed_new = Plugin._guckBundle.LoadAsset<GameObject>("bgc_sfx_wood_destroyed");
            zScene.AddClonedObject(sfx_wood_destroyed_new);

            GameObject vfx_Place_beehive_new = Plugin._guckBundle.LoadAsset<GameObject>("bgc_vfx_Place_beehive");
            zScene.AddClonedObject(vfx_Place_beehive_new);

            GameObject vfx_SawDust_new = Plugin._guckBundle.LoadAsset<GameObject>("bgc_vfx_SawDust");
            zScene.AddClonedObject(vfx_SawDust_new);
        }
    }
}
