/*
 * Gives each player a momentum slide. For the local player, Update reads slide, jump and brake
 * input, starts and ends slides, and integrates a horizontal velocity from slope gravity,
 * friction, steering and mouse drift before moving the character controller. Along the way it
 * opens or bashes doors, breaks trees, bounces off or stops at walls, and hits players and
 * enemies. For remote players Update only estimates velocity from position change and infers
 * sliding from crouching at speed. LateUpdate then drives audio, a bump spring, mud splashes, a
 * blended body pose, camera shake and field of view, and dust, all from fields Update leaves
 * behind. Knockbacks and stuns reach other machines as named messages relayed by the server.
 */
using System;
using System.Collections.Generic;
using CSync.Extensions;
using CSync.Lib;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Unity.Netcode;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// The high execution order runs this component's Update and LateUpdate after scripts with lower
/// order values, so the pose, camera and field of view written in LateUpdate land on top of what
/// those scripts set that frame.
/// </summary>
[DefaultExecutionOrder(30000)]
public class PlayerSlide : MonoBehaviour
{
    /// <summary>
    /// Shared clip pools: the foot-drag clips play for grit, bounces and large bumps, and the bash
    /// clips play when a locked door is forced open.
    /// </summary>
    public static AudioClip[] dragFootSFX;
    public static AudioClip[] doorBashSFX;
    /// <summary>
    /// SlideStarted is raised at the end of StartSlide and SlideEnded at the end of EndSlide, each
    /// with this component's player; the sliding flag that Update infers for remote players never
    /// raises either event.
    /// </summary>
    public static event Action<PlayerControllerB> SlideStarted;
    public static event Action<PlayerControllerB> SlideEnded;

    /// <summary>
    /// Indexed by (int)currentSurface in EmitDust to scale how much dust each metre of sliding
    /// kicks up; a zero entry means no dust at all on that surface.
    /// </summary>
    private static float[] dustDensity = { 0.9f, 1.3f, 1.7f, 0f, 0.35f, 2.2f, 0.2f, 0.3f, 1f, 0.9f, 0f };
    /// <summary>
    /// SurfaceWord checks these groups in order and takes the first with any word contained in the
    /// lowercased name. Order matters: "muddy_grass" hits the grass group before the water group
    /// that holds "mud".
    /// </summary>
    static string[][] surfaceWords = {
        new[] { "metal", "catwalk", "alumin", "steel", "grate" },
        new[] { "wood", "plank" },
        new[] { "snow", "ice" },
        new[] { "rock" },
        new[] { "gravel", "stone" },
        new[] { "grass", "leaf", "foliage" },
        new[] { "carpet", "rug", "fabric" },
        new[] { "water", "puddle", "mud", "wet" },
        new[] { "dirt", "sand", "soil", "ground", "terrain" },
        new[] { "concrete", "brick" }
    };
    /// <summary>
    /// Parallel to surfaceWords by index: the group number SurfaceWord returns picks the surface
    /// here, and CheckGround falls back to Concrete when no group matches.
    /// </summary>
    static SlideSurface[] surfaceOfWords = {
        SlideSurface.Metal, SlideSurface.Wood, SlideSurface.Snow, SlideSurface.Rock, SlideSurface.Gravel,
        SlideSurface.Grass, SlideSurface.Carpet, SlideSurface.Water, SlideSurface.Dirt, SlideSurface.Concrete
    };

    /// <summary>
    /// Index of the last start clip played, so SlideEffects can avoid playing the same one twice in
    /// a row; -1 before the first slide.
    /// </summary>
    int previousStartClip = -1;
    /// <summary>
    /// Ground normal eased over frames for the body tilt; AnimateBody resets it to straight up
    /// whenever the slide pose has fully faded.
    /// </summary>
    Vector3 smoothedGroundNormal = Vector3.up;

    /// <summary>
    /// These times start far in the past so window checks such as Time.time - lastSlideStartTime
    /// &gt;= Cooldown pass from the first frame, and Time.time &lt; forcedEndTime stays false until
    /// something sets it.
    /// </summary>
    float timeInQuicksand = -100f;
    float lastMudSplashTime = -100f;
    float muddyEndTime = -100f;
    float lastSprintTime = -10f;
    float lastSlideStartTime = -100f;
    float forcedEndTime = -100f;
    float passingDoorTime = -100f;
    /// <summary>
    /// Surface grip multipliers from Grip, where 1 means no surface effect. Friction and slope grip
    /// are eased toward the current surface while sliding on ground; entry grip is read only when a
    /// slide starts.
    /// </summary>
    float gripFriction = 1f, gripSlope = 1f, gripEntry = 1f;
    /// <summary>
    /// Blend weight from previousClip (0) to currentClip (1), advanced in AnimateBody over 0.15 s.
    /// </summary>
    float crossfade = 1f;
    /// <summary>
    /// Eased toward the per-surface roughness setting; it scales random bumps, body shake and
    /// camera shake.
    /// </summary>
    float roughness = 0.6f;
    /// <summary>
    /// Maps the Unity instance ID of each player or enemy hit to the Time.time of that hit, so the
    /// same target can't be hit again within HitCooldown.
    /// </summary>
    Dictionary<int, float> hitCooldowns = new();

    PlayerControllerB player;
    /// <summary>
    /// Recomputed at the top of every Update; StartSliding, StopSliding and OnDisable rely on the
    /// value from the latest Update.
    /// </summary>
    bool localPlayer;

    /// <summary>
    /// For the local player sliding means the slide simulation is running; for a remote player it
    /// is only inferred from crouching at speed.
    /// </summary>
    public bool sliding, isForced;
    /// <summary>
    /// True only when this component itself set disableMoveInput, so EndSlide gives back control it
    /// took and leaves other input locks alone.
    /// </summary>
    bool moveInputLocked;
    /// <summary>
    /// slideKeyWaiting keeps a slide press alive while the key stays held, so a slide can start
    /// once sprinting and ground conditions allow. slideHeld marks a Hold-mode slide that ends when
    /// the key is released.
    /// </summary>
    bool slideKeyWaiting, slideHeld;
    bool wasInQuicksand, slipped, lastSlideEndedWithJump, lastSlideHitWall, wasSliding;
    /// <summary>
    /// Horizontal slide velocity. For remote players it is instead a smoothed estimate from
    /// position change, which LateUpdate effects read either way.
    /// </summary>
    public Vector3 velocity;
    int groundMask;
    /// <summary>
    /// Shared by several raycasts: the forced-ground check and the slide step in Update and
    /// CheckGround all overwrite it, so a reader only sees the latest cast.
    /// </summary>
    RaycastHit groundHit;
    Vector3 lastPosition;
    /// <summary>
    /// measuredVelocity is the smoothed position-delta velocity used to start trips; forcedPush is
    /// the horizontal acceleration added while a forced slide lasts.
    /// </summary>
    Vector3 measuredVelocity, forcedPush;
    /// <summary>
    /// lastTravel keeps the last clearly moving slide velocity so the body and ground rays keep a
    /// direction after the slide slows or ends; groundPivot is the ground point the body tilts
    /// around.
    /// </summary>
    Vector3 lastTravel, groundPivot;
    float mudVisorEndTime;
    float slipSeed, slideTime, airTime, standUpEndTime, sprintSpeedSeen, mouseSpeed;
    float savedJumpForce, jumpBoostEndTime, forcedMinSpeed;

    /// <summary>
    /// Static, so one cached door list is shared by every player's component and refreshed at most
    /// every 5 s when a wall hit needs it.
    /// </summary>
    static DoorLock[] allDoors;
    static float timeAtFindingDoors = -100;

    // body animation
    Transform[] bones, dustBones;
    /// <summary>
    /// Per-bone rotation buffers parallel to bones: the animator's pose before sampling, and the
    /// outgoing clip's pose during a crossfade.
    /// </summary>
    Quaternion[] animatorRotations, previousClipRotations;
    GameObject rig;
    Transform spine, lowerSpine, head;
    AnimationClip currentClip, previousClip, heldClip;
    float clipTime, previousClipTime, heldClipTime;
    float bodyWeight;
    /// <summary>
    /// cameraDirty means the camera's clean local pose has been captured and is being shaken
    /// around; armsHidden means this component turned the first-person arms off.
    /// </summary>
    bool cameraDirty, cameraEffectsReady, armsHidden;
    Vector3 cameraCleanPosition;
    Quaternion cameraCleanRotation;

    // effects
    AudioSource slideSFXAudio, slideStartAudio, slideLoopAudio, slideLoopFastAudio;
    AudioLowPassFilter slideLoopFilter, slideLoopFastFilter;
    float distanceSlid, shakeFade, shakeAmount, rumble, rumble2, undulation, bump, bumpVelocity, shakeSeed;
    float gritTimer, noiseTimer;
    float fovBoost, speedEffect;
    float[] dustAccumulated, bitsAccumulated;
    bool touchingGround, effectsWereActive, dustLandingBurst;
    Color goopColor;
    SlideSurface currentSurface;
    DoorLock passingDoor;

    /// <summary>
    /// shakeSeed offsets the Perlin noise so each player's rumble differs.
    /// </summary>
    void Awake()
    {
        player = GetComponent<PlayerControllerB>();
        lastPosition = transform.position;
        shakeSeed = Random.value * 100f;
    }

    void Start()
    {
        // The mask used by every slide raycast except the forced-ground check, which tests all
        // layers.
        groundMask = StartOfRound.Instance.collidersAndRoomMaskAndDefault;
        // discard stale Slide Loop Audio children left over from a reload; we rebuild them below
        foreach (Transform child in transform)
        {
            if (child.name.StartsWith("SlideLoopAudio") || child.name.StartsWith("SlideLoopFastAudio")) Destroy(child.gameObject);
        }
        // The two one-shot sources sit on the player itself; the loops get their own child objects
        // because an AudioLowPassFilter filters the audio on the GameObject it sits on, so only
        // the loops are low-passed.
        slideSFXAudio = CreateAudioSource(gameObject);
        slideStartAudio = CreateAudioSource(gameObject);
        slideLoopAudio = CreateAudioSource(new GameObject("SlideLoopAudio"));
        slideLoopFilter = slideLoopAudio.gameObject.AddComponent<AudioLowPassFilter>();
        slideLoopFastAudio = CreateAudioSource(new GameObject("SlideLoopFastAudio"));
        slideLoopFastFilter = slideLoopFastAudio.gameObject.AddComponent<AudioLowPassFilter>();
        slideLoopAudio.loop = slideLoopFastAudio.loop = true;

        // Collects non-null bones so bones and both rotation buffers stay index-aligned. The bones
        // named in dustBoneNames also feed the dust arrays, and the spine, lower spine and head
        // are kept for posing. A bone named "spine" must exist, since its parent becomes the rig
        // that clips are sampled on.
        var bonesList = new List<Transform>();
        var dustBonesList = new List<Transform>();
        foreach (var bone in player.thisPlayerModel.bones)
        {
            if (bone == null) continue;
            bonesList.Add(bone);
            if (Array.IndexOf(dustBoneNames, bone.name) >= 0) dustBonesList.Add(bone);
            switch (bone.name)
            {
                case "spine": spine = bone; break;
                case "spine.001": lowerSpine = bone; break;
                case "spine.004": head = bone; break;
            }
        }
        bones = bonesList.ToArray();
        dustBones = dustBonesList.ToArray();
        animatorRotations = new Quaternion[bones.Length];
        previousClipRotations = new Quaternion[bones.Length];
        dustAccumulated = new float[dustBones.Length];
        bitsAccumulated = new float[dustBones.Length];
        rig = spine.parent.gameObject;
    }

