using System.IO;
using System.Linq;
using LethalLib.Modules;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class LoadTests
{
    [Fact]
    public void Awake_BuildsTheGlobeAndRegistersItAsScrap()
    {
        SnowGlobe.SnowGlobeItem globe = null;
        string log = Mod.Logged(() => globe = Mod.Load("[Spawning]\nRarity = 30\nSpawnOnModdedMoons = false"));
        var (item, rarity, levels) = Assert.Single(Items.scrapItems);
        Assert.Equal(("Snow Globe", 30, Levels.LevelTypes.Vanilla), (item.itemName, rarity, levels));
        Assert.Same(item, globe.itemProperties);
        Assert.Contains("[Info   :Snow Globe] Snow Globe 1.0.0 loaded (rarity 30, cooldown 8s).", log);
    }

    [Theory]
    [InlineData("Rarity = 0", 1)]
    [InlineData("SpawnOnVanillaMoons = false\nSpawnOnModdedMoons = false", 0)]
    public void Awake_WithRarityZeroRegistersWithoutSpawning_WithNoMoonsRegistersNothing(string spawning, int registered)
    {
        Mod.Load("[Spawning]\n" + spawning);
        Assert.Equal(registered, Items.scrapItems.Count);
        Assert.All(Items.scrapItems, r => Assert.Equal((0, Levels.LevelTypes.None), (r.rarity, r.levels)));
    }

    [Fact]
    public void Awake_WithoutTheBundle_LogsAnErrorAndAddsNothing()
    {
        string log = null;
        Mod.Without("snowglobe", () => log = Mod.Logged(() => Mod.Load()));
        Assert.Contains("[Error  :Snow Globe] Could not load asset bundle at ", log);
        Assert.Empty(Items.scrapItems);
    }

    [Fact]
    public void Settings_AreReadBackWithinTheirRanges_AndTheFileHoldsEveryEntry()
    {
        var globe = Mod.Load("[Shaking]\nCooldownSeconds = 999\nDriftSeconds = 0\n[Chime]\nVolume = 0.25\n"
            + "MonsterHearingRange = loud\n[Spawning]\nMaxValue = 99999999999\n");
        Assert.Equal(300f, globe.useCooldown);
        string[] file = File.ReadAllLines(Mod.ConfigPath);
        foreach (string entry in new[] { "CooldownSeconds = 300", "DriftSeconds = 1", "Volume = 0.25", "MonsterHearingRange = 30", "MaxValue = 130" })
            Assert.Contains(entry, file);
        Assert.Equal(12, file.Count(l => !l.StartsWith("#") && l.Contains(" = ")));
        Assert.Contains("# Acceptable values: from 0 to 300", file);
    }

    private static Material MaterialOf(SnowGlobe.SnowGlobeItem globe, string part) =>
        globe.visual.gameObject.GetComponentsInChildren<MeshRenderer>().Single(r => r.name == part).sharedMaterial;

    [Fact]
    public void Item_HasTheTemplateMaterialsPartsAndAGroundThatRisesOverTheIsland()
    {
        var globe = Mod.Load();
        Material base_ = MaterialOf(globe, "Base"), island = MaterialOf(globe, "Island"), glass = MaterialOf(globe, "Dome");
        Assert.True(base_.IsKeywordEnabled("_MASKMAP") && base_.IsKeywordEnabled("_NORMALMAP"));
        Assert.False(island.IsKeywordEnabled("_MASKMAP") || island.IsKeywordEnabled("_NORMALMAP"));
        Assert.Equal((1f, 3000, 0.11f), (glass.GetFloat("_SurfaceType"), glass.renderQueue, glass.GetColor("_BaseColor").a));
        Assert.True(glass.IsKeywordEnabled("_SURFACE_TYPE_TRANSPARENT") && !glass.GetShaderPassEnabled("TransparentDepthPrepass"));
        Assert.Equal(ShadowCastingMode.Off, globe.visual.gameObject.GetComponentsInChildren<MeshRenderer>().Single(r => r.sharedMaterial == glass).shadowCastingMode);
        Assert.Equal((1f, 8f), (globe.chime.length, globe.musicSource.clip.length));
        Assert.Equal("Snow Globe", globe.gameObject.GetComponentInChildren<ScanNodeProperties>().headerText);
        Assert.Equal(600, Host.Flakes().Length);

        int n = (int)System.MathF.Sqrt(globe.groundHeights.Length);
        Assert.Equal(0.03f, globe.floorY, 4);
        Assert.Equal(globe.floorY, globe.groundHeights[0]);
        Assert.InRange(globe.groundHeights[n / 2 * n + n / 2], 0.04f, 0.045f);
    }

    [Fact]
    public void Item_WithoutTheMaskMap_UsesThePlainKeywordSet()
    {
        SnowGlobe.SnowGlobeItem globe = null;
        Mod.Without("snowglobe/Assets/Source/Base_MaskMap.png", () => globe = Mod.Load());
        Material base_ = MaterialOf(globe, "Base");
        Assert.False(base_.IsKeywordEnabled("_MASKMAP") || base_.IsKeywordEnabled("_NORMALMAP"));
        Assert.True(base_.IsKeywordEnabled("_NORMALMAP_TANGENT_SPACE"));
    }

    [Theory]
    [InlineData("", 60, 131)]
    [InlineData("MinValue = 100\nMaxValue = 50", 50, 101)]
    public void ScrapValue_OnAnyMoon_IsTheConfiguredBand(string spawning, int lowest, int aboveHighest)
    {
        var globe = Mod.Load("[Spawning]\n" + spawning);
        Host.Round.scrapValueMultiplier = 0.5f;
        Host.Round.SpawnScrapInLevel();
        Assert.Equal((lowest * 2, aboveHighest * 2), (globe.itemProperties.minValue, globe.itemProperties.maxValue));
    }
}
