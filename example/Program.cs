// The start: does BepInEx's and the game's part around the mod, driven by commands
// typed one a line (see README.md).
using System;
using System.Globalization;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using SnowGlobe;
using UnityEngine;
using UnityEngine.Audio;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class Host
{
    /// <summary>
    /// Seconds per simulated frame, 0.02, so 50 calls to Step make one second of game time.
    /// </summary>
    public const float Frame = 1f / 50f;
    public static RoundManager Round;
    public static PlayerControllerB Player;
    public static SnowGlobeItem Globe;
    /// <summary>
    /// Counts of one-shots, transmissions and noises already printed. Report skips that many
    /// entries of each list, so it prints only the new ones.
    /// </summary>
    private static int _shots, _transmissions, _noises;
    /// <summary>
    /// Whether the music source was playing at the last Report, so a melody is printed once when it
    /// starts rather than on every frame.
    /// </summary>
    private static bool _melody;

    // BepInEx adds the plug-in; then the game's round, with the registered globe spawned and started.
    public static SnowGlobeItem Start()
    {
        // Destroys the game object of every component found, so a repeated Start begins from an
        // empty scene.
        foreach (var c in Object.FindObjectsOfType<Component>()) Object.Destroy(c.gameObject);
        // These static lists outlive the scene, so they are emptied here. Otherwise a second Start
        // would see the first run's registered scrap and transmissions.
        Items.scrapItems.Clear();
        WalkieTalkie.transmissions.Clear();
        // Resetting the clock and seeding Unity's random generator with a fixed value make each
        // run draw the same numbers at the same times.
        Time.time = 0f;
        Random.InitState(1);
        // The plug-in goes first because the globe is looked up below in the scrap registry, and
        // nothing else here fills that registry.
        new GameObject("BepInEx").AddComponent<SnowGlobePlugin>();
        var round = new GameObject("Round");
        Round = round.AddComponent<RoundManager>();
        round.AddComponent<StartOfRound>();
        Player = new GameObject("Player").AddComponent<PlayerControllerB>();
        round.AddComponent<GameNetworkManager>().localPlayerController = Player;
        var mixer = new AudioMixer();
        // The mixer's one group is named Master, so a FindMatchingGroups search for that name
        // finds it.
        mixer.groups.Add(new AudioMixerGroup { name = "Master" });
        round.AddComponent<SoundManager>().diageticMixer = mixer;
        // The globe is the component on the first registered scrap's spawn prefab. With nothing
        // registered it is null, and Main then stops without reading commands.
        Globe = Items.scrapItems.Count == 0 ? null : Items.scrapItems[0].item.spawnPrefab.GetComponent<SnowGlobeItem>();
        Globe?.Start();
        // The counters restart at zero to match the lists emptied above.
        _shots = _transmissions = _noises = 0;
        _melody = false;
        return Globe;
    }

    public static void Step()
    {
        // The clock moves before LateUpdate, so the globe sees the new frame's Time.time and
        // Time.deltaTime. The globe's LateUpdate is the only update that runs each frame.
        Time.deltaTime = Frame;
        Time.time += Frame;
        Globe.LateUpdate();
    }

    public static Vector3[] Flakes()
    {
        // A buffer of 1000 matches the particle system's default maxParticles, so every flake is
        // read unless that limit was raised.
        var particles = new ParticleSystem.Particle[1000];
        int n = Globe.snowSystem.GetParticles(particles, particles.Length);
        return particles.Take(n).Select(p => p.position).ToArray();
    }

    // The height field's cell nearest to a flake, in the snow's frame.
    public static float Ground(Vector3 flake)
    {
        // The height field is taken as square: 441 heights give n = 21 rows of 21 cells spanning
        // the dome's diameter.
        int n = (int)MathF.Sqrt(Globe.groundHeights.Length);
        float step = 2f * Globe.domeRadius / (n - 1);
        // For example, domeRadius 0.1 and n = 21 give step 0.01, and x = 0.034 maps to 0.134 /
        // 0.01 = 13.4, which rounds to cell 13. Coordinates beyond the dome clamp to the edge
        // cells.
        int Cell(float v) => Math.Clamp((int)MathF.Round((v + Globe.domeRadius) / step), 0, n - 1);
        // Rows run along z and columns along x.
        return Globe.groundHeights[Cell(flake.z) * n + Cell(flake.x)];
    }

    // The mean flake position relative to the dome's centre, in world axes.
    public static Vector3 MeanOffset()
    {
        Transform snow = Globe.snowSystem.transform;
        Vector3 sum = Vector3.zero;
        Vector3[] flakes = Flakes();
        // domeCenter is a point in the snow system's local frame, as the flakes are, so both are
        // moved to world space before subtracting.
        Vector3 centre = snow.TransformPoint(Globe.domeCenter);
        foreach (var f in flakes) sum += snow.TransformPoint(f) - centre;
        return sum / flakes.Length;
    }

    public static string Run(string[] w)
    {
        // Parses word i with the invariant culture, so decimals take a point. A word that is not a
        // number makes float.Parse throw.
        float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
        // An empty line gives null here and falls to the help text. So does any command whose word
        // count fails its when guard.
        switch (w.FirstOrDefault())
        {
            case "moon" when w.Length == 2:
                Round.scrapValueMultiplier = F(1);
                // The multiplier is set first, so SpawnScrapInLevel runs with it.
                Round.SpawnScrapInLevel();
                // The reply scales the item's value range by the multiplier: minValue 40 and
                // maxValue 100 with 0.5 give "value 20 to 50".
                return $"value {Globe.itemProperties.minValue * F(1):0} to {Globe.itemProperties.maxValue * F(1):0}";
            case "scrap" when w.Length is 4 or 5:
                var scrap = new GameObject("Scrap").AddComponent<GrabbableObject>();
                scrap.itemProperties = ScriptableObject.CreateInstance<Item>();
                scrap.itemProperties.isScrap = true;
                // Only a fifth word of exactly "ship" puts the scrap in the ship room.
                scrap.isInShipRoom = w.Length == 5 && w[4] == "ship";
                scrap.transform.position = new Vector3(F(1), F(2), F(3));
                return "scrap placed" + (scrap.isInShipRoom ? " in the ship room" : "");
            case "grab":
                // The holder is set before EquipItem and cleared before OnHitGround, so each call
                // runs with the holder of the new state.
                Globe.playerHeldBy = Player;
                Globe.EquipItem();
                return "grabbed";
            case "drop":
                Globe.playerHeldBy = null;
                Globe.OnHitGround();
                return "dropped";
            case "pocket":
            case "show":
                // Both words reach one call: show passes true and pocket passes false.
                Globe.EnableItemMeshes(w[0] == "show");
                return w[0] == "show" ? "meshes shown" : "meshes hidden";
            case "turn" when w.Length == 4:
                Globe.transform.rotation = Quaternion.Euler(F(1), F(2), F(3));
                return "turned";
            case "shake":
                // UseItemOnClient returns false within useCooldown seconds of the last accepted
                // use. Report then prints any sound or noise the shake made.
                bool used = Globe.UseItemOnClient();
                Report();
                return used ? "shaken" : "refused: the cooldown is not over";
            case "wait" when w.Length == 2:
                // "wait 1" runs round(1 / 0.02) = 50 frames and reports after each one, so every
                // event is stamped with its own frame's time.
                for (int i = 0; i < MathF.Round(F(1) / Frame); i++) { Step(); Report(); }
                Vector3 mean = MeanOffset();
                Vector3[] flakes = Flakes();
                // A flake counts as on the ground when it lies at most 0.004 above the height of
                // its nearest cell.
                return $"snow: mean offset ({mean.x:0.0000}, {mean.y:0.0000}, {mean.z:0.0000}) m, "
                    + $"{flakes.Count(f => f.y <= Ground(f) + 0.004f)}/{flakes.Length} on the ground, "
                    + $"renderer {(Globe.snowRenderer.enabled ? "on" : "off")}";
            default:
                return "commands: moon M | scrap X Y Z [ship] | grab | drop | pocket | show | turn X Y Z | shake | wait S";
        }
    }

    // Prints the sounds, transmissions and noises made since the last report.
    private static void Report()
    {
        string t = $"t={Time.time:0.00}s";
        // The lists only grow, so skipping the counts printed last time leaves just the new
        // entries.
        foreach (var (clip, volume) in Globe.audioSource.oneShots.Skip(_shots))
            Console.WriteLine($"{t} sound {clip.name} volume {volume:0.00} pitch {Globe.audioSource.pitch:0.00}");
        foreach (var (_, clip, volume) in WalkieTalkie.transmissions.Skip(_transmissions))
            Console.WriteLine($"{t} walkie-talkie {clip.name} volume {volume:0.00}");
        // Printed only on the change from silent to playing.
        if (Globe.musicSource.isPlaying && !_melody)
            Console.WriteLine($"{t} melody {Globe.musicSource.clip.name} volume {Globe.musicSource.volume:0.00}");
        foreach (var noise in Round.noises.Skip(_noises))
            Console.WriteLine($"{t} monster noise range {noise.range:0.#} m loudness {noise.loudness:0.00}");
        // The counters move to the ends of the lists after printing, so nothing is printed twice.
        _shots = Globe.audioSource.oneShots.Count;
        _transmissions = WalkieTalkie.transmissions.Count;
        _noises = Round.noises.Count;
        _melody = Globe.musicSource.isPlaying;
    }
}

public static class Program
{
    public static void Main()
    {
        if (Host.Start() == null) return;
        // An empty word list falls to the default case, so the command help is printed first.
        Console.WriteLine(Host.Run(new string[0]));
        string line;
        while ((line = Console.ReadLine()) != null)
            Console.WriteLine(Host.Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
    }
}