    /// <summary>
    /// Builds a slide audio source that copies the mixer group and 3D falloff of the player's
    /// movement audio, so slide sounds carry like footsteps; Doppler is off. Any GameObject other
    /// than this one is parented to the player first.
    /// </summary>
    AudioSource CreateAudioSource(GameObject onObject)
    {
        if (onObject != gameObject) onObject.transform.SetParent(transform, false);
        var source = onObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.outputAudioMixerGroup = player.movementAudio.outputAudioMixerGroup;
        source.spatialBlend = player.movementAudio.spatialBlend;
        source.rolloffMode = player.movementAudio.rolloffMode;
        source.minDistance = player.movementAudio.minDistance;
        source.maxDistance = player.movementAudio.maxDistance;
        source.SetCustomCurve(AudioSourceCurveType.CustomRolloff, player.movementAudio.GetCustomCurve(AudioSourceCurveType.CustomRolloff));
        source.dopplerLevel = 0f;
        return source;
    }

    /// <summary>
    /// Key.None marks an unbound key and short-circuits before the keyboard is indexed.
    /// </summary>
    static bool KeyPressed(Key key) => key != Key.None && Keyboard.current[key].wasPressedThisFrame;
    static bool KeyHeld(Key key) => key != Key.None && Keyboard.current[key].isPressed;

    /// <summary>
    /// Blends from no effect (1) to the surface's configured value by SurfaceEffect. Example:
    /// surface value 0.6 with SurfaceEffect 0.5 gives 0.8; with SurfaceEffect 0 every surface gives
    /// 1.
    /// </summary>
    float Grip(SyncedEntry<float>[] surfaceValues) => Mathf.Lerp(1f, surfaceValues[(int)currentSurface].Value, SlideConfig.SurfaceEffect.Value);

    /// <summary>
    /// Uses the fastest sprint speed seen once it exceeds 3, capped by MaxSprintSpeed, otherwise
    /// the configured default. Example: seen 7 with max 6 gives 6; seen 0 gives the default.
    /// </summary>
    float RunSpeed() => sprintSpeedSeen > 3f ? Mathf.Min(sprintSpeedSeen, SlideConfig.MaxSprintSpeed.Value) : SlideConfig.DefaultSprintSpeed.Value;

    public float GetSlideSpeed() => sliding ? velocity.magnitude : 0;

    /// <summary>
    /// Starts a slide on request for the local player only, returning false when not local, already
    /// sliding or blocked. A near-zero request falls back to the controller's horizontal velocity.
    /// Anything under 2 m/s keeps its direction (or faces forward) at max(2, ForceSlideMinSpeed).
    /// It counts as tripped, so no entry boost or stamina cost applies.
    /// </summary>
    public bool StartSliding(Vector3 startVelocity = default)
    {
        if (!localPlayer || sliding || !CanContinueSlide()) return false;
        startVelocity.y = 0;
        if (startVelocity.sqrMagnitude < 0.01f) startVelocity = new Vector3(player.thisController.velocity.x, 0, player.thisController.velocity.z);
        if (startVelocity.magnitude < 2f) startVelocity = (startVelocity.sqrMagnitude > 0.01f ? startVelocity.normalized : transform.forward) * Mathf.Max(2f, SlideConfig.ForceSlideMinSpeed.Value);
        StartSlide(startVelocity, true, false);
        return true;
    }

    /// <summary>
    /// Only extends the forced window and never shortens it, while the latest call replaces the
    /// minimum speed and push; the vertical part of the push is dropped. Update starts the slide on
    /// a later frame once the player is grounded.
    /// </summary>
    public void ForceSlide(float seconds, float minSpeed = 4f, Vector3 push = default)
    {
        forcedEndTime = Mathf.Max(forcedEndTime, Time.time + seconds);
        forcedMinSpeed = minSpeed;
        forcedPush = new Vector3(push.x, 0, push.z);
    }

    /// <summary>
    /// Clears the forced window and push first so the next Update doesn't restart the slide at
    /// once.
    /// </summary>
    public void StopSliding()
    {
        forcedEndTime = -100f;
        forcedPush = Vector3.zero;
        if (localPlayer && sliding) EndSlide(false);
    }

    /// <summary>
    /// Every state in which the player can't slide; a false result ends a slide even on forced
    /// ground.
    /// </summary>
    bool CanContinueSlide()
    {
        return !player.isPlayerDead && player.isPlayerControlled && !player.isClimbingLadder &&
               !player.inTerminalMenu && !player.isTypingChat && !player.inSpecialInteractAnimation &&
               !player.quickMenuManager.isMenuOpen;
    }

