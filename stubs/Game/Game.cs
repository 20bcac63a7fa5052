// Stand-ins for the game's classes that this plug-in calls: the round, managers, doors, enemies and surfaces.
// Only the members it calls, plain behaviour; RPCs act as the server would, with no other peers to tell.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

public enum CauseOfDeath { Unknown, Bludgeoning, Gravity, Blast, Strangulation, Suffocation, Mauling, Gunshots, Crushing, Drowning, Abandoned, Electrocution, Kicking, Burning, Stabbing, Fan, Inertia, Snipped }
public enum ScreenShakeType { Small, Big, Long, VeryStrong }

public class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public PlayerControllerB localPlayerController;
    void Awake() => Instance = this;
}

public class FootstepSurface
{
    public string surfaceTag;
    public AudioClip hitSurfaceSFX;
    public AudioClip[] jumpLandSFX;
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }
    public int collidersAndRoomMaskAndDefault;
    public PlayerControllerB[] allPlayerScripts;
    public AudioClip[] playerShoveSFX;
    public Transform playersContainer;
    public FootstepSurface[] footstepSurfaces;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() => Instance = this;
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }
    // host side: every noise made, for the enemies that hear it
    public readonly List<(Vector3 position, float range, float loudness)> noises = new List<(Vector3, float, float)>();

    void Awake() => Instance = this;

    // Breaks the trees (colliders whose name holds "tree") within the radius.
    public bool DestroyTreeAtPosition(Vector3 pos, float range = 5f)
    {
        var trees = Object.FindObjectsOfType<BoxCollider>().Where(c => c.name.ToLowerInvariant().Contains("tree") && c.DistanceTo(pos) <= range).ToArray();
        foreach (var tree in trees) Destroy(tree.gameObject);
        return trees.Length > 0;
    }

    public void BreakTreeServerRpc(Vector3 pos, int playerWhoSent) => DestroyTreeAtPosition(pos, 1.6f);

    public void PlayAudibleNoise(Vector3 noisePosition, float noiseRange = 10f, float noiseLoudness = 0.5f, int timesPlayedInSameSpot = 0, bool noiseIsInsideClosedShip = false, int noiseID = 0) =>
        noises.Add((noisePosition, noiseRange, noiseLoudness));

    public static int PlayRandomClip(AudioSource audioSource, AudioClip[] clipsArray, bool randomize = true, float oneShotVolume = 1f, int audibleNoiseID = 0, int maxIndex = 1000)
    {
        int index = Random.Range(0, clipsArray.Length);
        audioSource.PlayOneShot(clipsArray[index], oneShotVolume);
        return index;
    }
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance { get; private set; }
    public float spitOnCameraAlpha = 0.5f;
    public Material spitOnCameraMat;
    public GameObject helmetGoop;
    // host side: every camera shake asked for
    public readonly List<ScreenShakeType> shakes = new List<ScreenShakeType>();

    void Awake() => Instance = this;
    public void DisplaySpitOnHelmet() => helmetGoop.SetActive(true);
    public void ShakeCamera(ScreenShakeType shakeType) => shakes.Add(shakeType);
}

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance { get; private set; }
    public AudioClip[] waterSplashSFXSmall;
    void Awake() => Instance = this;
}

public class WalkieTalkie : MonoBehaviour
{
    public bool isBeingUsed;
    public AudioSource thisAudio;

    public static void TransmitOneShotAudio(AudioSource audioSource, AudioClip clip, float vol = 1f)
    {
        foreach (var walkie in Object.FindObjectsOfType<WalkieTalkie>())
            if (walkie.isBeingUsed) walkie.thisAudio.PlayOneShot(clip, vol);
    }
}

public class BooleanEvent : UnityEvent<bool> { }

public class AnimatedObjectTrigger : NetworkBehaviour
{
    public bool isBool, boolValue;
    public AudioClip[] secondaryAudios = new AudioClip[0];
    public Animator triggerAnimator;
    public string animationString;
    public BooleanEvent onTriggerBool = new BooleanEvent();
    public AudioSource thisAudioSource;

    public void PlayAudio(bool boolVal, bool playSecondaryAudios = false)
    {
        if (playSecondaryAudios && secondaryAudios.Length > 0) thisAudioSource.PlayOneShot(secondaryAudios[Random.Range(0, secondaryAudios.Length)]);
    }

    public void UpdateAnimServerRpc(bool setBool, bool playSecondaryAudios = false, int playerWhoTriggered = -1)
    {
        boolValue = setBool;
        triggerAnimator.SetBool(animationString, setBool);
    }
}

public class DoorLock : NetworkBehaviour
{
    public bool isLocked, isDoorOpened;
    public NavMeshObstacle navMeshObstacle;
    public DoorLock twinDoor;

    public void UnlockDoorSyncWithServer() => isLocked = false;

    public void OpenOrCloseDoor(PlayerControllerB playerWhoTriggered)
    {
        isDoorOpened = !isDoorOpened;
        navMeshObstacle.enabled = !isDoorOpened;
        var trigger = GetComponent<AnimatedObjectTrigger>();
        trigger.boolValue = isDoorOpened;
        trigger.triggerAnimator.SetBool(trigger.animationString, isDoorOpened);
    }

    // An open door has swung out of the doorway: its panel no longer blocks.
    void Update()
    {
        var panel = GetComponent<BoxCollider>();
        if (panel != null) panel.enabled = !isDoorOpened;
    }
}

public class EnemyType
{
    public bool canDie = true, canBeStunned = true;
}

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType = new EnemyType();
    public bool isEnemyDead;
    public int enemyHP = 3;
    public float stunNormalizedTimer;
    public PlayerControllerB stunnedByPlayer, inSpecialAnimationWithPlayer;

    public void HitEnemyOnLocalClient(int force = 1, Vector3 hitDirection = default, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        enemyHP -= force;
        if (enemyType.canDie && enemyHP <= 0) isEnemyDead = true;
    }

    public void SetEnemyStunned(bool setToStunned, float setToStunTime = 1f, PlayerControllerB setStunnedByPlayer = null)
    {
        stunNormalizedTimer = setToStunned ? setToStunTime : 0f;
        stunnedByPlayer = setToStunned ? setStunnedByPlayer : null;
    }
}

public class EnemyAICollisionDetect : MonoBehaviour
{
    public EnemyAI mainScript;
}

public class CrawlerAI : EnemyAI
{
    public AudioClip[] hitWallSFX;
}

public class ForestGiantAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GrabPlayerServerRpc(int playerId) => inSpecialAnimationWithPlayer = StartOfRound.Instance.allPlayerScripts[playerId];
}

public class RadMechAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GrabPlayerServerRpc(int playerId) => inSpecialAnimationWithPlayer = StartOfRound.Instance.allPlayerScripts[playerId];
}

public class QuicksandTrigger : MonoBehaviour
{
    public bool isWater;
}
