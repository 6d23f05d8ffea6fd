/*
 * Exercises the plug-in end to end. One Program is built once, after the config folder is deleted;
 * it loads the plug-in into the game, and every test drives that shared game with player commands.
 * Tests then check hover text, dropped Guck, the collector's fields, the config file and the log.
 * Because the game, the scene name and the placed objects are static and shared, tests run one at
 * a time, and each places its sack and collector at its own spot. Config tests rewrite the file
 * and then poll with Until, which runs queued main-thread work between checks, so work posted
 * through ThreadingHelper gets a chance to run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using BepInEx;
using GuckCollector;
using GuckCollector.Functions;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    /// <summary>
    /// The plug-in loaded as the example loads it, from a fresh config folder, in the started game; shared by every test.
    /// </summary>
    private static readonly Program s_game = Load();
    private static readonly string s_configFile = Path.Combine(Paths.ConfigPath, "seltetor.GuckCollector.cfg");
    private static GuckCollector.GuckCollector Collector => s_game.m_collector.GetComponent<GuckCollector.GuckCollector>();

    private static Program Load()
    {
        // Deleting the folder first makes the plug-in write its defaults into a new file, which
        // the load test expects.
        if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
        return new Program();
    }

    [Fact]
    public void Load_prepares_the_prefab_shader_settings_words_and_patches()
    {
        Assert.True(Plugin._guckCollector.GetComponent<GuckCollector.GuckCollector>());
        Assert.Same(Shader.Find("Custom/Piece"), Plugin._guckCollector.GetComponentInChildren<Renderer>().sharedMaterials[0].shader);
        string config = File.ReadAllText(s_configFile);
        // The expected text follows Save's layout: a section line, then for each entry a ##
        // description line, a key = value line and a blank line.
        Assert.Contains("[1- ServerSync]\n## If On, the configuration is locked and can be changed by server admins only. [Synced with Server]\nLock Configuration = On", config);
        Assert.Contains("[2- General]\n## How long does the collector would take to collect guck from infested trees, in seconds. [Synced with Server]\nDuration = 60", config);
        Assert.Contains("## Maximum capacity. [Synced with Server]\nMax Capacity = 10", config);
        Assert.Equal("Guck Collector", Localization.instance.Localize("$bgc_guckcollector"));
        foreach (Type type in new[] { typeof(ZNetScene), typeof(ObjectDB), typeof(GuckCollector.GuckCollector) })
            Assert.NotEmpty(Harmony.GetPatchInfo(AccessTools.Method(type, "Awake")).Postfixes);
    }

    [Fact]
    public void ZNetScene_awake_registers_the_piece_its_recipe_and_effects_but_leaves_an_empty_scene_alone()
    {
        Piece piece = s_game.m_scene.GetPrefab("BGC_GuckCollector").GetComponent<Piece>();
        Assert.Same(s_game.m_scene.GetPrefab("piece_workbench").GetComponent<CraftingStation>(), piece.m_craftingStation);
        Assert.Equal(new[] { "Iron 14", "DeerHide 22", "LeatherScraps 12", "FineWood 18" }, piece.m_resources.Select(r => r.m_resItem.gameObject.name + " " + r.m_amount));
        foreach (string effect in new[] { "bgc_sfx_build_hammer_wood", "bgc_sfx_wood_destroyed", "bgc_vfx_Place_beehive", "bgc_vfx_SawDust" })
            Assert.NotNull(s_game.m_scene.GetPrefab(effect));
        Assert.Empty(new GameObject("empty").AddComponent<ZNetScene>().m_prefabs);
    }

    [Fact]
    public void Hammer_table_holds_the_piece_once_in_main_and_not_in_the_menu()
    {
        MethodInfo awake = AccessTools.Method(typeof(ObjectDB), "Awake");
        List<GameObject> pieces = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces;
        // Running ObjectDB's Awake again through reflection calls the patched method, so this
        // checks that a second run does not add the piece twice.
        awake.Invoke(ObjectDB.instance, null);
        Assert.Equal(new[] { Plugin._guckCollector }, pieces);
        SceneManager.LoadScene("start");
        pieces.Clear();
        awake.Invoke(ObjectDB.instance, null);
        Assert.Empty(pieces);
        // Back in scene main, one more run puts the piece into the cleared table again, so later
        // tests can still place collectors.
        SceneManager.LoadScene("main");
        awake.Invoke(ObjectDB.instance, null);
    }

    [Fact]
    public void AddClonedObject_replaces_by_default_and_keeps_the_first_without_overWrite()
    {
        ZNetScene scene = new GameObject("scene").AddComponent<ZNetScene>();
        GameObject first = new GameObject("thing"), second = new GameObject("thing");
        scene.AddClonedObject(first);
        scene.AddClonedObject(second);
        scene.AddClonedObject(first, overWrite: false);
        Assert.Same(second, scene.GetPrefab("thing"));
        Assert.Equal(new[] { second }, scene.m_prefabs);
    }

    [Fact]
    public void Player_places_a_collector_by_a_guck_sack_waits_reads_and_empties_it()
    {
        s_game.Answer("sack 64 10");
        // The collector stands 0.2 from the sack, inside the Swamp tile centred at x 64. With the
        // default 60 s per unit, waiting 140 s makes 2 full units.
        Assert.Equal("placed at (64.2, 0, 10) in Swamp", s_game.Answer("place 64.2 10"));
        s_game.Answer("wait 140");
        Assert.Matches(@"^Guck Collector \| \( Collecting, 2 / 10 \) <color=orange>\( 00:\d\d \)</color> \| \[<color=yellow><b>E</b></color>\] Extract guck$", s_game.Answer("hover"));
        Assert.True(Collector.m_enabledObject.activeSelf && Collector.m_notEmpty.activeSelf);
        Assert.StartsWith("used, 2 Guck dropped", s_game.Answer("use"));
        Assert.False(Collector.m_notEmpty.activeSelf);
        // The first use took both units out, so a second use drops nothing and reports not used.
        Assert.StartsWith("not used, 0 Guck dropped", s_game.Answer("use"));
    }

    [Fact]
    public void Collector_reads_wrong_area_not_connected_full_and_no_access()
    {
        // x -64 lies in the Mountain tile, so the collector reads wrong area even right next to a
        // sack.
        s_game.Answer("sack -64 10");
        s_game.Answer("place -64 10");
        s_game.Answer("wait 140");
        Assert.Equal("Guck Collector | ( Wrong area, 0 / 10 ) ", s_game.Answer("hover"));
        s_game.Answer("place 64 20");
        s_game.Answer("wait 140");
        Assert.Equal("Guck Collector | ( Not connected, 0 / 10 ) ", s_game.Answer("hover"));
        s_game.Answer("sack 64 30");
        s_game.Answer("place 64 30");
        // 800 s at 60 s per unit would be 13 units, but the count stops at the capacity of 10 and
        // the enabled object goes off.
        s_game.Answer("wait 800");
        Assert.StartsWith("Guck Collector | ( Full, 10 / 10 ) <color=orange></color> | ", s_game.Answer("hover"));
        Assert.False(Collector.m_enabledObject.activeSelf);
        // A ward at the spot denies access to the collector placed there. Use still answers used
        // but drops nothing.
        s_game.Answer("ward 64 -20");
        s_game.Answer("sack 64 -20");
        s_game.Answer("place 64 -20");
        s_game.Answer("wait 140");
        Assert.Equal("Guck Collector | You have no access", s_game.Answer("hover"));
        Assert.StartsWith("used, 0 Guck dropped", s_game.Answer("use"));
    }

    [Fact]
    public void Hand_edit_of_the_config_file_reaches_a_placed_collector_clamped_and_a_bad_value_is_logged()
    {
        s_game.Answer("sack 64 -5");
        s_game.Answer("place 64 -5");
        // The first collector is kept after it is destroyed, to show below that it no longer
        // follows the config while the new one does.
        GuckCollector.GuckCollector unloaded = Collector;
        UnityEngine.Object.Destroy(unloaded.gameObject);
        s_game.Answer("place 64 -5");
        Edit("45", "3");
        Until(() => Collector.m_maxGuck == 3 && Collector.m_secPerUnit == 45f);
        Assert.Equal(10, unloaded.m_maxGuck);
        Assert.Contains("/ 3 )", s_game.Answer("hover"));
        // 99 ends up as 50, the top of the entry's range, clamped by the Value setter.
        Edit("45", "99");
        Until(() => Collector.m_maxGuck == 50);
        // Log sources write to the console, so the log is captured by swapping Console.Out, which
        // is restored before the asserts.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        // abc is not a number, so loading the file fails. Duration keeps 45, and the plug-in logs
        // the two error lines.
        Edit("abc", "50");
        Until(() => log.ToString().Contains("Please check"));
        Console.SetOut(console);
        Assert.Contains("[Error  :GuckCollector] There was an issue loading your seltetor.GuckCollector.cfg\n[Error  :GuckCollector] Please check your config entries for spelling and format!", log.ToString());
        Assert.Equal(45f, Collector.m_secPerUnit);
        // Returns to the defaults, so the shared game is left as the other tests expect.
        Edit("60", "10");
        Until(() => Collector.m_maxGuck == 10 && Collector.m_secPerUnit == 60f);
        // With the file gone, its return after Quit shows that destroying the plug-in's object
        // writes the config again.
        File.Delete(s_configFile);
        s_game.Quit();
        Assert.Contains("Max Capacity = 10", File.ReadAllText(s_configFile));
    }

    private static void Edit(string duration, string maxCapacity) =>
        File.WriteAllText(s_configFile, Regex.Replace(Regex.Replace(File.ReadAllText(s_configFile), "Duration = .*", "Duration = " + duration), "Max Capacity = .*", "Max Capacity = " + maxCapacity));

    private static void Until(Func<bool> done)
    {
        // Tries up to 100 rounds of 50 ms, about 5 s, running queued work after each sleep. The
        // last check fails the test if the condition never came true.
        for (int i = 0; i < 100 && !done(); i++)
        {
            Thread.Sleep(50);
            ThreadingHelper.RunQueued();
        }
        Assert.True(done());
    }
}