    void Update()
    {
        // Recomputed every frame, so a player that stops being the local controlled one drops to
        // the remote branch below.
        localPlayer = player.isPlayerControlled && player == GameNetworkManager.Instance.localPlayerController;

        if (!localPlayer)
        {
            // A slide begun while this was the local player still holds the movement lock, so it
            // is ended here to give input back.
            if (moveInputLocked) EndSlide(false);
            // Eases toward position change per second at a rate of 10 per second, then flattens
            // it; remote sliding is inferred from crouching above OtherPlayerSlideSpeed.
            velocity = Vector3.Lerp(velocity, (transform.position - lastPosition) / Time.deltaTime, Time.deltaTime * 10);
            velocity.y = 0;
            lastPosition = transform.position;
            sliding = player.isPlayerControlled && !player.isPlayerDead && player.isCrouching &&
                      velocity.magnitude > SlideConfig.OtherPlayerSlideSpeed.Value;
            return;
        }

        // The test-slopes key works only on the server and not while typing, at the terminal or in
        // the quick menu; the rest of the frame is skipped.
        if (!(player.isTypingChat || player.inTerminalMenu || player.quickMenuManager.isMenuOpen) && player.IsServer && KeyPressed(SlidingCompanyPlugin.TestSlopesKey.Value))
        {
            GoToTestSlopes();
            return;
        }

        // A crouch press from a gamepad counts as a slide press, while a keyboard crouch press
        // only serves to cancel a running slide below.
        var crouchAction = InputSystem.actions.FindAction("Crouch");
        bool wasPressedCrouch = crouchAction.WasPressedThisFrame();
        bool wasPressedJump = InputSystem.actions.FindAction("Jump").WasPressedThisFrame();
        Key defaultKey = SlidingCompanyPlugin.DefaultSlideKey.Value;
        Key additionalKey = SlidingCompanyPlugin.AdditionalSlideKey.Value ? SlidingCompanyPlugin.AdditionalSlideKeyBind.Value : Key.None;
        bool keyPressed = KeyPressed(defaultKey) || KeyPressed(additionalKey) ||
                          wasPressedCrouch && crouchAction.activeControl?.device is Gamepad;
        bool keyHeld = KeyHeld(defaultKey) || KeyHeld(additionalKey);
        // A press arms the wait and holding the key keeps it armed until a slide starts; it is
        // always false while sliding.
        slideKeyWaiting = !sliding && (keyPressed || (slideKeyWaiting && keyHeld));

        // stay slippery for a while after a mud splash
        if (!sliding && Time.time < muddyEndTime) player.slipperyFloor = Mathf.Max(player.slipperyFloor, SlideConfig.MudSlipperiness.Value);

        // Frames that move faster than 50 m/s (2500 is 50 squared), such as teleports, are left
        // out of the smoothed measure.
        Vector3 measured = (transform.position - lastPosition) / Time.deltaTime;
        lastPosition = transform.position;
        if (measured.sqrMagnitude < 2500f) measuredVelocity = Vector3.Lerp(measuredVelocity, measured, Time.deltaTime * 15f);

        // Ends a slide-jump boost: the saved jump force comes back once its window passes, and 0
        // marks no boost running.
        if (jumpBoostEndTime > 0f && Time.time > jumpBoostEndTime)
        {
            player.jumpForce = savedJumpForce;
            jumpBoostEndTime = 0f;
        }

        // forced sliding from the ground's tag, name or a ForceSlideSurface
        bool groundForced = false;
        float groundMinSpeed = SlideConfig.ForceSlideMinSpeed.Value;
        // Only while the controller reports ground: a 1 m ray from 0.4 m up on all layers,
        // ignoring triggers and the player's own colliders.
        if (player.thisController.isGrounded && Physics.Raycast(transform.position + Vector3.up * 0.4f, Vector3.down, out groundHit, 1f, -1, QueryTriggerInteraction.Ignore) && !groundHit.collider.transform.IsChildOf(transform))
        {
            string marker = SlideConfig.ForceSlideNameMarker.Value;
            // Forced ground comes from a matching tag or a name marker on the collider or any
            // ancestor, compared case-insensitively; an empty setting turns that check off. An
            // enabled ForceSlideSurface also forces, and its own minimum speed replaces the
            // default.
            groundForced = SlideConfig.ForceSlideTag.Value != "" && groundHit.collider.tag == SlideConfig.ForceSlideTag.Value;
            for (Transform t = groundHit.collider.transform; t != null && !groundForced && marker != ""; t = t.parent)
                groundForced = t.name.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0;
            var forceSurface = groundHit.collider.GetComponentInParent<ForceSlideSurface>();
            if (forceSurface != null && forceSurface.enabled)
            {
                groundForced = true;
                groundMinSpeed = forceSurface.minSpeed;
            }
        }
        // forcedSpeed takes the larger of the timed minimum and the ground minimum. Example:
        // ForceSlide(3, 4) while standing on a surface with minSpeed 6 gives 6.
        isForced = groundForced || Time.time < forcedEndTime;
        float forcedSpeed = Mathf.Max(Time.time < forcedEndTime ? forcedMinSpeed : 0f, groundForced ? groundMinSpeed : 0f);

        // horizontal controller velocity
        Vector3 runVelocity = new Vector3(player.thisController.velocity.x, 0, player.thisController.velocity.z);

        if (!sliding)
        {
            // For 0.8 s after a slide ends with standing up, any crouch is released again so the
            // player rises, unless forced ground is about to slide them.
            if (Time.time < standUpEndTime && player.isCrouching && !isForced) player.Crouch(false);
            if (isForced && CanContinueSlide() && player.thisController.isGrounded)
            {
                // A forced slide starts at no less than forcedSpeed, along the run direction or
                // facing when standing still; faster running keeps its own speed.
                StartSlide(runVelocity.magnitude < forcedSpeed ? (runVelocity.sqrMagnitude > 0.01f ? runVelocity.normalized : transform.forward) * forcedSpeed : runVelocity, true, false);
                return;
            }

            // The sprint time isn't refreshed on a frame with a crouch press. sprintSpeedSeen only
            // grows, sampled on the ground with little external push, and RunSpeed reads it.
            if (player.isSprinting && !wasPressedCrouch) lastSprintTime = Time.time;
            if (player.isSprinting && player.thisController.isGrounded && player.externalForceAutoFade.sqrMagnitude < 1f) sprintSpeedSeen = Mathf.Max(sprintSpeedSeen, runVelocity.magnitude);

            bool cooled = Time.time - lastSlideStartTime >= SlideConfig.Cooldown.Value;

            // A deliberate slide needs a waiting slide key, sprinting now or within SprintGrace,
            // ground, stamina above the start cost, not exhausted, and the cooldown passed; below
            // MinStartSpeed the key keeps waiting.
            if (slideKeyWaiting && (player.isSprinting || Time.time - lastSprintTime < SlideConfig.SprintGrace.Value) &&
                player.thisController.isGrounded && CanContinueSlide() && !player.isExhausted &&
                player.sprintMeter >= SlideConfig.StaminaStartCost.Value && cooled)
            {
                if (runVelocity.magnitude >= SlideConfig.MinStartSpeed.Value)
                {
                    StartSlide(runVelocity, false, false);
                    // Hold mode needs the key still held as the slide begins, otherwise the slide
                    // behaves like a toggle.
                    slideHeld = keyHeld && SlidingCompanyPlugin.SlideMode.Value == "Hold";
                }
            }
            else if (player.isSprinting && player.thisController.isGrounded && player.alreadyOnSlipperyFloor && player.slimeSlipAudio.isPlaying && player.slimeSlipAudio.volume > 0.05f &&
                     CanContinueSlide() && cooled)
            {
                Vector3 flat = new Vector3(measuredVelocity.x, 0, measuredVelocity.z);
                if (flat.magnitude >= SlideConfig.MinStartSpeed.Value && Random.value < SlideConfig.TripChancePerSecond.Value * Time.deltaTime) StartSlide(flat, true, true);
            }
            return;
        }

        // sliding
        bool locked = slipped && slideTime < SlideConfig.SlipLockTime.Value;

        // Being unable to slide always ends it. Crouch, slide key or releasing a Hold slide ends
        // it only after CancelDelay, and never on forced ground or during the slip lock.
        if (!CanContinueSlide() || (wasPressedCrouch || keyPressed || (slideHeld && !keyHeld)) && slideTime > SlideConfig.CancelDelay.Value && !isForced && !locked)
        {
            EndSlide(false);
            return;
        }

        // jump during slide -> slide-jump with combo boost and carried speed
        if (wasPressedJump && !locked)
        {
            // Velocity is copied first because EndSlide zeroes it; EndSlide also adds JumpCarry of
            // the slide velocity to the external push.
            var pre = velocity;
            // Combo grows from 0 at JumpComboSpeed to 1 at MaxSlideSpeed. Example: combo speed 8,
            // max 20, sliding at 14 gives 0.5.
            float combo = velocity.magnitude > SlideConfig.JumpComboSpeed.Value ? Mathf.InverseLerp(SlideConfig.JumpComboSpeed.Value, SlideConfig.MaxSlideSpeed.Value, velocity.magnitude) : 0f;
            EndSlide(true);
            if (combo > 0f)
            {
                player.externalForceAutoFade += pre * SlideConfig.JumpComboFurther.Value * combo;
                // re-arm if a jump was mid-flight rather than stacking on its extra boost
                if (jumpBoostEndTime <= 0f) savedJumpForce = player.jumpForce;
                player.jumpForce = savedJumpForce * (1f + SlideConfig.JumpComboHigher.Value * combo);
                jumpBoostEndTime = Time.time + SlideConfig.JumpBoostTime.Value;
            }
            // Starts the vanilla jump when not already jumping; if already jumping with a positive
            // fall value, that value is raised to at least the jump force.
            if (!player.isJumping)
            {
                player.isJumping = true;
                player.jumpCoroutine = player.StartCoroutine(player.PlayerJump());
                player.PlayerJumpedServerRpc();
            }
            else if (player.fallValue > 0f) player.fallValue = Mathf.Max(player.fallValue, player.jumpForce);
            return;
        }

        float dt = Mathf.Min(Time.deltaTime, 0.05f); // keep the simulation stable at low frame rate
        slideTime += dt;
        Vector3 pos = transform.position;

        // A 1 m ray from 0.4 m up against groundMask, so ground up to 0.6 m below the feet counts;
        // without ground the slide moves along a flat plane.
        bool groundFound = Physics.Raycast(pos + Vector3.up * 0.4f, Vector3.down, out groundHit, 1f, groundMask, QueryTriggerInteraction.Ignore);
        Vector3 onSurfaceNormal = groundFound ? groundHit.normal : Vector3.up;

        if (groundFound)
        {
            gripFriction = Mathf.Lerp(gripFriction, Grip(SlideConfig.SurfaceFriction), dt * 6);
            gripSlope = Mathf.Lerp(gripSlope, Grip(SlideConfig.SurfaceSlopeGain), dt * 6);
        }

        // Air time resets whenever either the ray or the controller finds ground; staying airborne
        // past MaxAirTime ends the slide.
        airTime = (groundFound || player.thisController.isGrounded) ? 0f : airTime + dt;
        if (airTime > SlideConfig.MaxAirTime.Value)
        {
            EndSlide(false);
            return;
        }

        // Load above the base carry weight in the same scale as carried: carryWeight 1.5 gives
        // 52.5 carried and load level 1.05. burnt rises from 0 at ExhaustedBelow stamina to 1 at
        // empty; example: ExhaustedBelow 0.3 and meter 0.15 give 0.5.
        float carried = Mathf.Max(0f, (player.carryWeight - 1f) * 105f);
        float loadLevel = carried / 50f;
        float burnt = 1f - Mathf.Clamp01(player.sprintMeter / SlideConfig.ExhaustedBelow.Value);

        // gravity along the ground's slope
        Vector3 n = groundFound ? GetGroundNormal() : Vector3.up;
        Vector3 tilt = new Vector3(n.x, 0f, n.z);
        float steepness = tilt.magnitude;
        float alongDownhill = 0f;
        if (steepness > 0.03f) {
            alongDownhill = Vector3.Dot(velocity.normalized, tilt / steepness);
            // alongDownhill >= 0 means moving downhill or across. The uphill branch also adds along
            // the downhill direction, which works against uphill travel.
            if (alongDownhill >= 0f) velocity += tilt * SlideConfig.DownhillAcceleration.Value * gripSlope * Mathf.Lerp(1f, SlideConfig.ExhaustedSlopeGain.Value, burnt) / (1f + SlideConfig.WeightSlopeLoss.Value * Mathf.Pow(loadLevel, 1.2f)) * (slipped ? SlideConfig.SlipSlopeGain.Value : 1f) * dt;
            else velocity += tilt * SlideConfig.UphillDeceleration.Value * (1f + loadLevel * SlideConfig.WeightUphill.Value) * dt;
        }

        // forced speed-up push
        if (Time.time < forcedEndTime) velocity += forcedPush * dt;

        // friction, drag, brake
        float spd = velocity.magnitude;
        // Base friction is scaled by surface grip, load, exhaustion and slipping; a clear downhill
        // run on a real slope then scales it by DownhillDrag.
        float friction = SlideConfig.MomentumLoss.Value * gripFriction * (1f + SlideConfig.WeightFriction.Value * Mathf.Pow(loadLevel, 1.6f)) * Mathf.Lerp(1f, SlideConfig.ExhaustedFriction.Value, burnt) * (slipped ? SlideConfig.SlipDrag.Value : 1f);
        if (alongDownhill > 0.3f && steepness > 0.08f) friction *= Mathf.Lerp(SlideConfig.DownhillDrag.Value, 1f, Mathf.Clamp01(loadLevel)); // downhill drag eases off, less so when heavily loaded
        // Load adds drag that grows with speed, and the brake key adds a flat amount.
        friction += spd * SlideConfig.WeightSpeedDrag.Value * loadLevel + (KeyHeld(SlidingCompanyPlugin.BrakeKey.Value) ? SlideConfig.BrakeStrength.Value : 0f);
        // Speed can't drop below zero, and the cap falls with load. Example: max 20,
        // WeightSpeedCap 0.5 and load level 1 give a cap of about 13.3.
        spd = Mathf.Min(SlideConfig.MaxSlideSpeed.Value / (1f + SlideConfig.WeightSpeedCap.Value * loadLevel), Mathf.Max(0f, spd - friction * dt));
        if (isForced) spd = Mathf.Max(spd, forcedSpeed); // forced roads refuse to stop

        // steering, wobbly when slipped, slower in mud
        Vector3 travel = velocity.sqrMagnitude > 0.0001f ? velocity.normalized : transform.forward;
        // Only the horizontal Move axis steers, scaled down by MudSteer during the muddy window
        // after a splash.
        float steer = InputSystem.actions.FindAction("Move").ReadValue<Vector2>().x * (Time.time < muddyEndTime ? SlideConfig.MudSteer.Value : 1f);
        if (slipped)
        {
            // Slipped steering adds a Perlin wobble and random spikes of extra steering when the
            // second noise passes 0.6, on top of weakened SlipSteer input.
            float spike = Mathf.InverseLerp(0.6f, 1f, Mathf.PerlinNoise(Time.time * 2.3f, slipSeed + 7f)) * SlideConfig.SlipSteerSpike.Value;
            travel = Quaternion.Euler(0f, (Mathf.PerlinNoise(Time.time * 1.7f, slipSeed) - 0.5f) * 2f * SlideConfig.SlipWobble.Value * dt + steer * SlideConfig.TurnRate.Value * (SlideConfig.SlipSteer.Value + spike) * dt, 0f) * travel;
            // drop the vanilla slippery push while slipping
            player.slipperyForce = Vector3.zero;
            player.slipperyForceLerpTo = Vector3.zero;
        }
        else travel = Quaternion.Euler(0f, steer * SlideConfig.TurnRate.Value * dt, 0f) * travel;
        if (!slipped)
        {
            // keep the slide within the look-around angle of where the player faces
            float turn = Vector3.SignedAngle(travel, transform.forward, Vector3.up);
            if (Mathf.Abs(turn) > SlideConfig.LookAroundDegrees.Value)
                travel = Quaternion.Euler(0f, turn - Mathf.Sign(turn) * SlideConfig.LookAroundDegrees.Value, 0f) * travel;

            // Horizontal mouse speed, smoothed, drives drift once above DriftMouseSpeed: it turns
            // travel toward the mouse direction, capped at DriftMaxRate, and costs speed in
            // proportion.
            mouseSpeed = Mathf.Lerp(mouseSpeed, Mouse.current.delta.ReadValue().x / dt, dt * 12f);
            float drift = Mathf.Min((Mathf.Abs(mouseSpeed) - SlideConfig.DriftMouseSpeed.Value) * SlideConfig.DriftStrength.Value, SlideConfig.DriftMaxRate.Value);
            if (drift > 0f)
            {
                travel = Quaternion.Euler(0f, Mathf.Sign(mouseSpeed) * drift * dt, 0f) * travel;
                spd = Mathf.Max(0f, spd - spd * drift * SlideConfig.DriftSpeedLoss.Value * dt);
            }
            // Pitch is eased back within LookUpDownDegrees at up to 240 degrees per second rather
            // than snapped.
            player.cameraUp = Mathf.MoveTowards(player.cameraUp, Mathf.Clamp(player.cameraUp, -SlideConfig.LookUpDownDegrees.Value, SlideConfig.LookUpDownDegrees.Value), 240 * dt);
        }

        // Each term added to velocity has no vertical part, so it stays horizontal; the move below
        // follows the slope by projecting onto the ground.
        velocity = travel * spd;

        // Slow slides end after MinSlideTime unless forced; AutoStandUp decides whether the player
        // also stands.
        if (spd < SlideConfig.EndSpeed.Value && slideTime > SlideConfig.MinSlideTime.Value && !isForced)
        {
            EndSlide(false, SlideConfig.AutoStandUp.Value);
            return;
        }

        // open doors ahead when fast enough
        if (spd >= SlideConfig.DoorOpenSpeed.Value)
        {
            // The cast reaches further with speed: at 10 m/s it is DoorTriggerDistance plus 0.6 m.
            // An overlap at the cast start reports a zero point, so the door's position is used.
            // Result 1 slows the slide, and any handled door (1 to 3) ends the search.
            foreach (var hit in Physics.SphereCastAll(pos + Vector3.up * 0.9f, 0.45f, travel, SlideConfig.DoorTriggerDistance.Value + spd * 0.06f, -1, QueryTriggerInteraction.Collide))
            {
                DoorLock door = hit.collider.GetComponentInParent<DoorLock>();
                if (door == null) continue;
                int opened = OpenDoor(door, hit.point == Vector3.zero ? door.transform.position : hit.point, spd);
                if (opened == 1) velocity *= 1f - SlideConfig.DoorOpenSpeedLoss.Value;
                if (opened > 0) break;
            }
        }

        // people and enemies on the slide path
        string playerMode = SlideConfig.PlayerHitMode.Value, enemyMode = SlideConfig.EnemyHitMode.Value;
        // A slow bump with AutoStandUp shoves and ends the slide instead of hitting, even when
        // player hits are off.
        bool standUp = SlideConfig.AutoStandUp.Value && spd < SlideConfig.SlowBumpSpeed.Value && !isForced;
        if (playerMode != "Off" || standUp)
        {
            foreach (PlayerControllerB human in StartOfRound.Instance.allPlayerScripts)
            {
                // A target counts when ahead within reach plus this frame's travel, within the hit
                // width sideways, and within 1.2 m vertically.
                Vector3 to = human.transform.position - pos;
                float along = Vector3.Dot(to, travel);
                Vector3 side = to - travel * along;
                if (human == player || !human.isPlayerControlled || human.isPlayerDead || along < 0f || along > SlideConfig.PlayerHitReach.Value + spd * dt ||
                    new Vector3(side.x, 0, side.z).magnitude > SlideConfig.PlayerHitWidth.Value || Mathf.Abs(to.y) > 1.2f) continue;

                AudioClip shoveSfx = StartOfRound.Instance.playerShoveSFX[Random.Range(0, StartOfRound.Instance.playerShoveSFX.Length)];
                player.movementAudio.pitch = 1f;
                if (standUp)
                {
                    player.movementAudio.PlayOneShot(shoveSfx, 0.55f);
                    WalkieTalkie.TransmitOneShotAudio(player.movementAudio, shoveSfx, 0.55f);
                    player.ShovePlayerRpc(false);
                    EndSlide(false);
                    return;
                }
                // Cooldowns are per target and shared with enemy hits by instance ID.
                if (hitCooldowns.TryGetValue(human.GetInstanceID(), out float last) && Time.time - last < SlideConfig.HitCooldown.Value) continue;
                hitCooldowns[human.GetInstanceID()] = Time.time;
                // Damage scales from 1x at PlayerHitSpeed to 2x at MaxSlideSpeed. Example: 20
                // damage at the midpoint deals 30.
                if (playerMode == "Damage" && spd >= SlideConfig.PlayerHitSpeed.Value) human.DamagePlayerFromOtherClientServerRpc(Mathf.RoundToInt(SlideConfig.PlayerHitDamage.Value * Mathf.Lerp(1f, 2f, Mathf.InverseLerp(SlideConfig.PlayerHitSpeed.Value, SlideConfig.MaxSlideSpeed.Value, spd))), travel, (int)player.playerClientId);
                // shove off to the nearer side, a near-dead-centre clip still gets pushed off line
                Vector3 lateral = Vector3.Cross(Vector3.up, travel);
                side = lateral * (Vector3.Dot(to, lateral) >= 0 ? 1f : -1f) + travel * 0.5f;
                // Knockback strength scales from 0.72x at SlowBumpSpeed to 1.55x at MaxSlideSpeed.
                Vector3 force = side.normalized * SlideConfig.PlayerKnockbackPower.Value * Mathf.Lerp(0.72f, 1.55f, Mathf.InverseLerp(SlideConfig.SlowBumpSpeed.Value, SlideConfig.MaxSlideSpeed.Value, spd));
                // faster hits launch the victim higher
                float launch = Mathf.InverseLerp(SlideConfig.PlayerHitSpeed.Value, SlideConfig.PlayerHitSpeed.Value + 6f, spd);
                // force has no y yet, so magnitude is horizontal. Example: a horizontal 10 gives y
                // 5 at the slowest launch and 22 at the fastest.
                force.y = Mathf.Lerp(force.magnitude * 0.5f, 16f + force.magnitude * 0.6f, launch);
                Knockback((int)human.playerClientId, force);
                player.movementAudio.PlayOneShot(shoveSfx);
                WalkieTalkie.TransmitOneShotAudio(player.movementAudio, shoveSfx);
                player.ShovePlayerRpc(true);
                // Each hit in the same frame takes another share of speed off, so several targets
                // compound.
                velocity *= 1f - SlideConfig.HitSpeedLoss.Value;
                bumpVelocity += 0.5f * SlideConfig.ImpactShake.Value;
            }
        }
        if (enemyMode != "Off" && spd >= SlideConfig.EnemyHitSpeed.Value)
        {
            // Overlap just ahead of the body into the shared 32-slot buffer, so at most 32
            // colliders are checked.
            int count = Physics.OverlapSphereNonAlloc(pos + Vector3.up * 0.8f + travel * 0.55f, 0.75f, hitColliders, -1, QueryTriggerInteraction.Collide);
            for (int j = 0; j < count; j++)
            {
                // An enemy resolves through its collision-detect script or its parent chain. Dead
                // enemies are skipped, as are those that can't die in Damage mode or can't be
                // stunned otherwise. The cooldown keeps several colliders of one enemy from
                // hitting twice in a frame.
                EnemyAICollisionDetect collisionDetect = hitColliders[j].GetComponentInParent<EnemyAICollisionDetect>();
                EnemyAI enemy = collisionDetect != null ? collisionDetect.mainScript : hitColliders[j].GetComponentInParent<EnemyAI>();
                if (enemy == null || enemy.isEnemyDead || (enemyMode == "Damage" ? !enemy.enemyType.canDie : !enemy.enemyType.canBeStunned)) continue;
                if (hitCooldowns.TryGetValue(enemy.GetInstanceID(), out float last) && Time.time - last < SlideConfig.HitCooldown.Value) continue;
                hitCooldowns[enemy.GetInstanceID()] = Time.time;
                if (enemyMode == "Damage") enemy.HitEnemyOnLocalClient(SlideConfig.EnemyHitDamage.Value, travel, player, true);
                else
                {
                    enemy.SetEnemyStunned(true, SlideConfig.EnemyStunSeconds.Value, player);
                    SendStun(enemy.NetworkObjectId, (int)player.playerClientId);
                }
                velocity *= 1f - SlideConfig.HitSpeedLoss.Value;
                bumpVelocity += 0.7f * SlideConfig.ImpactShake.Value;
            }
        }

        // The horizontal velocity is projected onto the ground plane, with a 2 m/s downward push
        // to stay in contact.
        CollisionFlags flags = player.thisController.Move(Vector3.ProjectOnPlane(velocity, onSurfaceNormal) * dt + Vector3.down * 2f * dt);

        // Blocked means a short sphere cast hits ahead, or the controller reports a side hit and
        // covered under 35% of the expected distance. Example: 0.2 m expected and 0.05 m moved is
        // under 0.07, so blocked.
        Vector3 moved = transform.position - pos;
        float dashed = spd * dt;
        bool wallAhead = Physics.SphereCast(pos + Vector3.up * 0.6f, 0.25f, travel, out RaycastHit wallHit, 0.45f + dashed, groundMask, QueryTriggerInteraction.Ignore);
        if (wallAhead || ((flags & CollisionFlags.Sides) != 0 && dashed > 0.001f && new Vector3(moved.x, 0, moved.z).magnitude < dashed * 0.35f))
        {
            // Without a cast hit the wall faces straight back at travel, so headOn is 1.
            Vector3 wallNormal = wallAhead ? new Vector3(wallHit.normal.x, 0, wallHit.normal.z) : -travel;
            wallNormal = wallNormal.sqrMagnitude < 0.01f ? Vector3.zero : wallNormal.normalized;
            Vector3 impactPoint = wallAhead ? wallHit.point : pos + Vector3.up * 0.6f + travel * 0.4f;
            // headOn is 1 for a head-on hit and 0 when sliding parallel, so impactSpeed keeps only
            // the part of the speed into the wall. Example: 60 degrees off head-on gives 0.5, so
            // 10 m/s hits like 5.
            float headOn = wallNormal != Vector3.zero ? Mathf.Clamp01(Vector3.Dot(travel, -wallNormal)) : 1f; // wedging straight on

            // Angle from head-on: 0 straight in, 90 along the wall.
            float angle = Mathf.Acos(headOn) * Mathf.Rad2Deg;
            float impactSpeed = spd * headOn;
            float hitSpeed = 0f;
            // without a cast hit, look a little further for what blocked us
            if (!wallAhead) Physics.SphereCast(pos + Vector3.up * 0.6f, 0.3f, travel, out wallHit, 1.2f, groundMask, QueryTriggerInteraction.Ignore);
            // A door is found from the collider's parents, then from siblings under its parent,
            // then from the cached list.
            DoorLock door = wallHit.collider != null ? wallHit.collider.GetComponentInParent<DoorLock>() : null;
            if (door == null && wallHit.collider != null && wallHit.collider.transform.parent != null) door = wallHit.collider.transform.parent.GetComponentInChildren<DoorLock>();
            if (door == null)
            {
                // some door panels aren't where the blocking collider landed, snap to what's nearby
                if (Time.time - timeAtFindingDoors > 5)
                {
                    allDoors = Object.FindObjectsOfType<DoorLock>();
                    timeAtFindingDoors = Time.time;
                }
                // Takes the nearest door within 2.2 m of the impact point.
                float near = 2.2f;
                foreach (DoorLock candidate in allDoors)
                {
                    if (candidate != null && Vector3.Distance(candidate.transform.position, impactPoint) < near)
                    {
                        near = Vector3.Distance(candidate.transform.position, impactPoint);
                        door = candidate;
                    }
                }
            }
            // Doors are tested with the speed into the wall, so a glancing contact needs more
            // total speed to open one.
            int doorResult = door != null ? OpenDoor(door, impactPoint, impactSpeed) : 0;
            if (doorResult == 1)
            {
                velocity *= 1f - SlideConfig.DoorOpenSpeedLoss.Value;
                bumpVelocity += 0.2f * SlideConfig.ImpactShake.Value;
            }
            else if (doorResult == 0 && impactSpeed >= SlideConfig.TreeBreakSpeed.Value && carried >= SlideConfig.TreeBreakMinWeight.Value &&
                     (RoundManager.Instance.DestroyTreeAtPosition(impactPoint, 1.3f) || RoundManager.Instance.DestroyTreeAtPosition(impactPoint - Vector3.up * 0.6f, 1.6f)))
            {
                // fast and heavy enough, the tree breaks
                RoundManager.Instance.BreakTreeServerRpc(impactPoint, (int)player.playerClientId);
                velocity *= 1f - SlideConfig.TreeSpeedLoss.Value;
                bumpVelocity += 0.9f * SlideConfig.ImpactShake.Value;
                hitSpeed = Mathf.Min(impactSpeed, SlideConfig.LightHitSpeed.Value);
            }
            else if (doorResult == 0 && SlideConfig.BounceEnabled.Value && wallNormal != Vector3.zero && angle >= SlideConfig.BounceMinAngle.Value && spd <= SlideConfig.BounceMaxSpeed.Value)
            {
                // glancing pinball bounce, keep more of the speed the shallower the angle
                velocity = Vector3.Reflect(travel, wallNormal) * spd * Mathf.Lerp(SlideConfig.BounceKeepSteep.Value, SlideConfig.BounceKeepGlancing.Value, Mathf.InverseLerp(SlideConfig.BounceMinAngle.Value, 90f, angle));
                // A 6 cm nudge off the wall so the next move doesn't start inside it.
                player.thisController.Move(wallNormal * 0.06f);
                bumpVelocity += Mathf.Lerp(0.15f, 0.6f, headOn) * SlideConfig.ImpactShake.Value;
                slideSFXAudio.PlayOneShot(dragFootSFX[Random.Range(0, dragFootSFX.Length)], 0.5f * SlidingCompanyPlugin.SlideVolume.Value);
            }
            else if (doorResult == 0)
            {
                // bump harder the faster we hit the wall
                bumpVelocity += Mathf.Clamp(impactSpeed * 0.12f, 0.2f, 2.2f) * SlideConfig.ImpactShake.Value;
                hitSpeed = impactSpeed;
                lastSlideHitWall = true;
            }

            // hits hurt once faster than running speed
            float damageFrom = Mathf.Max(SlideConfig.DamageStartSpeed.Value, SlideConfig.DamageVsRunSpeed.Value * RunSpeed());
            float lightHitEnd = damageFrom + Mathf.Max(1f, SlideConfig.LightHitSpeed.Value - SlideConfig.DamageStartSpeed.Value);
            if (hitSpeed >= damageFrom)
            {
                // Within the light band damage rises from LightHitMinDamage to LightHitMaxDamage.
                // Past it, damage extends linearly toward UltraHitDamage at UltraHitSpeed, at
                // least 2 above the band's end, and keeps growing beyond it.
                float damage = hitSpeed < lightHitEnd ? Mathf.Lerp(SlideConfig.LightHitMinDamage.Value, SlideConfig.LightHitMaxDamage.Value, Mathf.InverseLerp(damageFrom, lightHitEnd, hitSpeed)) :
                    Mathf.LerpUnclamped(SlideConfig.LightHitMaxDamage.Value, SlideConfig.UltraHitDamage.Value, (hitSpeed - lightHitEnd) / (Mathf.Max(SlideConfig.UltraHitSpeed.Value, lightHitEnd + 2f) - lightHitEnd));
                HurtSelf(Mathf.RoundToInt(damage));
            }

            // Only a plain wall hit ends the slide; bounces, trees and doors carry on.
            if (lastSlideHitWall)
            {
                EndSlide(false);
                return;
            }
        }

        // stamina drain
        player.sprintMeter = Mathf.Clamp01(player.sprintMeter - dt * SlideConfig.StaminaDrain.Value * (1f + carried / 100f * SlideConfig.WeightStamina.Value));
    }

