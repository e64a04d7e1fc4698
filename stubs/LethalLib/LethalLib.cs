// Small working replacement for LethalLib, the modding library: network prefabs and
// the scrap registry that the game's spawner reads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        public static GameObject CreateNetworkPrefab(string name) => new GameObject(name);
    }

    public static class Levels
    {
        [Flags]
        public enum LevelTypes { None = 0, Vanilla = 1, Modded = 2 }
    }

    public static class Items
    {
        public static readonly List<(Item item, int rarity, Levels.LevelTypes levels)> scrapItems =
            new List<(Item, int, Levels.LevelTypes)>();

        public static void RegisterScrap(Item spawnableItem, int rarity, Levels.LevelTypes levelFlags) =>
            scrapItems.Add((spawnableItem, rarity, levelFlags));
    }
}
