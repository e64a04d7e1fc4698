/*
 * Loads the snow globe at plugin start and makes it spawnable scrap. Awake binds the config into
 * Settings, loads the "snowglobe" asset bundle beside the plugin DLL, builds the Item through
 * SnowGlobePrefab.CreateItem, registers it with LethalLib and then applies the Harmony patches. If
 * the bundle is missing, Awake ends early, so GlobeItem stays null and nothing is patched.
 * Settings are static and must be bound before any snow globe reads them. The prefix in Patches
 * rewrites the item's value band before every scrap spawn, scaled by that moon's multiplier.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using LethalLib.Modules;
using UnityEngine;

namespace SnowGlobe
{
    // Client-side plugin. Dependency: LethalLib (for scrap registration).
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("evaisa.lethallib")]
    public class SnowGlobePlugin : BaseUnityPlugin
    {
        public const string Guid = "CyveDex.SnowGlobe";
        public const string Name = "Snow Globe";
        public const string Version = "1.0.0";

        internal static ManualLogSource Log;
        internal static Item GlobeItem;

        private void Awake()
        {
            // Assigned first because Materials and SnowGlobeItem log through this static field.
            Log = Logger;
            // Binding before CreateItem means later reads of Settings entries, such as the
            // cooldown in SnowGlobeItem.Start, find them set.
            Settings.Bind(Config);

            // AssetBundle loaded directly from the plugin folder.
            string bundlePath = Path.Combine(Path.GetDirectoryName(Info.Location), "snowglobe");
            AssetBundle bundle = AssetBundle.LoadFromFile(bundlePath);
            if (bundle == null)
            {
                Log.LogError($"Could not load asset bundle at {bundlePath}. The snow globe will not be added.");
                return;
            }

            GlobeItem = SnowGlobePrefab.CreateItem(bundle);

            // rarity 0 = no spawning (the item stays registered so existing saves still resolve it).
            if (Settings.SpawnRarity.Value > 0)
            {
                // Starts empty and ORs in each enabled moon group; with both toggles off,
                // RegisterScrap is not called at all.
                Levels.LevelTypes levels = Levels.LevelTypes.None;
                if (Settings.SpawnOnVanillaMoons.Value) levels |= Levels.LevelTypes.Vanilla;
                if (Settings.SpawnOnModdedMoons.Value)  levels |= Levels.LevelTypes.Modded;
                if (levels != Levels.LevelTypes.None)
                    Items.RegisterScrap(GlobeItem, Settings.SpawnRarity.Value, levels);
            }
            else
            {
                // Rarity 0 still registers the item, but with no level types, so the game knows it
                // without placing it.
                Items.RegisterScrap(GlobeItem, 0, Levels.LevelTypes.None);                // no spawning
            }

            // Only the patches declared in Patches are applied, and only after the item exists,
            // since the prefix reads GlobeItem.
            new Harmony(Guid).PatchAll(typeof(Patches));
            Log.LogInfo($"{Name} {Version} loaded (rarity {Settings.SpawnRarity.Value}, cooldown {Settings.ShakeCooldown.Value}s).");
        }
    }

    /// <summary>
    /// Holds the config entries as statics; they are null until Bind runs, and the item reads
    /// .Value each time it uses one.
    /// </summary>
    internal static class Settings
    {
        internal static ConfigEntry<float> ShakeCooldown;
        internal static ConfigEntry<float> DriftSeconds;
        internal static ConfigEntry<float> ChimeVolume;
        internal static ConfigEntry<float> ChimeNoiseRange;
        internal static ConfigEntry<float> ChimeNoiseLoudness;
        internal static ConfigEntry<float> MelodyVolume;
        internal static ConfigEntry<bool>  MelodyAttractsMonsters;
        internal static ConfigEntry<int>   SpawnRarity;
        internal static ConfigEntry<int>   MinScrapValue;
        internal static ConfigEntry<int>   MaxScrapValue;
        internal static ConfigEntry<bool>  SpawnOnVanillaMoons;
        internal static ConfigEntry<bool>  SpawnOnModdedMoons;

        internal static void Bind(ConfigFile c)
        {
            // The AcceptableValueRange bounds clamp the values BepInEx reads from the config file.
            ShakeCooldown = c.Bind("Shaking", "CooldownSeconds", 8f,
                new ConfigDescription("Seconds you must wait between shakes of the snow globe. Set to 0 for no cooldown.", new AcceptableValueRange<float>(0f, 300f)));
            // The item also floors this at 0.5 s when a shake starts.
            DriftSeconds = c.Bind("Shaking", "DriftSeconds", 5f,
                new ConfigDescription("How long, in seconds, the snow drifts toward the nearest scrap after a shake.", new AcceptableValueRange<float>(1f, 30f)));
            ChimeVolume = c.Bind("Chime", "Volume", 1f,
                new ConfigDescription("Volume of the chime (1 = full).", new AcceptableValueRange<float>(0f, 1f)));
            // A value of 0 makes both the shake and the melody pulses skip PlayAudibleNoise
            // entirely.
            ChimeNoiseRange = c.Bind("Chime", "MonsterHearingRange", 30f,
                new ConfigDescription("How far away (in meters) monsters can hear the chime. Set to 0 to make the chime silent to monsters.", new AcceptableValueRange<float>(0f, 150f)));
            ChimeNoiseLoudness = c.Bind("Chime", "MonsterHearingLoudness", 0.8f,
                new ConfigDescription("How loud monsters perceive the chime (0 - 1). Higher values also get through the closed ship doors.", new AcceptableValueRange<float>(0f, 1f)));
            // A value of 0 also keeps Shake from scheduling the melody.
            MelodyVolume = c.Bind("Chime", "MusicBoxVolume", 0.15f,
                new ConfigDescription("Volume of the music box melody that plays after a shake. 0 disables the melody.", new AcceptableValueRange<float>(0f, 1f)));
            MelodyAttractsMonsters = c.Bind("Chime", "MusicBoxAttractsMonsters", true,
                "While the melody plays, monsters in MonsterHearingRange keep hearing it (a pulse every few seconds).");
            SpawnRarity = c.Bind("Spawning", "Rarity", 12,
                new ConfigDescription("How common the snow globe is as scrap (relative spawn weight, like other scrap items). 0 disables spawning. Needs a game restart.",
                    new AcceptableValueRange<int>(0, 200)));
            // Min and max may be entered the wrong way round; ApplyScrapValues orders them before
            // use.
            MinScrapValue = c.Bind("Spawning", "MinValue", 60,
                new ConfigDescription("Lowest scrap value it can spawn with, as shown in game when scanned.", new AcceptableValueRange<int>(1, 2000)));
            MaxScrapValue = c.Bind("Spawning", "MaxValue", 130,
                new ConfigDescription("Highest scrap value it can spawn with, as shown in game when scanned.", new AcceptableValueRange<int>(1, 2000)));
            SpawnOnVanillaMoons = c.Bind("Spawning", "SpawnOnVanillaMoons", true, "Spawn as scrap on the vanilla moons. Needs a game restart.");
            SpawnOnModdedMoons  = c.Bind("Spawning", "SpawnOnModdedMoons", true, "Spawn as scrap on modded moons. Needs a game restart.");
        }
    }

    [HarmonyPatch]
    internal static class Patches
    {
        // The snow globe chooses its value when scrap is spawned, using the configured
        // value band and this moon's scrap-value multiplier.
        [HarmonyPatch(typeof(RoundManager), nameof(RoundManager.SpawnScrapInLevel))]
        [HarmonyPrefix]
        private static void ApplyScrapValues(RoundManager __instance)
        {
            var item = SnowGlobePlugin.GlobeItem;
            if (item == null) return;
            // Floored at 0.01 so a zero or negative multiplier never divides by zero or flips the
            // sign.
            float mult = Mathf.Max(0.01f, __instance.scrapValueMultiplier);
            int lo = Mathf.Min(Settings.MinScrapValue.Value, Settings.MaxScrapValue.Value);
            int hi = Mathf.Max(Settings.MinScrapValue.Value, Settings.MaxScrapValue.Value);
            // Example: a band of 60-130 on a moon with multiplier 0.5 gives minValue 120 and
            // maxValue RoundToInt(131 / 0.5) = 262. Both ends are divided by the multiplier, so
            // scaling by it brings them back near the configured band.
            item.minValue = Mathf.Max(1, Mathf.RoundToInt(lo / mult));
            // maxValue is kept at least one above minValue, so the two never meet even when
            // rounding collapses a narrow band.
            item.maxValue = Mathf.Max(item.minValue + 1, Mathf.RoundToInt((hi + 1) / mult));
        }
    }
}