    /// <summary>
    /// Caps damage so health never drops below MinHealthLeft. Example: health 30, minimum 5 and 40
    /// damage give 25; a result of zero or less deals nothing.
    /// </summary>
    void HurtSelf(int damage)
    {
        damage = Mathf.Min(damage, player.health - SlideConfig.MinHealthLeft.Value);
        if (damage > 0 && !player.isPlayerDead) player.DamagePlayer(damage, true, true, CauseOfDeath.Inertia, 0);
    }

    /// <summary>
    /// Starts a slide: sets state, reads grip from the ground below, caps and boosts the entry
    /// speed, takes stamina for deliberate slides, locks movement and crouches, then raises
    /// SlideStarted.
    /// </summary>
    void StartSlide(Vector3 startVelocity, bool tripped, bool slip)
    {
        sliding = true;
        slipped = slip;
        slideTime = airTime = 0f;
        lastSlideStartTime = Time.time;

        // start the grip values from the surface under the player
        CheckGround(out bool grounded);
        if (grounded)
        {
            gripFriction = Grip(SlideConfig.SurfaceFriction);
            gripSlope = Grip(SlideConfig.SurfaceSlopeGain);
            gripEntry = Grip(SlideConfig.SurfaceEntrySpeed);
        }

        // A deliberate or tripped start is capped near run speed. Example: run 6 and EntrySpeedCap
        // 1.5 give 10, limited by MaxSlideSpeed. A slip is capped only by the maximum. EntryBoost
        // times entry grip applies after the cap and only when not tripped.
        float speedCap = slip ? SlideConfig.MaxSlideSpeed.Value : Mathf.Min(SlideConfig.MaxSlideSpeed.Value, RunSpeed() * SlideConfig.EntrySpeedCap.Value + 1f);
        velocity = Vector3.ClampMagnitude(startVelocity, speedCap) * (tripped ? 1f : SlideConfig.EntryBoost.Value * gripEntry);
        if (slip)
        {
            slipSeed = Random.value * 100f;
            player.slipperyForce = Vector3.zero;
            player.slipperyForceLerpTo = Vector3.zero;
        }

        if (!tripped) player.sprintMeter = Mathf.Clamp01(player.sprintMeter - SlideConfig.StaminaStartCost.Value);

        // Movement is only locked if nothing else had already disabled it, so EndSlide won't free
        // another system's lock.
        if (!player.disableMoveInput)
        {
            player.disableMoveInput = true;
            moveInputLocked = true;
        }
        if (!player.isCrouching) player.Crouch(true);
        SlideStarted?.Invoke(player);
    }

