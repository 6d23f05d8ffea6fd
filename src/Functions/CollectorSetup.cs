/*
 * Fills in the collector prefab loaded at plugin start with game data that only exists once the
 * scene is up: its build cost and crafting station, the Guck item it drops, pick effects, child
 * effect objects and allowed biomes. It then registers the prefab with the scene. Init is called
 * from the ZNetScene Awake postfix and reads ObjectDB.instance, so that database must already hold
 * the named items.
 */
namespace GuckCollector.Functions
{
    public static class CollectorSetup
    {
        public static void Init(ZNetScene zScene)
        {
            // The Piece and GuckCollector components come from the shared prefab, so every value
            // set here is seen by each instance spawned from it later.
            Piece piece = Plugin._guckCollector.GetComponent<Piece>();
            // Building the piece needs a workbench, taken from the scene's workbench prefab.
            piece.m_craftingStation = zScene.GetPrefab("piece_workbench").GetComponent<CraftingStation>();
            // Four ingredients, each with m_recover set, so deconstructing the piece gives them
            // back.
            piece.m_resources = new Piece.Requirement[]
            {
                new Piece.Requirement {
                    m_resItem = ObjectDB.instance.GetItemPrefab("Iron").GetComponent<ItemDrop>(),
                    m_amount = 14,
                    m_extraAmountOnlyOneIngredient = 0,
                    m_amountPerLevel = 1,
                    m_recover = true
                },
                new Piece.Requirement {
                    m_resItem = ObjectDB.instance.GetItemPrefab("DeerHide").GetComponent<ItemDrop>(),
                    m_amount = 22,
                    m_extraAmountOnlyOneIngredient = 0,
                    m_amountPerLevel = 1,
                    m_recover = true
                },                
                new Piece.Requirement {
                    m_resItem = ObjectDB.instance.GetItemPrefab("LeatherScraps").GetComponent<ItemDrop>(),
                    m_amount = 12,
                    m_extraAmountOnlyOneIngredient = 0,
                    m_amountPerLevel = 1,
                    m_recover = true
                },                
                new Piece.Requirement {
                    m_resItem = ObjectDB.instance.GetItemPrefab("FineWood").GetComponent<ItemDrop>(),
                    m_amount = 18,
                    m_extraAmountOnlyOneIngredient = 0,
                    m_amountPerLevel = 1,
                    m_recover = true
                }
            };

            GuckCollector bgCollector = Plugin._guckCollector.GetComponent<GuckCollector>();
            bgCollector.m_name = "$bgc_guckcollector";
            // RPC_Extract drops the Guck above this child; if no child named "spawnpoint" exists,
            // the field stays null.
            bgCollector.m_spawnPoint = Utils.FindChild(Plugin._guckCollector.transform, "spawnpoint");
            // These are start values from the config; the Awake patch keeps each instance in step
            // when the entries change.
            bgCollector.m_secPerUnit = Plugin._secPerUnit.Value;
            bgCollector.m_maxGuck = Plugin._maxGuck.Value;
            bgCollector.m_guckItem = ObjectDB.instance.GetItemPrefab("Guck").GetComponent<ItemDrop>();
            bgCollector.m_spawnEffect.m_effectPrefabs = new EffectList.EffectData[]
            {
                new EffectList.EffectData {
                    m_prefab = zScene.GetPrefab("sfx_pickable_pick"),
                    m_enabled = true,
                    m_variant = -1
                },
                new EffectList.EffectData {
                    m_prefab = zScene.GetPrefab("vfx_pickable_pick"),
                    m_enabled = true,
                    m_variant = -1
                }
            };
            bgCollector.m_enabledObject = Utils.FindChild(Plugin._guckCollector.transform, "CollectingEffect").gameObject;
            bgCollector.m_notEmpty = Utils.FindChild(Plugin._guckCollector.transform, "NotEmptyEffect").gameObject;
            // CheckBiome ANDs the placed position's biome with this mask, so standing in any one
            // of these four biomes is enough.
            bgCollector.m_biome = Heightmap.Biome.Meadows | Heightmap.Biome.Swamp | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains;

            // Replaces any prefab of the same name, so a later scene Awake does not add a second
            // entry.
            zScene.AddClonedObject(Plugin._guckCollector);
        }
    }
}
