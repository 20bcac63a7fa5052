/*
 * Builds a small test world around the plug-in and loads the plug-in through the Chainloader. The
 * constructor creates each manager with AddComponent, whose Awake sets the static Instance that
 * later code reads. It also builds the players, whose Awake builds their bodies, then a floor and
 * a ramp to move on. The round is built before the players so they can be parented under its
 * container, and GameNetworkManager is pointed at Players[0] so only that body reacts to input.
 * Tests then drive that body with Sprint and Key and step time with Frames.
 */
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Plays the host's part: builds a round the way the game would, on the stand-ins, and loads the plug-in the way
/// BepInEx does, once per process. Tests reuse it and add only what a job needs.
/// </summary>
public class Host
{
    /// <summary>
    /// Each simulated frame lasts 0.02 s, so Frames(50) steps one second.
    /// </summary>
    public const float FrameTime = 0.02f;
    /// <summary>
    /// The mask holds layers 0, 8 and 11. Box puts colliders on layer 0 by default, so the floor
    /// and ramp are hit by ground raycasts, while the players' layer 3 is left out.
    /// </summary>
    public const int GroundMask = 1 << 0 | 1 << 8 | 1 << 11;
    /// <summary>
    /// The order sets each surface's index in footstepSurfaces: a Concrete floor reads as index 0
    /// and the Snow ramp as index 5 in GetCurrentMaterialStandingOn.
    /// </summary>
    public static readonly string[] SurfaceTags = { "Concrete", "Gravel", "Metal", "Wood", "Grass", "Snow", "Rock", "Carpet", "Water" };
    /// <summary>
    /// These are static, so every Host in the process shares the same clip objects once Clips has
    /// filled them.
    /// </summary>
    static AudioClip[] dragFootClips, hitWallClips, shoveClips, splashClips;

    public NetworkManager Network;
    public StartOfRound Round;
    public RoundManager Rounds;
    public HUDManager Hud;
    public PlayerControllerB[] Players;
    public BoxCollider Floor, Ramp;

    public PlayerControllerB Local => Players[0];
    /// <summary>
    /// This looks the component up on every read and gives null while the local player has no
    /// PlayerSlide.
    /// </summary>
    public PlayerSlide Slide => Local.GetComponent<PlayerSlide>();

    public Host(int players = 1)
    {
        Engine.Reset();
        Clips();
        Network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        Network.IsServer = true;
        new GameObject("Crawler").AddComponent<CrawlerAI>().hitWallSFX = hitWallClips;
        // ManagerObject is set by the first LoadPlugin and is not cleared in the code shown. Later
        // Hosts therefore reuse the first plug-in instance and its config.
        if (Chainloader.ManagerObject == null) Chainloader.LoadPlugin(typeof(SlidingCompanyPlugin));

        Round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        Round.collidersAndRoomMaskAndDefault = GroundMask;
        Round.playerShoveSFX = shoveClips;
        Round.playersContainer = new GameObject("PlayersContainer").transform;
        Round.footstepSurfaces = System.Array.ConvertAll(SurfaceTags, tag => new FootstepSurface
        {
            surfaceTag = tag,
            hitSurfaceSFX = Clip("Hit" + tag),
            jumpLandSFX = new[] { Clip("Land" + tag) }
        });
        // This only stops the player bodies from colliding with each other. The shove raycast in
        // PlayerControllerB passes its own layer mask, so it still finds a player in front.
        Physics.IgnoreLayerCollision(PlayerControllerB.PlayersLayer, PlayerControllerB.PlayersLayer);
        Players = new PlayerControllerB[players];
        for (int i = 0; i < players; i++)
        {
            var body = new GameObject("Player" + i);
            body.transform.SetParent(Round.playersContainer);
            // Players stand 3 m apart along x, with Player1 at (3, 0, 0). Their forward shove ray
            // reaches only 0.8 m along +z, so none of them starts in another's path.
            body.transform.position = new Vector3(i * 3f, 0f, 0f);
            Players[i] = body.AddComponent<PlayerControllerB>();
            // Client ids equal the array index, which GrabPlayerServerRpc relies on when it
            // indexes allPlayerScripts by id.
            Players[i].playerClientId = Players[i].actualClientId = (ulong)i;
        }
        Round.allPlayerScripts = Players;

        Rounds = new GameObject("RoundManager").AddComponent<RoundManager>();
        Hud = new GameObject("HUDManager").AddComponent<HUDManager>();
        Hud.spitOnCameraMat = new Material("SpitOnCamera");
        Hud.spitOnCameraMat.SetColor("_BaseColor", new Color(0.3f, 0.8f, 0.2f));
        Hud.helmetGoop = new GameObject("HelmetGoop");
        Hud.helmetGoop.SetActive(false);
        new GameObject("SoundManager").AddComponent<SoundManager>().waterSplashSFXSmall = splashClips;
        // Only this player passes the local-player check in PlayerControllerB.Update, so the other
        // bodies never move by themselves.
        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = Local;

        // A flat concrete floor around the start, and a snowy ramp going down along +z off to the side.
        Floor = Box("Floor", "Concrete", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
        // Along its centre line the ramp's +z end lies near 5 - 20·sin 15° ≈ -0.2, about floor
        // level, and its -z end about 10.2 m up.
        Ramp = Box("Ramp", "Snow", new Vector3(60, 5, 0), new Vector3(10, 1, 40), Quaternion.Euler(15, 0, 0));
    }

    static void Clips()
    {
        // The first Host fills all four arrays and later ones return here.
        if (dragFootClips != null) return;
        dragFootClips = new[] { Clip("DragFoot1"), Clip("DragFoot2"), Clip("DragFoot3") };
        hitWallClips = new[] { Clip("CrawlerHitWall1"), Clip("CrawlerHitWall2") };
        shoveClips = new[] { Clip("Shove1"), Clip("Shove2") };
        splashClips = new[] { Clip("SplashSmall1"), Clip("SplashSmall2") };
    }

    /// <summary>
    /// Each clip is half a second long: 22050 samples in one channel at 44100 Hz.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 22050, 1, 44100, false);

    /// <summary>
    /// The tag chooses the footstep surface. A layer outside GroundMask hides the box from the
    /// ground raycast, and a null rotation means identity.
    /// </summary>
    public static BoxCollider Box(string name, string tag, Vector3 center, Vector3 size, Quaternion? rotation = null, int layer = 0)
    {
        var box = new GameObject(name) { tag = tag, layer = layer }.AddComponent<BoxCollider>();
        box.transform.position = center;
        box.transform.rotation = rotation ?? Quaternion.identity;
        box.size = size;
        return box;
    }

    public void Frames(int count)
    {
        // Each step passes the fixed FrameTime, so results don't depend on real time.
        for (int i = 0; i < count; i++) Engine.Frame(FrameTime);
    }

    /// <summary>
    /// Holds or lets go of forward and the sprint key.
    /// </summary>
    public static void Sprint(bool on)
    {
        // (0, 1) is straight ahead. The player sprints only while Sprint is pressed, move.y is
        // above 0 and it is not exhausted.
        InputSystem.actions.FindAction("Move").SetValue(on ? new Vector2(0, 1) : new Vector2(0, 0));
        InputSystem.actions.FindAction("Sprint").SetPressed(on);
    }

    public static void Key(Key key, bool down) => Keyboard.current[key].SetPressed(down);
}