    /// <summary>
    /// Ends a slide and raises SlideEnded. A jump adds carried speed before velocity is zeroed.
    /// Standing up opens a 0.8 s window in which Update keeps releasing crouch; without it the
    /// player stays crouched.
    /// </summary>
    void EndSlide(bool jumped, bool standUp = true)
    {
        sliding = false;
        slipped = false;
        slideHeld = false;
        lastSlideEndedWithJump = jumped;
        if (moveInputLocked)
        {
            player.disableMoveInput = false;
            moveInputLocked = false;
        }
        if (jumped) player.externalForceAutoFade += velocity * SlideConfig.JumpCarry.Value;
        if (standUp)
        {
            standUpEndTime = Time.time + 0.8f;
            if (player.isCrouching) player.Crouch(false);
        }
        velocity = Vector3.zero;
        SlideEnded?.Invoke(player);
    }

    void GoToTestSlopes()
    {
        // The test slopes prefab is made once and shared, placed far out; the player is taken out
        // of the ship and interior and teleported to a fixed offset on it.
        Vector3 location = new Vector3(3000f, 500f, 3000f);
        if (testSlopes == null) testSlopes = Object.Instantiate(SlidingCompanyPlugin.testSlopesPrefab, location, Quaternion.identity);
        if (sliding) EndSlide(false);

        player.isInElevator = false;
        player.isInHangarShipRoom = false;
        player.isInsideFactory = false;
        transform.SetParent(StartOfRound.Instance.playersContainer);
        player.TeleportPlayer(location + new Vector3(-12, 1, -10), true);
    }

    // force a door open without interrupting the slide
    // 3 already passing through, 2 bashed open, 1 opened, 0 not opened
    int OpenDoor(DoorLock door, Vector3 point, float impact)
    {
        // For 0.9 s after a door was handled, further casts and hits against it report 3 instead
        // of toggling it again.
        if (door == passingDoor && Time.time - passingDoorTime < 0.9f) return 3; // still swinging from a pass we handled
        bool locked = door.isLocked;
        // An open door returns 0; a locked door needs DoorBashSpeed and an unlocked one
        // DoorOpenSpeed.
        if (door.isDoorOpened || impact < (locked ? SlideConfig.DoorBashSpeed.Value : SlideConfig.DoorOpenSpeed.Value)) return 0;
        if (locked) door.UnlockDoorSyncWithServer();

        // bool doors with secondary audio are opened here directly, others toggle the usual way
        AnimatedObjectTrigger animation = door.GetComponent<AnimatedObjectTrigger>();
        if (animation.isBool && animation.secondaryAudios.Length > 0)
        {
            animation.boolValue = true;
            animation.triggerAnimator.SetBool(animation.animationString, true);
            animation.PlayAudio(true, true);
            animation.onTriggerBool.Invoke(true);
            animation.UpdateAnimServerRpc(true, true, (int)player.playerClientId);
            door.isDoorOpened = true;
            door.navMeshObstacle.enabled = false;
        }
        else door.OpenOrCloseDoor(player);
        // Swings the door, and its twin if any, along the slide direction.
        Vector3 travel = velocity.sqrMagnitude > 0.01f ? velocity.normalized : transform.forward;
        DoorSlideSwing.Swing(door, travel);
        if (door.twinDoor != null) DoorSlideSwing.Swing(door.twinDoor, travel);

        passingDoor = door;
        passingDoorTime = Time.time;
        if (!locked)
        {
            bumpVelocity += 0.15f * SlideConfig.ImpactShake.Value;
            return 1;
        }

        // locked door bashed open: crash sound, noise, slowdown and some damage
        RoundManager.PlayRandomClip(animation.thisAudioSource, doorBashSFX);
        RoundManager.Instance.PlayAudibleNoise(point, SlideConfig.DoorBashNoiseRange.Value, SlideConfig.DoorBashNoiseLoudness.Value, 0, player.isInHangarShipRoom);
        velocity *= 1f - SlideConfig.DoorBashSpeedLoss.Value;
        bumpVelocity += 1.4f * SlideConfig.ImpactShake.Value;
        HurtSelf(SlideConfig.DoorBashDamage.Value);
        return 2;
    }

    // ground plane normal and contact point
    Vector3 GetGroundNormal()
    {
        Vector3 start = transform.position + Vector3.up * 0.7f;
        Vector3 travel = lastTravel.sqrMagnitude > 0.01f ? lastTravel.normalized : transform.forward;
        Vector3 side = Vector3.Cross(Vector3.up, travel);
        bool centre = Physics.Raycast(start, Vector3.down, out RaycastHit centreHit, 1.6f, groundMask, QueryTriggerInteraction.Ignore);
        bool front = Physics.Raycast(start + travel * 0.5f, Vector3.down, out RaycastHit frontHit, 1.6f, groundMask, QueryTriggerInteraction.Ignore);
        bool back = Physics.Raycast(start - travel * 0.5f, Vector3.down, out RaycastHit backHit, 1.6f, groundMask, QueryTriggerInteraction.Ignore);
        bool right = Physics.Raycast(start + side * 0.35f, Vector3.down, out RaycastHit rightHit, 1.6f, groundMask, QueryTriggerInteraction.Ignore);
        bool left = Physics.Raycast(start - side * 0.35f, Vector3.down, out RaycastHit leftHit, 1.6f, groundMask, QueryTriggerInteraction.Ignore);
        groundPivot = centre ? centreHit.point : transform.position;

        Vector3 normal = centre ? centreHit.normal : Vector3.up;
        if (front && back && right && left)
            normal = Vector3.Cross(frontHit.point - backHit.point, rightHit.point - leftHit.point).normalized;
        else if (front && back && centre)
            normal = Vector3.Cross(frontHit.point - backHit.point, side).normalized;
        if (normal.y < 0f) normal = -normal; // keep it pointing up
        // The result leans at most 35 degrees from up: a 50 degree slope still gives a 35 degree
        // tilt.
        return Vector3.RotateTowards(Vector3.up, normal, 35f * Mathf.Deg2Rad, 0f);
    }

