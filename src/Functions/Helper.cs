/*
 * Adds a prefab to a ZNetScene's prefab list and to its name-hash lookup. Any existing prefab with
 * the same name is replaced, unless overWrite is false, in which case nothing changes.
 */
namespace GuckCollector.Functions
{
    public static class Helper
    {
        public static void AddClonedObject(this ZNetScene zNetScene, UnityEngine.GameObject gameObject, bool overWrite = true)
        {
            UnityEngine.GameObject go;
            if ((go = zNetScene.GetPrefab(gameObject.name)) != null)
            {
                if (!overWrite) return;
                zNetScene.m_prefabs.Remove(go);
                // The old entry is removed from both collections so the list and the hash lookup
                // stay in step.
                zNetScene.m_namedPrefabs.Remove(gameObject.name.GetStableHashCode());
            }

            zNetScene.m_prefabs.Add(gameObject);
            zNetScene.m_namedPrefabs.Add(gameObject.name.GetStableHashCode(), gameObject);
        }
    }
}
