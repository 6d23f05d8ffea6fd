// The host's part: loads the plug-in as BepInEx does, starts the game, then plays a player's commands read from standard input.
using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using GuckCollector;
using UnityEngine;

public class Program
{
    private const string c_usage = "usage: place X Z | sack X Z | ward X Z | wait S | hover | use | quit";
    /// <summary>
    /// Field initializers run in declaration order, so the plug-in component is added and woken
    /// before Game.Start builds the game's objects, and before the player exists.
    /// </summary>
    public readonly Plugin m_plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    public readonly ZNetScene m_scene = Game.Start();
    public readonly Humanoid m_player = new GameObject("Player").AddComponent<Humanoid>();
    public GameObject m_collector;

    public static void Main()
    {
        var program = new Program();
        // Reads commands until standard input ends or a line is just quit, with surrounding spaces
        // ignored. Quit itself gets no answer, and Quit runs in either case.
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";) Console.WriteLine(program.Answer(line));
        program.Quit();
    }

    /// <summary>
    /// Runs what the watcher queued for the main thread, then plays one command and answers it in a line.
    /// </summary>
    public string Answer(string line)
    {
        // Queued work runs first, so anything posted to the main thread since the last command has
        // run before this command reads game state.
        ThreadingHelper.RunQueued();
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Words after the command that do not parse as invariant-culture floats are dropped, not
        // kept as NaN. For "place 1 x", numbers is [1], so point is false and the usage line comes
        // back.
        float[] numbers = words.Skip(1).Select(word => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float number) ? number : float.NaN).Where(number => !float.IsNaN(number)).ToArray();
        bool point = words.Length == 3 && numbers.Length == 2;
        Vector3 at = point ? new Vector3(numbers[0], 0f, numbers[1]) : default;
        switch (words.FirstOrDefault())
        {
            case "place" when point:
                // Single throws unless the hammer's build table holds exactly one piece with this
                // name. Each place adds a new collector, and m_collector keeps only the latest
                // one.
                GameObject piece = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.Single(p => p.name == "BGC_GuckCollector");
                this.m_collector = UnityEngine.Object.Instantiate(piece, at, Quaternion.identity);
                return $"placed at ({words[1]}, 0, {words[2]}) in {Heightmap.FindBiome(at)}";
            case "sack" when point:
                UnityEngine.Object.Instantiate(this.m_scene.GetPrefab("GuckSack"), at, Quaternion.identity);
                return $"guck sack at ({words[1]}, 0, {words[2]})";
            case "ward" when point:
                new GameObject("guard_stone").AddComponent<PrivateArea>().transform.position = at;
                return $"another player's ward at ({words[1]}, 0, {words[2]})";
            case "wait" when words.Length == 2 && numbers.Length == 1:
                UnityEngine.Time.Advance(numbers[0]);
                return $"{words[1]} s passed";
            // The guard uses the engine's bool conversion. With no collector placed, or the latest
            // one destroyed, hover and use fall through to the usage line.
            case "hover" when this.m_collector:
                return this.m_collector.GetComponent<Hoverable>().GetHoverText().Replace("\n", " | ");
            case "use" when this.m_collector:
                // Counting before and after the interaction gives how many Guck drops it spawned.
                int before = GuckInWorld();
                bool used = this.m_collector.GetComponent<Interactable>().Interact(this.m_player, false, false);
                int after = GuckInWorld();
                return $"{(used ? "used" : "not used")}, {after - before} Guck dropped, {after} lie in the world";
            default:
                return c_usage;
        }
    }

    /// <summary>
    /// Closes the game: the loader's object is destroyed.
    /// </summary>
    public void Quit() => UnityEngine.Object.Destroy(this.m_plugin.gameObject);

    private static int GuckInWorld() => ItemDrop.s_instances.Count(item => item.gameObject.name == "Guck(Clone)");
}