    #region Effects

    /// <summary>
    /// Returns the footstep surface under the player for sounds, or null off the ground, and as
    /// side effects sets groundHit and currentSurface.
    /// </summary>
    FootstepSurface CheckGround(out bool grounded)
    {
        grounded = Physics.Raycast(transform.position + Vector3.up * 0.4f, Vector3.down, out groundHit, 1.2f, groundMask, QueryTriggerInteraction.Ignore);
        if (!grounded) return null;

        FootstepSurface[] surfaces = StartOfRound.Instance.footstepSurfaces;
        FootstepSurface surface = Array.Find(surfaces, x => x.surfaceTag == groundHit.collider.tag);
        // read names too for an untagged surface, a tag-only read flags these as Concrete
        string tag = groundHit.collider.tag, surfaceName = "";
        // Without a tag match, or on an untagged collider, the vanilla material lookup supplies
        // the surface. An untagged collider also offers its renderer's material name for word
        // matching.
        if (surface == null || tag == "Untagged")
        {
            player.GetCurrentMaterialStandingOn(false);
            surface = surfaces[player.currentFootstepSurfaceIndex];
            if (tag == "Untagged")
            {
                tag = surface.surfaceTag;
                Renderer renderer = groundHit.collider.GetComponent<Renderer>();
                if (renderer != null && renderer.sharedMaterial != null) surfaceName = renderer.sharedMaterial.name;
            }
        }
        // The material name is tried before the tag; no match in either gives Concrete.
        int word = SurfaceWord(surfaceName);
        if (word == -1) word = SurfaceWord(tag);
        currentSurface = word == -1 ? SlideSurface.Concrete : surfaceOfWords[word];
        return surface;
    }

    // first surface group with a word contained in the name
    static int SurfaceWord(string surfaceName)
    {
        surfaceName = surfaceName.ToLowerInvariant();
        return Array.FindIndex(surfaceWords, words => Array.Exists(words, x => surfaceName.Contains(x)));
    }

    /// <summary>
    /// Gives back what this component changed: ends a local slide, clears the speed blur weight,
    /// shows the arms again and restores the visor.
    /// </summary>
    void OnDisable()
    {
        if (localPlayer && sliding) EndSlide(false);
        if (localPlayer) SlidingCompanyPlugin.speedVolume.weight = 0f;
        if (armsHidden)
        {
            player.thisPlayerModelArms.enabled = true;
            armsHidden = false;
        }
        if (mudVisorEndTime > 0f && HUDManager.Instance != null) ClearMudFromVisor();
    }

    void OnTriggerStay(Collider other)
    {
        // remember when we were last in quicksand that isn't water
        if (other.TryGetComponent(out QuicksandTrigger quicksand) && !quicksand.isWater) timeInQuicksand = Time.time;
    }

    /// <summary>
    /// Order matters: SlideEffects sets touchingGround, shake, bump and the landing burst flag that
    /// AnimateBody, UpdateCamera and EmitDust read in the same frame.
    /// </summary>
    void LateUpdate()
    {
        SlideEffects();
        MudSplash();
        AnimateBody();
        if (localPlayer) UpdateCamera();
        EmitDust();
    }

    // slide sounds, noise, shake and bumps
    void SlideEffects()
    {
        float dt = Time.deltaTime;
        float speed = velocity.magnitude;
        float speedLevel = Mathf.Clamp01((speed - 0.5f) / 10f);

        // check the ground only while the effects may be running
        FootstepSurface surface = null;
        bool grounded = false;
        // Ground is checked while sliding, on the first frame after a slide, and while a loop is
        // still fading out.
        if (sliding || effectsWereActive || slideLoopAudio.isPlaying || slideLoopFastAudio.isPlaying) surface = CheckGround(out grounded);

        touchingGround = sliding && grounded;
        bool justStarted = sliding && !effectsWereActive;

        // the start clip supplies the body, the loop supplies the drive
        if (justStarted)
        {
            if (surface != null) slideSFXAudio.PlayOneShot(surface.hitSurfaceSFX != null ? surface.hitSurfaceSFX : surface.jumpLandSFX[0], SlideConfig.LandingVolume.Value);
            // Avoids repeating the last start clip by offsetting 1 to length-1 places and
            // wrapping. Example: 4 clips, last 2, drawn 2 gives 3, 0 or 1.
            int start = Random.Range(0, SlidingCompanyPlugin.slideStartSFX.Length);
            if (start == previousStartClip) start = (start + Random.Range(1, SlidingCompanyPlugin.slideStartSFX.Length)) % SlidingCompanyPlugin.slideStartSFX.Length;
            previousStartClip = start;
            slideStartAudio.Stop();
            slideStartAudio.clip = SlidingCompanyPlugin.slideStartSFX[start];
            slideStartAudio.volume = SlideConfig.StartSoundVolume.Value;
            slideStartAudio.Play();
        }

        // two loop layers: a low one that grows in from near silence while ramping up, and a high one that only appears once fast
        float fadeVolume = 0f, fastVolume = 0f;
        if (touchingGround || justStarted)
        {
            fadeVolume = (0.05f + 0.95f * speedLevel) * SlidingCompanyPlugin.SlideVolume.Value;
            PlayLoop(slideLoopAudio, SlidingCompanyPlugin.slideLoopSFX[(int)currentSurface]);
            if (SlidingCompanyPlugin.slideLoopFastSFX[(int)currentSurface] != null)
            {
                PlayLoop(slideLoopFastAudio, SlidingCompanyPlugin.slideLoopFastSFX[(int)currentSurface]);
                fastVolume = fadeVolume * Mathf.InverseLerp(6f, 18f, speed);
                fadeVolume -= fastVolume;
            }
        }
        // Volumes snap on the first frame and otherwise ease at 33 per second; a silent layer
        // stops below.
        slideLoopAudio.volume = justStarted ? fadeVolume : Mathf.Lerp(slideLoopAudio.volume, fadeVolume, dt * 33f);
        slideLoopFastAudio.volume = justStarted ? fastVolume : Mathf.Lerp(slideLoopFastAudio.volume, fastVolume, dt * 33f);
        slideLoopFilter.cutoffFrequency = Mathf.Lerp(slideLoopFilter.cutoffFrequency, Mathf.Lerp(SlideConfig.LoopCutoffSlow.Value, SlideConfig.LoopCutoffFast.Value, speedLevel * speedLevel), dt * 10);
        slideLoopFastFilter.cutoffFrequency = slideLoopFilter.cutoffFrequency;
        if (fadeVolume == 0 && slideLoopAudio.volume < 0.0005f) slideLoopAudio.Stop();
        if (fastVolume == 0 && slideLoopFastAudio.volume < 0.0005f) slideLoopFastAudio.Stop();

        // grit sounds at random intervals
        if (touchingGround)
        {
            gritTimer -= dt;
            if (gritTimer <= 0f)
            {
                // The volume blend reaches its fast end at 12 m/s; the next grit comes 0.45 to 1.1
                // s later.
                slideSFXAudio.PlayOneShot(dragFootSFX[Random.Range(0, dragFootSFX.Length)], Mathf.Lerp(SlideConfig.GritVolumeSlow.Value, SlideConfig.GritVolumeFast.Value, speed / 12f) * SlidingCompanyPlugin.SlideVolume.Value);
                gritTimer = Random.Range(0.45f, 1.1f);
            }
        }

        // short thud on the frame a wall shuts the slide, plays once rather than every frame the slide is over
        if (!sliding && effectsWereActive && localPlayer && lastSlideHitWall && surface != null && surface.hitSurfaceSFX != null)
        {
            slideSFXAudio.PlayOneShot(surface.hitSurfaceSFX, 1f);
        }

        // noise for enemies, made by the local player only
        if (localPlayer && touchingGround)
        {
            noiseTimer -= dt;
            if (noiseTimer <= 0f)
            {
                // Repeats every NoiseInterval while the local player slides on ground.
                RoundManager.Instance.PlayAudibleNoise(transform.position, SlideConfig.NoiseRange.Value, SlideConfig.NoiseLoudness.Value, 0, player.isInHangarShipRoom);
                noiseTimer = SlideConfig.NoiseInterval.Value;
            }
        }

        // camera shake and body bumps
        shakeFade = Mathf.MoveTowards(shakeFade, touchingGround ? 1f : 0f, dt * (touchingGround ? 10f : 4f));
        roughness = Mathf.Lerp(roughness, SlideConfig.SurfaceRoughness[(int)currentSurface].Value, dt * 6);

        // Noise is sampled by distance slid, so rumble quickens with speed and holds still when
        // stopped.
        distanceSlid += speed * dt;
        rumble = Mathf.PerlinNoise(distanceSlid * 7.5f, shakeSeed) * 2f - 1f;
        rumble2 = Mathf.PerlinNoise(shakeSeed + 30, distanceSlid * 9.3f) * 2f - 1f;
        undulation = Mathf.PerlinNoise(distanceSlid * 1.2f, shakeSeed + 60) * 2f - 1f;

        // Bump chance per frame grows with distance covered. Example: 10 m/s, 0.016 s, roughness
        // 0.6 and 2 bumps per metre give about 0.19. Only the local slide loses speed to bumps.
        if (touchingGround && Random.value < speed * dt * roughness * SlideConfig.BumpsPerMeter.Value)
        {
            float bumpSize = Random.Range(0.35f, 1f) * roughness * Mathf.Lerp(0.5f, 1.3f, speedLevel);
            bumpVelocity += bumpSize * 0.8f;
            if (localPlayer && sliding) velocity *= 1f - SlideConfig.BumpSpeedLoss.Value * bumpSize;
            if (bumpSize > 0.45f) slideSFXAudio.PlayOneShot(dragFootSFX[Random.Range(0, dragFootSFX.Length)], 0.35f * bumpSize * SlidingCompanyPlugin.SlideVolume.Value);
        }
        // A damped spring with stiffness 210 and damping 15 pulls bump back to zero; collision
        // impulses add to bumpVelocity, clamped to 4 per second, with bump kept within 0.25.
        float bumpStep = Mathf.Min(dt, 0.05f); // keep the spring stable at low frame rate
        bumpVelocity = Mathf.Clamp(bumpVelocity + (-210f * bump - 15f * bumpVelocity) * bumpStep, -4f, 4f);
        bump = Mathf.Clamp(bump + bumpVelocity * bumpStep, -0.25f, 0.25f);

        shakeAmount = shakeFade * Mathf.Lerp(0.15f, 1f, speedLevel) * roughness * SlideConfig.BodyShake.Value;
        // The burst flag is consumed by EmitDust this frame; clearing the wall flag once not
        // sliding makes the thud play on one frame only.
        dustLandingBurst = justStarted && grounded;
        effectsWereActive = sliding;
        lastSlideHitWall &= sliding;
    }

    // restart the loop only when the clip changes or stopped, from a random point
    void PlayLoop(AudioSource source, AudioClip clip)
    {
        if (source.clip != clip || !source.isPlaying)
        {
            source.clip = clip;
            source.Play();
            // Starts at a random point in the first 90% of the clip so restarts don't always sound
            // the same.
            source.time = Random.Range(0f, clip.length * 0.9f);
        }
    }

