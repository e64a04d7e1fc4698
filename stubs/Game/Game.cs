// Stand-in for Lethal Company's own classes that the mod uses: plain holders of the
// fields it reads and sets, the item use path with its cooldown, and records of the
// noises and walkie-talkie transmissions made, for the host to read.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Audio;

public class Item : ScriptableObject
{
    public string itemName, grabAnim, useAnim, pocketAnim, throwAnim;
    public bool isScrap, twoHanded, canBeGrabbedBeforeGameStart, itemSpawnsOnGround, isConductiveMetal,
        requiresBattery, automaticallySetUsingPower, holdButtonUse, itemIsTrigger, syncGrabFunction,
        syncUseFunction, syncDiscardFunction, syncInteractLRFunction, saveItemVariable, canBeInspected,
        allowDroppingAheadOfPlayer;
    public int minValue, maxValue, floorYOffset;
    public float weight, verticalOffset;
    public Vector3 restingRotation, rotationOffset, positionOffset;
    public string[] toolTips;
    public AudioClip pocketSFX;
    public Sprite itemIcon;
    public GameObject spawnPrefab;
}

public class GrabbableObject : MonoBehaviour
{
    public Item itemProperties;
    public MeshRenderer mainObjectRenderer;
    public bool grabbable, grabbableToEnemies, isInElevator, isInShipRoom;
    public float useCooldown;
    public PlayerControllerB playerHeldBy;
    private float _lastUsed = float.NegativeInfinity;

    public virtual void Start() { }

    // The left mouse button: refused within useCooldown seconds of the last use.
    public bool UseItemOnClient(bool buttonDown = true)
    {
        if (Time.time - _lastUsed < useCooldown) return false;
        _lastUsed = Time.time;
        ItemActivate(true, buttonDown);
        return true;
    }

    public virtual void ItemActivate(bool used, bool buttonDown = true) { }
    public virtual void EquipItem() { }
    public virtual void OnHitGround() { }

    public virtual void EnableItemMeshes(bool enable)
    {
        foreach (var r in gameObject.GetComponentsInChildren<MeshRenderer>()) r.enabled = enable;
    }

    public virtual void LateUpdate() { }
}

public class RagdollGrabbableObject : GrabbableObject { }

public class ScanNodeProperties : MonoBehaviour
{
    public int maxRange, minRange, scrapValue, creatureScanID, nodeType;
    public bool requiresLineOfSight;
    public string headerText, subText;
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance;
    public float scrapValueMultiplier = 1f;
    public readonly List<(Vector3 position, float range, float loudness, bool insideClosedShip)> noises =
        new List<(Vector3, float, float, bool)>();

    private void Awake() => Instance = this;

    // The game rolls each spawned scrap's value here; mods patch it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnScrapInLevel() { }

    /// <summary>
    /// Only records the noise. The game's version also alerts enemies within the range.
    /// </summary>
    public void PlayAudibleNoise(Vector3 noisePosition, float noiseRange, float noiseLoudness,
        int timesPlayedInSameSpot, bool noiseIsInsideClosedShip, int noiseID) =>
        noises.Add((noisePosition, noiseRange, noiseLoudness, noiseIsInsideClosedShip));
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public bool hangarDoorsClosed;
    private void Awake() => Instance = this;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;
    private void Awake() => Instance = this;
}

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;
    public AudioMixer diageticMixer;
    private void Awake() => Instance = this;
}

public class WalkieTalkie : GrabbableObject
{
    public static readonly List<(AudioSource source, AudioClip clip, float volume)> transmissions =
        new List<(AudioSource, AudioClip, float)>();

    public static void TransmitOneShotAudio(AudioSource source, AudioClip clip, float volume) =>
        transmissions.Add((source, clip, volume));
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public float timeSinceMakingLoudNoise;
    }
}
