using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
    [Fact]
    public void Shake_ChimesTransmitsMakesNoiseAndBobs_ThenWaitsForTheCooldown()
    {
        var globe = Mod.Load("[Chime]\nVolume = 0.5\nMonsterHearingRange = 20\nMonsterHearingLoudness = 0.7");
        Host.Run(new[] { "grab" });
        Host.Player.timeSinceMakingLoudNoise = 9f;
        Assert.True(globe.UseItemOnClient());
        var (chime, volume) = Assert.Single(globe.audioSource.oneShots);
        Assert.Equal(("ShakeGlobeSound", 0.5f, "Master"), (chime.name, volume, globe.audioSource.outputAudioMixerGroup.name));
        Assert.InRange(globe.audioSource.pitch, 0.97f, 1.03f);
        var transmission = Assert.Single(WalkieTalkie.transmissions);
        Assert.Equal((chime, 0.5f), (transmission.clip, transmission.volume));
        var noise = Assert.Single(Host.Round.noises);
        Assert.Equal((20f, 0.7f), (noise.range, noise.loudness));
        Assert.Equal(0f, Host.Player.timeSinceMakingLoudNoise);

        Host.Step();
        Assert.NotEqual(Vector3.zero, globe.visual.localPosition);
        Mod.Run(0.75f);
        Assert.Equal((Vector3.zero, Quaternion.identity), (globe.visual.localPosition, globe.visual.localRotation));

        Assert.False(globe.UseItemOnClient());
        Assert.Single(globe.audioSource.oneShots);
    }

    [Theory]
    [InlineData("", false, 0, 0, false)]
    [InlineData("Volume = 0", true, 0, 1, true)]
    [InlineData("MonsterHearingRange = 0", true, 1, 0, false)]
    [InlineData("MonsterHearingLoudness = 0.5", true, 1, 1, false)]
    public void Shake_NeedsAPlayer_AndVolumeRangeAndLoudnessGateTheChimeAndNoise(string chime, bool player, int chimes, int noises, bool loudReset)
    {
        var globe = Mod.Load("[Chime]\n" + chime);
        if (!player) GameNetworkManager.Instance.localPlayerController = null;
        Host.Run(new[] { "grab" });
        Host.Player.timeSinceMakingLoudNoise = 9f;
        globe.UseItemOnClient();
        Assert.Equal((chimes, noises), (globe.audioSource.oneShots.Count, Host.Round.noises.Count));
        Assert.Equal(loudReset, Host.Player.timeSinceMakingLoudNoise == 0f);
    }

    [Fact]
    public void MusicBox_StartsAfterTheChime_AndPulsesNoiseOnlyWhilePlaying()
    {
        var globe = Mod.Load("[Chime]\nMusicBoxVolume = 0.4");
        globe.UseItemOnClient();
        Mod.Run(1.2f);
        Assert.False(globe.musicSource.isPlaying);
        Mod.Run(0.1f);
        Assert.True(globe.musicSource.isPlaying);
        Assert.Equal(0.4f, globe.musicSource.volume);
        Mod.Run(8f);
        Assert.False(globe.musicSource.isPlaying);
        Mod.Run(5f);
        Assert.Equal(1 + 3, Host.Round.noises.Count); // the chime, then pulses at 1.25, 4.25 and 7.25 s
    }

    [Theory]
    [InlineData("MusicBoxVolume = 0", false)]
    [InlineData("MusicBoxAttractsMonsters = false", true)]
    public void MusicBox_OffAtVolumeZero_SilentToMonstersWhenSetSo(string chime, bool plays)
    {
        var globe = Mod.Load("[Chime]\n" + chime);
        globe.UseItemOnClient();
        Mod.Run(2f);
        Assert.Equal(plays, globe.musicSource.isPlaying);
        Assert.Single(Host.Round.noises);
    }

    [Fact]
    public void Drift_MovesTheSnowTowardTheNearestScrap()
    {
        var globe = Mod.Load();
        Host.Run(new[] { "scrap", "0", "0", "1" });
        globe.UseItemOnClient();
        Mod.Run(5f);
        Assert.True(Host.MeanOffset().z > 0.02f, Host.MeanOffset().ToString());
    }

    [Theory]
    [InlineData("ship")]
    [InlineData("elevator")]
    [InlineData("body")]
    public void Drift_PassesOverScrapInTheShipOrElevatorAndBodies(string where)
    {
        var globe = Mod.Load();
        Host.Run(new[] { "scrap", "0", "0", "5" });
        var go = new GameObject("Near");
        GrabbableObject near = where == "body" ? go.AddComponent<RagdollGrabbableObject>() : go.AddComponent<GrabbableObject>();
        near.itemProperties = ScriptableObject.CreateInstance<Item>();
        near.itemProperties.isScrap = true;
        (near.isInShipRoom, near.isInElevator) = (where == "ship", where == "elevator");
        near.transform.position = new Vector3(0f, 0f, -1f);
        globe.UseItemOnClient();
        Mod.Run(5f);
        Assert.True(Host.MeanOffset().z > 0.02f, Host.MeanOffset().ToString());
    }

    [Fact]
    public void Drift_WithNoScrap_OnlyStirsTheSnow()
    {
        var globe = Mod.Load();
        globe.UseItemOnClient();
        Mod.Run(1f);
        Assert.True(Host.Flakes().Count(f => f.y > Host.Ground(f) + 0.004f) > 300);
        Vector3 mean = Host.MeanOffset();
        Assert.True(new Vector3(mean.x, 0f, mean.z).magnitude < 0.005f, mean.ToString());
    }

    [Fact]
    public void Snow_StaysInsideTheGlassAndOnTheGround()
    {
        var globe = Mod.Load();
        Host.Run(new[] { "scrap", "1", "0", "0" });
        globe.UseItemOnClient();
        for (int i = 0; i < 40; i++)
        {
            Mod.Run(0.2f);
            Assert.All(Host.Flakes(), f => Assert.True(
                (f - globe.domeCenter).magnitude <= globe.domeRadius - 0.006f + 1e-5f && f.y >= Host.Ground(f), f.ToString()));
        }
    }

    [Fact]
    public void Snow_SettledStaysPut_UntilTurnedUpsideDownWhenItGathersAtTheTop()
    {
        var globe = Mod.Load();
        Mod.Run(3f);
        Vector3[] rest = Host.Flakes();
        Mod.Run(2f);
        Assert.Equal(rest, Host.Flakes());
        Host.Run(new[] { "turn", "180", "0", "0" });
        Mod.Run(4f);
        Assert.All(Host.Flakes(), f => Assert.True(f.y > globe.domeCenter.y, f.ToString()));
    }

    [Theory]
    [InlineData("grab")]
    [InlineData("drop")]
    public void Snow_IsStirredByGrabAndDrop(string command)
    {
        Mod.Load();
        Mod.Run(3f);
        Host.Run(new[] { command });
        Mod.Run(0.2f);
        Assert.True(Host.Flakes().Count(f => f.y > Host.Ground(f) + 0.004f) > 300);
    }

    [Fact]
    public void Snow_IsHiddenWithTheItemsMeshes()
    {
        var globe = Mod.Load();
        globe.EnableItemMeshes(false);
        Assert.False(globe.snowRenderer.enabled);
        Assert.All(globe.gameObject.GetComponentsInChildren<MeshRenderer>(), r => Assert.False(r.enabled));
        globe.EnableItemMeshes(true);
        Assert.True(globe.snowRenderer.enabled);
    }

    [Fact]
    public void Snow_IsIdleBeyondFiftyMetresFromThePlayer()
    {
        var globe = Mod.Load();
        Host.Player.transform.position = new Vector3(51f, 0f, 0f);
        globe.UseItemOnClient();
        Vector3[] before = Host.Flakes();
        Mod.Run(1f);
        Assert.Equal(before, Host.Flakes());
        Host.Player.transform.position = new Vector3(49f, 0f, 0f);
        Mod.Run(0.2f);
        Assert.NotEqual(before, Host.Flakes());
    }
}