    /// <summary>
    /// Moves to a new clip while keeping the old one for a crossfade. The blend snaps complete when
    /// either side is null. heldClip keeps the last non-null clip so the pose can hold while its
    /// weight fades.
    /// </summary>
    void ChangeClip(AnimationClip clip)
    {
        previousClip = currentClip;
        previousClipTime = clipTime;
        currentClip = clip;
        clipTime = 0f;
        crossfade = previousClip == null || clip == null ? 1f : 0f;
        if (clip != null) heldClip = clip;
    }

    #region Body

    void AnimateBody()
    {
        float dt = Time.deltaTime;
        AnimationClip slideIn = SlidingCompanyPlugin.slideInAnimation, slideOut = SlidingCompanyPlugin.slideOutAnimation;

        // On a change of sliding state, the slide-in starts; on ending, the slide-out plays unless
        // the local player jumped out. A remote player never records a jump, so it always plays
        // the slide-out.
        if (sliding != wasSliding)
        {
            // play the slide-out unless the local player jumped out of the slide
            ChangeClip(sliding ? slideIn : localPlayer && lastSlideEndedWithJump ? null : slideOut);
            wasSliding = sliding;
        }
        clipTime += dt;
        crossfade = Mathf.Min(1f, crossfade + dt / 0.15f);
        // Slide-in chains into the loop when done, and the slide-out into no clip.
        if (currentClip == slideIn && clipTime >= slideIn.length) ChangeClip(SlidingCompanyPlugin.slideLoopAnimation);
        if (currentClip == slideOut && clipTime >= slideOut.length) ChangeClip(null);
        if (currentClip != null) heldClipTime = clipTime;

        float target = currentClip == null ? 0f : 1f;
        float tiltLevel = target;
        // Example: with a 1 s slide-out the pose weight target falls from 1 at 0.55 s to 0 at 1 s,
        // and the ground tilt from 1 to 0 over 0.8 s.
        if (currentClip == slideOut)
        {
            // fade the pose out over the tail of the slide-out, and the ground tilt over most of it
            target = 1f - Mathf.InverseLerp(slideOut.length * 0.55f, slideOut.length, clipTime);
            tiltLevel = 1f - Mathf.Clamp01(clipTime / (slideOut.length * 0.8f));
        }
        // The weight eases at 9 per second during slide-in and 6 per second otherwise.
        bodyWeight = Mathf.MoveTowards(bodyWeight, target, dt * (currentClip == slideIn ? 9f : 6f));

        // Travel is recorded only while sliding above 0.5 m/s, so the body keeps its last heading
        // after the slide.
        if (sliding && velocity.sqrMagnitude > 0.25f) lastTravel = velocity;
        if (bodyWeight <= 0f || heldClip == null)
        {
            smoothedGroundNormal = Vector3.up;
            return;
        }

        Vector3 onSurfaceNormal = GetGroundNormal();
        // tilt only halfway while getting up
        if (!sliding && currentClip != slideIn && currentClip != SlidingCompanyPlugin.slideLoopAnimation)
            onSurfaceNormal = Vector3.Slerp(onSurfaceNormal, Vector3.up, 0.5f);
        smoothedGroundNormal = Vector3.Slerp(smoothedGroundNormal, onSurfaceNormal, dt * 10).normalized;

        // The animator's pose and spine position are stored first, because sampling a clip
        // overwrites the bones.
        bool mixing = crossfade < 1f && previousClip != null && currentClip != null;
        Vector3 oldSpine = spine.localPosition, previousSpine = spine.localPosition;
        for (int j = 0; j < bones.Length; j++) animatorRotations[j] = bones[j].localRotation;

        // sample the outgoing clip first, then the current one
        if (mixing)
        {
            // The outgoing clip continues from where it was left plus the time since the switch.
            previousClip.SampleAnimation(rig, previousClipTime + clipTime);
            previousSpine = spine.localPosition;
            for (int j = 0; j < bones.Length; j++) previousClipRotations[j] = bones[j].localRotation;
        }
        (currentClip != null ? currentClip : heldClip).SampleAnimation(rig, currentClip != null ? clipTime : heldClipTime);
        // Each bone blends from the animator's pose to the clip pose by bodyWeight, the clip pose
        // itself crossfading from the outgoing clip.
        for (int j = 0; j < bones.Length; j++)
        {
            Quaternion toPose = mixing ? Quaternion.Slerp(previousClipRotations[j], bones[j].localRotation, crossfade) : bones[j].localRotation;
            bones[j].localRotation = Quaternion.Slerp(animatorRotations[j], toPose, bodyWeight);
        }
        spine.localPosition = Vector3.Lerp(oldSpine, mixing ? Vector3.Lerp(previousSpine, spine.localPosition, crossfade) : spine.localPosition, bodyWeight);

        // turn the body toward the travel direction and tilt it with the ground
        if (lastTravel.sqrMagnitude > 0.01f)
        {
            // Turns the body about the player's position toward the travel direction, in
            // proportion to the weight.
            spine.RotateAround(transform.position, Vector3.up, Vector3.SignedAngle(transform.forward, lastTravel, Vector3.up) * bodyWeight);
        }
        // A partial rotation toward the smoothed ground normal, scaled by weight and tilt level,
        // applied around the ground contact point.
        Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(Vector3.up, smoothedGroundNormal), bodyWeight * tiltLevel).ToAngleAxis(out float edgeAngle, out Vector3 edgeAxis);
        if (edgeAngle > 0.01f) spine.RotateAround(groundPivot, edgeAxis, edgeAngle);

        // Rumble, undulation and the bump spring shift and bend the spine and head, scaled by the
        // pose weight.
        float shake = shakeAmount * bodyWeight, bumpAmount = bump * bodyWeight;
        Vector3 travel = lastTravel.sqrMagnitude > 0.01f ? lastTravel.normalized : transform.forward;
        Vector3 lateral = Vector3.Cross(Vector3.up, travel);
        spine.position += Vector3.up * (rumble * 0.008f * shake + undulation * 0.012f * shake + bumpAmount * 0.45f);
        lowerSpine.rotation = Quaternion.AngleAxis(rumble * 1.6f * shake + bumpAmount * 35f, lateral) * Quaternion.AngleAxis(undulation * 2.2f * shake + rumble2 * 0.9f * shake, travel) * lowerSpine.rotation;
        head.rotation = Quaternion.AngleAxis(-rumble2 * 1.8f * shake - bumpAmount * 20f, lateral) * head.rotation;
    }

    #endregion

    #region Particles

    void EmitDust()
    {
        // The landing flag is consumed here so the burst happens once.
        bool landing = dustLandingBurst;
        dustLandingBurst = false;
        if (!touchingGround && !landing) return;

        float speed = velocity.magnitude;
        Vector3 travel = velocity.sqrMagnitude > 0.01f ? velocity.normalized : transform.forward;
        Vector3 sideways = Vector3.Cross(Vector3.up, travel);
        float density = dustDensity[(int)currentSurface];

        ParticleSystem dust = SlidingCompanyPlugin.dustParticles[(int)currentSurface];
        ParticleSystem bits = null;
        float bitDensity = 0.5f, bitSpeed = 1f, bitCarryMin = 0.5f, bitCarryMax = 0.95f;
        // Metal, wood and grass add a second kind of particle; other surfaces emit dust only.
        switch (currentSurface)
        {
            case SlideSurface.Metal:
                // Negative carries throw sparks against travel, while other bits carry along with
                // it.
                bits = SlidingCompanyPlugin.sparkParticle; bitSpeed = 2.5f; bitCarryMin = -0.4f; bitCarryMax = -0.1f;
                break;
            case SlideSurface.Wood:
                bits = SlidingCompanyPlugin.splinterParticle; bitDensity = 1.0f; bitSpeed = 1.5f;
                break;
            case SlideSurface.Grass:
                bits = SlidingCompanyPlugin.grassParticle;
                break;
        }
        ParticleSystem.EmitParams emit = new() { applyShapeToPosition = false };
        for (int j = 0; j < dustBones.Length; j++)
        {
            Vector3 footPosition = dustBones[j].position;
            // A bone counts only within 0.2 m of ground found below it, and nearer bones emit
            // more: 0.1 m above gives nearness 0.5.
            if (!Physics.Raycast(footPosition + Vector3.up * 0.3f, Vector3.down, out RaycastHit ground, 0.55f, groundMask, QueryTriggerInteraction.Ignore)) continue;
            if (footPosition.y - ground.point.y > 0.2f) continue; // that bone is off the ground
            float nearness = Mathf.Clamp01(1f - (footPosition.y - ground.point.y) / 0.2f); // bones closer to the ground kick up more

            // Fractional particles carry over between frames. Example: 10 m/s, 0.016 s, nearness 1
            // and density 1 add 0.48, so one particle about every other frame; at most 40 per bone
            // per frame.
            dustAccumulated[j] += speed * Time.deltaTime * 3f * nearness * density;
            int count = Mathf.Min((int)dustAccumulated[j] + (landing ? Mathf.RoundToInt(6f * nearness * density) : 0), 40); // one burst when first touching down
            dustAccumulated[j] -= (int)dustAccumulated[j];
            for (int k = 0; k < count; k++)
            {
                emit.position = ground.point + Vector3.up * 0.04f + sideways * Random.Range(-0.08f, 0.08f) + travel * Random.Range(-0.05f, 0.05f); // contact point, not in foot
                emit.velocity = -travel * speed * Random.Range(0.05f, 0.18f) + sideways * Random.Range(-0.6f, 0.6f) + Vector3.up * Random.Range(0.2f, 0.9f) * (0.5f + nearness);
                dust.Emit(emit, 1);
            }

            if (bits == null) continue;
            bitsAccumulated[j] += speed * Time.deltaTime * bitDensity * nearness;
            // Bits use the same carry-over scheme with their own density, capped at 20 per bone
            // per frame.
            count = Mathf.Min((int)bitsAccumulated[j] + (landing ? Mathf.RoundToInt(6f * nearness * bitDensity) : 0), 20);
            bitsAccumulated[j] -= (int)bitsAccumulated[j];
            for (int k = 0; k < count; k++)
            {
                emit.position = ground.point + Vector3.up * 0.1f + sideways * Random.Range(-0.08f, 0.08f);
                emit.velocity = travel * speed * Random.Range(bitCarryMin, bitCarryMax) + (sideways * Random.Range(-1.2f, 1.2f) + Vector3.up * Random.Range(0.8f, 2.6f)) * bitSpeed;
                bits.Emit(emit, 1);
            }
        }
    }

    // splash mud when sliding into quicksand, and smear it on the local player's visor for a moment
    void MudSplash()
    {
        // After the visor timer ends, alpha is eased from 0 to 0.49 over 0.5 s (Lerp clamps, so it
        // sits at 0 before), then the visor is cleared.
        if (mudVisorEndTime > 0f)
        {
            HUDManager.Instance.spitOnCameraAlpha = Mathf.Lerp(0f, 0.49f, (Time.time - mudVisorEndTime) / 0.5f);
            if (Time.time - mudVisorEndTime >= 0.5f) ClearMudFromVisor();
        }

        // A splash needs entry into non-water quicksand this frame, a slide at MudSplashSpeed or
        // above, and 1.5 s since the last one.
        bool inMud = Time.time - timeInQuicksand < 0.2f;
        float speed = velocity.magnitude;
        if (inMud && !wasInQuicksand && sliding && SlideConfig.MudSplashEnabled.Value && speed >= SlideConfig.MudSplashSpeed.Value && Time.time - lastMudSplashTime > 1.5f)
        {
            lastMudSplashTime = Time.time;
            Vector3 travel = velocity.normalized, across = Vector3.Cross(Vector3.up, travel);
            var burst = new ParticleSystem.EmitParams { applyShapeToPosition = false };
            for (int j = 0; j < 45; j++)
            {
                burst.position = transform.position + Vector3.up * 0.2f + travel * Random.Range(0.5f, 1.1f) + across * Random.Range(-0.4f, 0.4f);   // in front of you
                burst.velocity = -travel * speed * Random.Range(0.2f, 0.7f) + across * Random.Range(-2f, 2f) + Vector3.up * Random.Range(2f, 6f);   // fling it back and up
                SlidingCompanyPlugin.mudParticle.Emit(burst, 1);
            }
            slideSFXAudio.PlayOneShot(SoundManager.Instance.waterSplashSFXSmall[Random.Range(0, SoundManager.Instance.waterSplashSFXSmall.Length)], 0.8f);
            if (localPlayer)
            {
                // The local player gets the muddy slippery and steering window, and mud on the
                // visor only when its alpha is at least 0.5. ClearMudFromVisor sets it to 0.5, and
                // the goop color is saved first so it can be put back.
                muddyEndTime = Time.time + SlideConfig.MudSlipSeconds.Value;
                var hud = HUDManager.Instance;
                if (hud.spitOnCameraAlpha >= 0.5f)
                {
                    goopColor = hud.spitOnCameraMat.GetColor("_BaseColor");
                    hud.spitOnCameraMat.SetColor("_BaseColor", new Color32(63, 44, 26, 255));
                    hud.DisplaySpitOnHelmet();
                    mudVisorEndTime = Time.time + SlideConfig.MudVisorSeconds.Value;
                }
            }
            else
            {
                // Remote players show mud through the slime-on-face decals instead.
                player.slimeOnFace = 6f;
                player.slimeOnFaceDecals[0].gameObject.SetActive(true);
                player.slimeOnFaceDecals[1].gameObject.SetActive(true);
            }
        }
        wasInQuicksand = inMud;
    }

    /// <summary>
    /// Restores the visor alpha, hides the helmet goop, puts the saved color back and marks the
    /// visor timer off.
    /// </summary>
    void ClearMudFromVisor()
    {
        HUDManager.Instance.spitOnCameraAlpha = 0.5f;
        HUDManager.Instance.helmetGoop.SetActive(false);
        HUDManager.Instance.spitOnCameraMat.SetColor("_BaseColor", goopColor);
        mudVisorEndTime = 0f;
    }

    #endregion

    #region Camera

    /// <summary>
    /// Shake is built fresh around a clean camera pose captured once, so offsets don't accumulate;
    /// cameraDirty stays set until RestoreCamera.
    /// </summary>
    void UpdateCamera()
    {
        float dt = Time.deltaTime;
        Camera gameplayCamera = player.gameplayCamera;
        float shake = shakeAmount * SlideConfig.CameraShake.Value, bumpAmount = bump * SlideConfig.CameraShake.Value;
        if (!cameraDirty)
        {
            cameraCleanPosition = gameplayCamera.transform.localPosition;
            cameraCleanRotation = gameplayCamera.transform.localRotation;
            cameraDirty = true;
        }
        // shake the camera around its clean pose
        gameplayCamera.transform.localPosition = cameraCleanPosition + new Vector3(rumble2 * 0.006f * shake, rumble * 0.012f * shake + bumpAmount * 0.3f, 0f);
        gameplayCamera.transform.localRotation = cameraCleanRotation * Quaternion.Euler(rumble * 0.7f * shake + bumpAmount * 14f, rumble2 * 0.25f * shake, undulation * 0.9f * shake);

        // Once, turns on HDRP motion blur and the motion vectors it needs on this camera for the
        // speed blur volume.
        if (!cameraEffectsReady)
        {
            cameraEffectsReady = true;
            var cameraData = gameplayCamera.GetComponent<HDAdditionalCameraData>();
            cameraData.customRenderingSettings = true;
            FrameSettingsOverrideMask frameMask = cameraData.renderingPathCustomFrameSettingsOverrideMask;
            frameMask.mask[(uint)FrameSettingsField.MotionBlur] = true; // motion blur for the speed effect
            frameMask.mask[(uint)FrameSettingsField.MotionVectors] = true;  // which needs motion vectors
            cameraData.renderingPathCustomFrameSettingsOverrideMask = frameMask;
            cameraData.renderingPathCustomFrameSettings.SetEnabled(FrameSettingsField.MotionBlur, true);
            cameraData.renderingPathCustomFrameSettings.SetEnabled(FrameSettingsField.MotionVectors, true);
        }

        // Example: effect start 8 and range 8 at 12 m/s give 0.5. It rises at 3 per second and
        // falls at 1.5 per second.
        float targetSpeedEffect = sliding ? Mathf.Clamp01((velocity.magnitude - SlideConfig.SpeedEffectStart.Value) / SlideConfig.SpeedEffectRange.Value) : 0f;
        speedEffect = Mathf.MoveTowards(speedEffect, targetSpeedEffect, dt * (targetSpeedEffect > speedEffect ? 3f : 1.5f));
        gameplayCamera.fieldOfView -= fovBoost; // undo last frame first, we change it every frame
        fovBoost = speedEffect * SlideConfig.FovBoost.Value;
        gameplayCamera.fieldOfView += fovBoost;
        SlidingCompanyPlugin.speedVolume.weight = Mathf.Clamp01(speedEffect * SlideConfig.SpeedBlur.Value);

        // Arms hide during the slide pose unless an object is held.
        bool onAnimation = (sliding || currentClip == SlidingCompanyPlugin.slideInAnimation || currentClip == SlidingCompanyPlugin.slideLoopAnimation) && !player.isHoldingObject;
        // set only on change so the arms' renderer keeps its own hide/show state otherwise
        if (onAnimation != armsHidden)
        {
            // Hiding only happens while the arms are shown, so arms another system hid are not
            // taken over; showing again happens only after this component hid them.
            if (!onAnimation || player.thisPlayerModelArms.enabled)
            {
                player.thisPlayerModelArms.enabled = !onAnimation;
                armsHidden = onAnimation;
            }
        }

        // keep the visor on its target point while the body is posed
        if (sliding || bodyWeight > 0f)
        {
            player.localVisor.position = player.localVisorTargetPoint.position;
            player.localVisor.rotation = player.localVisorTargetPoint.rotation;
        }
    }

    // undo the field of view and camera pose changes
    public void RestoreCamera()
    {
        player.gameplayCamera.fieldOfView -= fovBoost;
        fovBoost = 0f;
        // The clean pose is only applied if one was captured.
        if (cameraDirty)
        {
            player.gameplayCamera.transform.localPosition = cameraCleanPosition;
            player.gameplayCamera.transform.localRotation = cameraCleanRotation;
        }
        cameraDirty = false;
    }

    #endregion

    #endregion

    #region Force and stun networking

    // apply to the local victim, otherwise send it on (clients go through the server)
    static void Knockback(int playerId, Vector3 force)
    {
        PlayerControllerB victim = StartOfRound.Instance.allPlayerScripts[playerId];
        // A local victim stops sliding, leaves special animations, takes the force as external
        // push and gets a big shake above a vertical 10.
        if (victim == GameNetworkManager.Instance.localPlayerController)
        {
            victim.GetComponent<PlayerSlide>().StopSliding();
            victim.CancelSpecialTriggerAnimations();
            victim.externalForceAutoFade += force;
            HUDManager.Instance.ShakeCamera(force.y > 10f ? ScreenShakeType.Big : ScreenShakeType.Small);
            return;
        }
        using FastBufferWriter writer = new FastBufferWriter(32, Unity.Collections.Allocator.Temp);
        writer.WriteValueSafe(playerId);
        writer.WriteValueSafe(force);
        NetworkManager.Singleton.CustomMessagingManager.SendNamedMessage("SlidingCompany.Knockback", NetworkManager.Singleton.IsServer ? victim.actualClientId : 0, writer, NetworkDelivery.Reliable);
    }

    /// <summary>
    /// Drops messages with an invalid player index before acting on them.
    /// </summary>
    public static void OnKnockbackMessage(ulong senderId, FastBufferReader reader)
    {
        reader.ReadValueSafe(out int playerId);
        reader.ReadValueSafe(out Vector3 force);
        if (!IsPlayerIndex(playerId)) return;
        Knockback(playerId, force);
    }

    static bool IsPlayerIndex(int playerId)
    {
        PlayerControllerB[] players = StartOfRound.Instance.allPlayerScripts;
        return players != null && playerId >= 0 && playerId < players.Length && players[playerId] != null;
    }

    /// <summary>
    /// Ulong plus int fit the 16-byte buffer. The server broadcasts to all clients; a client sends
    /// to the server, which rebroadcasts.
    /// </summary>
    static void SendStun(ulong enemyNetworkId, int stunnedByPlayer)
    {
        using FastBufferWriter writer = new FastBufferWriter(16, Unity.Collections.Allocator.Temp);
        writer.WriteValueSafe(enemyNetworkId);
        writer.WriteValueSafe(stunnedByPlayer);
        if (NetworkManager.Singleton.IsServer) NetworkManager.Singleton.CustomMessagingManager.SendNamedMessageToAll("SlidingCompany.Stun", writer, NetworkDelivery.Reliable);
        else NetworkManager.Singleton.CustomMessagingManager.SendNamedMessage("SlidingCompany.Stun", NetworkManager.ServerClientId, writer, NetworkDelivery.Reliable);
    }

    /// <summary>
    /// The server ignores messages from itself and rebroadcasts the rest; each receiver then stuns
    /// the spawned enemy if it is alive.
    /// </summary>
    public static void OnStunMessage(ulong senderId, FastBufferReader reader)
    {
        reader.ReadValueSafe(out ulong enemyNetworkId);
        reader.ReadValueSafe(out int stunnedByPlayer);
        if (!IsPlayerIndex(stunnedByPlayer)) return;
        if (NetworkManager.Singleton.IsServer)
        {
            if (senderId == NetworkManager.Singleton.LocalClientId) return;
            SendStun(enemyNetworkId, stunnedByPlayer);
        }
        if (NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(enemyNetworkId, out NetworkObject networkObject) && networkObject.TryGetComponent(out EnemyAI enemy) && !enemy.isEnemyDead)
            enemy.SetEnemyStunned(true, SlideConfig.EnemyStunSeconds.Value, StartOfRound.Instance.allPlayerScripts[stunnedByPlayer]);
    }
    #endregion

    /// <summary>
    /// Bones that emit dust when close to the ground; Start matches them by name.
    /// </summary>
    static string[] dustBoneNames = { "foot.L", "foot.R", "toe.L", "toe.R", "shin.L", "shin.R", "hand.L", "hand.R", "spine", "thigh.L", "thigh.R", "arm.L_lower", "arm.R_lower" };
    /// <summary>
    /// Shared results buffer for the enemy overlap, limiting each check to 32 colliders.
    /// </summary>
    static Collider[] hitColliders = new Collider[32];
    /// <summary>
    /// One test slopes instance shared by all players, made on first use.
    /// </summary>
    static GameObject testSlopes;
}
