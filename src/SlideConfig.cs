/*
 * Declares the mod's tuning values as static CSync entries, each bound to a section and key of the
 * BepInEx config file passed to the constructor. Fields marked [SyncedEntryField] are declared one
 * by one. Four arrays hold one entry per SlideSurface name; these are bound in a loop from a
 * default table and added to EntryContainer by hand. Every static is null until the constructor
 * runs, so reading .Value before a SlideConfig exists throws NullReferenceException. All binding
 * finishes before ConfigManager.Register is called, so the registered instance already carries
 * every entry.
 */
using BepInEx.Configuration;
using CSync.Extensions;
using CSync.Lib;

/// <summary>
/// All entries are static and shared by every instance. Building a second SlideConfig rebinds each
/// field and replaces the entries the first one stored.
/// </summary>
public class SlideConfig : SyncedConfig2<SlideConfig>
{
    /// <summary>
    /// Fields from here to BrakeStrength are bound in the "Slide" section. The key written to the
    /// file is the string given to BindSyncedEntry, which is not always the field name; TurnRate,
    /// for one, is saved as "TurnRateDegrees".
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> MinStartSpeed;
    [SyncedEntryField] public static SyncedEntry<float> EntryBoost;
    /// <summary>
    /// Its description defines the cap as this multiple of sprint speed plus 1 m/s. With
    /// DefaultSprintSpeed at 7, the defaults give 1.3 × 7 + 1 = 10.1 m/s.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> EntrySpeedCap;
    [SyncedEntryField] public static SyncedEntry<float> MomentumLoss;
    [SyncedEntryField] public static SyncedEntry<float> DownhillAcceleration;
    [SyncedEntryField] public static SyncedEntry<float> UphillDeceleration;
    [SyncedEntryField] public static SyncedEntry<float> DownhillDrag;
    [SyncedEntryField] public static SyncedEntry<float> MaxSlideSpeed;
    /// <summary>
    /// At the defaults, EndSpeed (3.1) sits below MinStartSpeed (5), so a slide begun at the
    /// minimum speed has 1.9 m/s to lose before this threshold.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> EndSpeed;
    [SyncedEntryField] public static SyncedEntry<float> MinSlideTime;
    [SyncedEntryField] public static SyncedEntry<float> CancelDelay;
    [SyncedEntryField] public static SyncedEntry<float> SprintGrace;
    [SyncedEntryField] public static SyncedEntry<float> MaxAirTime;
    [SyncedEntryField] public static SyncedEntry<float> TurnRate;
    [SyncedEntryField] public static SyncedEntry<float> LookAroundDegrees;
    [SyncedEntryField] public static SyncedEntry<float> LookUpDownDegrees;
    [SyncedEntryField] public static SyncedEntry<float> DriftMouseSpeed;
    [SyncedEntryField] public static SyncedEntry<float> DriftStrength;
    [SyncedEntryField] public static SyncedEntry<float> DriftMaxRate;
    [SyncedEntryField] public static SyncedEntry<float> DriftSpeedLoss;
    [SyncedEntryField] public static SyncedEntry<float> SurfaceEffect;
    [SyncedEntryField] public static SyncedEntry<float> Cooldown;
    [SyncedEntryField] public static SyncedEntry<float> JumpCarry;
    [SyncedEntryField] public static SyncedEntry<float> NoiseRange;
    [SyncedEntryField] public static SyncedEntry<float> NoiseLoudness;
    [SyncedEntryField] public static SyncedEntry<float> NoiseInterval;
    [SyncedEntryField] public static SyncedEntry<float> OtherPlayerSlideSpeed;
    /// <summary>
    /// DefaultSprintSpeed (7) and MaxSprintSpeed (16) both feed the sprint speed that EntrySpeedCap
    /// and DamageVsRunSpeed are multiplied against, according to their descriptions.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> DefaultSprintSpeed;
    [SyncedEntryField] public static SyncedEntry<float> MaxSprintSpeed;
    [SyncedEntryField] public static SyncedEntry<float> SlowBumpSpeed;
    [SyncedEntryField] public static SyncedEntry<float> BrakeStrength;

    /// <summary>
    /// Bound in the "Stamina" section, under the shorter keys "StartCost" and "DrainPerSecond" for
    /// the first two fields.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> StaminaStartCost;
    [SyncedEntryField] public static SyncedEntry<float> StaminaDrain;
    [SyncedEntryField] public static SyncedEntry<float> ExhaustedBelow;
    [SyncedEntryField] public static SyncedEntry<float> ExhaustedSlopeGain;
    [SyncedEntryField] public static SyncedEntry<float> ExhaustedFriction;

    /// <summary>
    /// Fields from here to ImpactShake are bound in "Impact". The hit speeds and damages form two
    /// ranges: 5 to 15 damage up to LightHitSpeed 9, and 100 at UltraHitSpeed 30.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> DamageStartSpeed;
    [SyncedEntryField] public static SyncedEntry<float> DamageVsRunSpeed;
    [SyncedEntryField] public static SyncedEntry<float> LightHitSpeed;
    [SyncedEntryField] public static SyncedEntry<float> UltraHitSpeed;
    [SyncedEntryField] public static SyncedEntry<float> LightHitMinDamage;
    [SyncedEntryField] public static SyncedEntry<float> LightHitMaxDamage;
    [SyncedEntryField] public static SyncedEntry<float> UltraHitDamage;
    /// <summary>
    /// The tree entries combine a speed threshold (20), a carried weight in pounds (25) and a
    /// fraction of speed lost (0.75), so a qualifying 24 m/s impact would leave 6 m/s by that
    /// fraction.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> TreeBreakSpeed;
    [SyncedEntryField] public static SyncedEntry<float> TreeSpeedLoss;
    [SyncedEntryField] public static SyncedEntry<float> TreeBreakMinWeight;
    [SyncedEntryField] public static SyncedEntry<float> DoorOpenSpeed;
    /// <summary>
    /// Saved under the key "LockedDoorBashSpeed", so the file name and field name differ here.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> DoorBashSpeed;
    [SyncedEntryField] public static SyncedEntry<float> DoorOpenSpeedLoss;
    [SyncedEntryField] public static SyncedEntry<float> DoorBashSpeedLoss;
    [SyncedEntryField] public static SyncedEntry<float> DoorTriggerDistance;
    [SyncedEntryField] public static SyncedEntry<float> DoorOpenAnimSpeed;
    /// <summary>
    /// An int entry, saved under "LockedDoorBashDamage"; unlike the float damages above, fractional
    /// values cannot be stored.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<int> DoorBashDamage;
    [SyncedEntryField] public static SyncedEntry<float> DoorBashNoiseRange;
    [SyncedEntryField] public static SyncedEntry<float> DoorBashNoiseLoudness;
    [SyncedEntryField] public static SyncedEntry<float> ImpactShake;

    /// <summary>
    /// A string entry restricted to "Knockback", "Damage" or "Off" by the AcceptableValueList given
    /// at binding.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<string> PlayerHitMode;
    [SyncedEntryField] public static SyncedEntry<float> PlayerHitSpeed;
    [SyncedEntryField] public static SyncedEntry<float> PlayerHitReach;
    [SyncedEntryField] public static SyncedEntry<float> PlayerHitWidth;
    [SyncedEntryField] public static SyncedEntry<int> PlayerHitDamage;
    [SyncedEntryField] public static SyncedEntry<float> PlayerKnockbackPower;
    /// <summary>
    /// A string entry restricted to "Stun", "Damage" or "Off", in the "Hits" section with the
    /// player hit entries.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<string> EnemyHitMode;
    [SyncedEntryField] public static SyncedEntry<float> EnemyHitSpeed;
    [SyncedEntryField] public static SyncedEntry<int> EnemyHitDamage;
    [SyncedEntryField] public static SyncedEntry<float> EnemyStunSeconds;
    [SyncedEntryField] public static SyncedEntry<float> HitCooldown;
    [SyncedEntryField] public static SyncedEntry<float> HitSpeedLoss;

    /// <summary>
    /// Bound in the "Bounce" section under short keys: "Enabled", "MinAngle", "MaxSpeed",
    /// "SpeedKeptSteep" and "SpeedKeptGlancing".
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<bool> BounceEnabled;
    [SyncedEntryField] public static SyncedEntry<float> BounceMinAngle;
    [SyncedEntryField] public static SyncedEntry<float> BounceMaxSpeed;
    [SyncedEntryField] public static SyncedEntry<float> BounceKeepSteep;
    [SyncedEntryField] public static SyncedEntry<float> BounceKeepGlancing;

    /// <summary>
    /// Both string entries default to the same text "ForceSlide", one matched against a collider
    /// tag and one against names, per their descriptions.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<string> ForceSlideTag;
    [SyncedEntryField] public static SyncedEntry<string> ForceSlideNameMarker;
    [SyncedEntryField] public static SyncedEntry<float> ForceSlideMinSpeed;

    /// <summary>
    /// Fields from here to TripChancePerSecond are bound in "Combo". AutoStandUp, though declared
    /// among them, is bound in "Slide".
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> JumpComboSpeed;
    [SyncedEntryField] public static SyncedEntry<float> JumpComboHigher;
    [SyncedEntryField] public static SyncedEntry<float> JumpComboFurther;
    [SyncedEntryField] public static SyncedEntry<float> JumpBoostTime;
    [SyncedEntryField] public static SyncedEntry<float> DodgeSpeed;
    [SyncedEntryField] public static SyncedEntry<float> SlipDrag;
    [SyncedEntryField] public static SyncedEntry<float> SlipSlopeGain;
    [SyncedEntryField] public static SyncedEntry<float> SlipSteer;
    [SyncedEntryField] public static SyncedEntry<float> SlipSteerSpike;
    [SyncedEntryField] public static SyncedEntry<float> SlipWobble;
    [SyncedEntryField] public static SyncedEntry<float> SlipLockTime;
    /// <summary>
    /// Declared in this group but bound in the "Slide" section beside SlowBumpSpeed, whose
    /// description ties the two together.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<bool> AutoStandUp;
    /// <summary>
    /// Saved under the key "SlimeTripChancePerSecond".
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> TripChancePerSecond;

    /// <summary>
    /// Bound in "Weight" under keys that state the unit of weight, such as "MomentumLossPer50lb".
    /// WeightStamina alone is per 100 lb ("StaminaDrainPer100lb").
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> WeightFriction;
    [SyncedEntryField] public static SyncedEntry<float> WeightSlopeLoss;
    [SyncedEntryField] public static SyncedEntry<float> WeightSpeedDrag;
    [SyncedEntryField] public static SyncedEntry<float> WeightSpeedCap;
    [SyncedEntryField] public static SyncedEntry<float> WeightUphill;
    [SyncedEntryField] public static SyncedEntry<float> WeightStamina;

    /// <summary>
    /// Bound in the "Effects" section. The two LoopCutoff values are low-pass frequencies in Hz,
    /// spanning 900 to 18000 at the defaults.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> StartSoundVolume;
    [SyncedEntryField] public static SyncedEntry<float> LandingVolume;
    [SyncedEntryField] public static SyncedEntry<float> GritVolumeSlow;
    [SyncedEntryField] public static SyncedEntry<float> GritVolumeFast;
    [SyncedEntryField] public static SyncedEntry<float> LoopCutoffSlow;
    [SyncedEntryField] public static SyncedEntry<float> LoopCutoffFast;

    /// <summary>
    /// Bound in the "Mud" section. Its "Enabled" key shares a name with the Bounce one; the two
    /// stay separate because their sections differ.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<bool> MudSplashEnabled;
    [SyncedEntryField] public static SyncedEntry<float> MudSplashSpeed;
    [SyncedEntryField] public static SyncedEntry<float> MudVisorSeconds;
    [SyncedEntryField] public static SyncedEntry<float> MudSlipSeconds;
    [SyncedEntryField] public static SyncedEntry<float> MudSlipperiness;
    [SyncedEntryField] public static SyncedEntry<float> MudSteer;

    /// <summary>
    /// Bound in the "Shake" section. BumpSpeedLoss is a fraction, so at 0.012 a hard bump at 20 m/s
    /// takes about 0.24 m/s.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> BodyShake;
    [SyncedEntryField] public static SyncedEntry<float> CameraShake;
    [SyncedEntryField] public static SyncedEntry<float> BumpsPerMeter;
    [SyncedEntryField] public static SyncedEntry<float> BumpSpeedLoss;

    /// <summary>
    /// Bound in "Camera"; FovBoost is saved as "SpeedFovBoost". By their descriptions, the effects
    /// start at SpeedEffectStart and reach full strength SpeedEffectRange above it, which is 4 + 16
    /// = 20 m/s at the defaults.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<float> FovBoost;
    [SyncedEntryField] public static SyncedEntry<float> SpeedBlur;
    [SyncedEntryField] public static SyncedEntry<float> SpeedEffectStart;
    [SyncedEntryField] public static SyncedEntry<float> SpeedEffectRange;
    /// <summary>
    /// An int entry declared with the camera fields but bound in the "Impact" section.
    /// </summary>
    [SyncedEntryField] public static SyncedEntry<int> MinHealthLeft;

    /// <summary>
    /// The four surface arrays have no [SyncedEntryField], so their entries are added to
    /// EntryContainer by hand in the loop below. Their length of 11 must match the number of
    /// SlideSurface names and the rows of the table below.
    /// </summary>
    public static SyncedEntry<float>[] SurfaceFriction = new SyncedEntry<float>[11];
    public static SyncedEntry<float>[] SurfaceSlopeGain = new SyncedEntry<float>[11];
    /// <summary>
    /// Slot i holds the entry for the i-th name from Enum.GetNames. A slot therefore matches a
    /// surface's underlying value only when SlideSurface numbers its members 0 through 10 in order.
    /// </summary>
    public static SyncedEntry<float>[] SurfaceEntrySpeed = new SyncedEntry<float>[11];
    public static SyncedEntry<float>[] SurfaceRoughness = new SyncedEntry<float>[11];

    /// <summary>
    /// Must run before any code reads these statics, since every field is assigned here. CSync
    /// receives the string passed to the base constructor as this config's identifier.
    /// </summary>
    public SlideConfig(ConfigFile cfg) : base("CyveDex.SlidingCompany")
    {
        // Each call binds a config entry by section, key and default, and the default is used when
        // the file has no value for that key. Entries given a plain string description carry no
        // acceptable-value range, so any float written in the file is taken as is.
        MinStartSpeed = cfg.BindSyncedEntry("Slide", "MinStartSpeed", 5f, "Horizontal speed needed to start a slide (m/s).");
        EntryBoost = cfg.BindSyncedEntry("Slide", "EntryBoost", 0.95f, "Speed multiplier when the slide starts.");
        EntrySpeedCap = cfg.BindSyncedEntry("Slide", "EntrySpeedCap", 1.3f, "Entry speed can't go over this multiple of your sprint speed (plus 1 m/s).");
        MomentumLoss = cfg.BindSyncedEntry("Slide", "MomentumLoss", 2.4f, "Speed lost per second on flat ground.");
        DownhillAcceleration = cfg.BindSyncedEntry("Slide", "DownhillAcceleration", 20f, "How hard slopes speed you up going downhill.");
        UphillDeceleration = cfg.BindSyncedEntry("Slide", "UphillDeceleration", 16f, "How hard slopes slow you down going uphill.");
        DownhillDrag = cfg.BindSyncedEntry("Slide", "DownhillDrag", 0.5f, "Light players only lose this fraction of MomentumLoss going downhill.");
        MaxSlideSpeed = cfg.BindSyncedEntry("Slide", "MaxSlideSpeed", 35f, "Speed cap while sliding (m/s).");
        EndSpeed = cfg.BindSyncedEntry("Slide", "EndSpeed", 3.1f, "Slide ends below this speed.");
        MinSlideTime = cfg.BindSyncedEntry("Slide", "MinSlideTime", 0.2f, "A slide lasts at least this long before EndSpeed can end it.");
        CancelDelay = cfg.BindSyncedEntry("Slide", "CancelDelay", 0.15f, "Seconds into a slide before you can cancel it.");
        SprintGrace = cfg.BindSyncedEntry("Slide", "SprintGrace", 0.25f, "You can still start a slide this many seconds after you stopped sprinting.");
        MaxAirTime = cfg.BindSyncedEntry("Slide", "MaxAirTime", 1f, "Slide ends after this many seconds in the air.");
        // The file key "TurnRateDegrees" differs from the field name. Renaming the field keeps
        // saved values, but changing this key string does not.
        TurnRate = cfg.BindSyncedEntry("Slide", "TurnRateDegrees", 40f, "How fast A/D turn the slide (degrees per second).");
        LookAroundDegrees = cfg.BindSyncedEntry("Slide", "LookAroundDegrees", 130f, "How far you can look left/right from the slide direction before it drags the slide around.");
        LookUpDownDegrees = cfg.BindSyncedEntry("Slide", "LookUpDownDegrees", 35f, "How far you can look up/down while sliding.");
        DriftMouseSpeed = cfg.BindSyncedEntry("Slide", "DriftMouseSpeed", 1500f, "Mouse speed (pixels/second) above which flicking sideways makes you drift.");
        DriftStrength = cfg.BindSyncedEntry("Slide", "DriftStrength", 0.04f, "How hard a mouse flick turns the slide.");
        DriftMaxRate = cfg.BindSyncedEntry("Slide", "DriftMaxRate", 400f, "Fastest a drift can turn you (degrees per second).");
        DriftSpeedLoss = cfg.BindSyncedEntry("Slide", "DriftSpeedLoss", 0.0025f, "Speed lost while drifting, per degree of turn.");
        SurfaceEffect = cfg.BindSyncedEntry("Slide", "SurfaceEffect", 1f, "How much the surface matters (0 = every surface the same).");
        Cooldown = cfg.BindSyncedEntry("Slide", "Cooldown", 0.1f, "Minimum seconds between slides.");
        JumpCarry = cfg.BindSyncedEntry("Slide", "JumpCarry", 0.8f, "Fraction of slide speed kept when you jump out of a slide.");
        NoiseRange = cfg.BindSyncedEntry("Slide", "NoiseRange", 14f, "How far enemies can hear a slide.");
        NoiseLoudness = cfg.BindSyncedEntry("Slide", "NoiseLoudness", 0.55f, "How loud a slide is to enemies.");
        NoiseInterval = cfg.BindSyncedEntry("Slide", "NoiseInterval", 0.5f, "Seconds between slide noises.");
        OtherPlayerSlideSpeed = cfg.BindSyncedEntry("Slide", "OtherPlayerSlideSpeed", 4.2f, "A crouching player faster than this is shown as sliding on other clients.");
        DefaultSprintSpeed = cfg.BindSyncedEntry("Slide", "DefaultSprintSpeed", 7f, "Sprint speed assumed until a player has been seen sprinting.");
        MaxSprintSpeed = cfg.BindSyncedEntry("Slide", "MaxSprintSpeed", 16f, "Highest sprint speed that counts for EntrySpeedCap and DamageVsRunSpeed.");
        // Bound here in "Slide" even though the field is declared with the Combo group.
        AutoStandUp = cfg.BindSyncedEntry("Slide", "AutoStandUp", true, "Stand up when a slide runs out of speed or you bump into a player slower than SlowBumpSpeed.");
        SlowBumpSpeed = cfg.BindSyncedEntry("Slide", "SlowBumpSpeed", 5f, "Bumping into a player slower than this ends your slide, if AutoStandUp is on.");
        BrakeStrength = cfg.BindSyncedEntry("Slide", "BrakeStrength", 4f, "Extra speed lost per second while holding BrakeKey.");

        StaminaStartCost = cfg.BindSyncedEntry("Stamina", "StartCost", 0.04f, "Stamina taken when a slide starts.");
        StaminaDrain = cfg.BindSyncedEntry("Stamina", "DrainPerSecond", 0.16f, "Stamina drained per second while sliding.");
        ExhaustedBelow = cfg.BindSyncedEntry("Stamina", "ExhaustedBelow", 0.1f, "The slide gets slow and heavy below this much stamina.");
        ExhaustedSlopeGain = cfg.BindSyncedEntry("Stamina", "ExhaustedSlopeGain", 0.08f, "With no stamina, slopes give only this fraction of their boost.");
        ExhaustedFriction = cfg.BindSyncedEntry("Stamina", "ExhaustedFriction", 3f, "With no stamina, you lose speed this many times faster.");

        DamageStartSpeed = cfg.BindSyncedEntry("Impact", "DamageStartSpeed", 6f, "Minimum head-on speed for wall damage.");
        DamageVsRunSpeed = cfg.BindSyncedEntry("Impact", "DamageVsRunSpeed", 1.5f, "Wall hits only hurt above this multiple of your sprint speed.");
        LightHitSpeed = cfg.BindSyncedEntry("Impact", "LightHitSpeed", 9f, "Speed where a light hit reaches LightHitMaxDamage.");
        UltraHitSpeed = cfg.BindSyncedEntry("Impact", "UltraHitSpeed", 30f, "Speed where a hit reaches UltraHitDamage.");
        LightHitMinDamage = cfg.BindSyncedEntry("Impact", "LightHitMinDamage", 5f, "Damage of the lightest hit that hurts.");
        LightHitMaxDamage = cfg.BindSyncedEntry("Impact", "LightHitMaxDamage", 15f, "Damage at LightHitSpeed.");
        UltraHitDamage = cfg.BindSyncedEntry("Impact", "UltraHitDamage", 100f, "Damage at UltraHitSpeed.");
        // An int floor on health after a slide crash, bound in "Impact" though declared with the
        // Camera fields.
        MinHealthLeft = cfg.BindSyncedEntry("Impact", "MinHealthLeft", 1, "A slide crash never takes you below this much health.");
        TreeBreakSpeed = cfg.BindSyncedEntry("Impact", "TreeBreakSpeed", 20f, "Head-on speed needed to smash through a tree.");
        TreeSpeedLoss = cfg.BindSyncedEntry("Impact", "TreeSpeedLoss", 0.75f, "Fraction of speed lost smashing through a tree.");
        TreeBreakMinWeight = cfg.BindSyncedEntry("Impact", "TreeBreakMinWeight", 25f, "Pounds you must carry to smash through a tree.");
        DoorOpenSpeed = cfg.BindSyncedEntry("Impact", "DoorOpenSpeed", 6f, "Speed at which sliding into a door opens it.");
        // Saved as "LockedDoorBashSpeed". The default of 15 sits above DoorOpenSpeed (6), so a
        // slide fast enough to bash a locked door is also past the opening speed.
        DoorBashSpeed = cfg.BindSyncedEntry("Impact", "LockedDoorBashSpeed", 15f, "Speed at which sliding into a locked door bashes it open.");
        DoorOpenSpeedLoss = cfg.BindSyncedEntry("Impact", "DoorOpenSpeedLoss", 0.15f, "Fraction of speed lost opening a door.");
        DoorBashSpeedLoss = cfg.BindSyncedEntry("Impact", "DoorBashSpeedLoss", 0.4f, "Fraction of speed lost bashing a locked door.");
        DoorTriggerDistance = cfg.BindSyncedEntry("Impact", "DoorTriggerDistance", 1f, "How far ahead doors open for you while sliding fast enough.");
        DoorOpenAnimSpeed = cfg.BindSyncedEntry("Impact", "DoorOpenAnimSpeed", 2.5f, "How much faster doors swing open when a slide opens them.");
        DoorBashDamage = cfg.BindSyncedEntry("Impact", "LockedDoorBashDamage", 20, "Damage you take bashing a locked door.");
        DoorBashNoiseRange = cfg.BindSyncedEntry("Impact", "DoorBashNoiseRange", 30f, "How far enemies can hear a door being bashed.");
        DoorBashNoiseLoudness = cfg.BindSyncedEntry("Impact", "DoorBashNoiseLoudness", 1f, "How loud a door being bashed is to enemies.");
        ImpactShake = cfg.BindSyncedEntry("Impact", "ImpactShake", 1f, "How hard crashes, doors and hits jolt you.");

        // BepInEx clamps a value not in the list to the list's first item. An unrecognised or
        // differently cased entry such as "damage" therefore becomes "Knockback", not the default
        // "Damage".
        PlayerHitMode = cfg.BindSyncedEntry("Hits", "PlayerHitMode", "Damage", new ConfigDescription("What happens to players you slide into.", new AcceptableValueList<string>("Knockback", "Damage", "Off")));
        PlayerHitSpeed = cfg.BindSyncedEntry("Hits", "PlayerHitSpeed", 8f, "Above this speed hits launch players into the air, and in Damage mode hurt them.");
        PlayerHitReach = cfg.BindSyncedEntry("Hits", "PlayerHitReach", 1f, "How far ahead a player can be and still get hit.");
        PlayerHitWidth = cfg.BindSyncedEntry("Hits", "PlayerHitWidth", 0.5f, "How far to the side a player can be and still get hit.");
        PlayerHitDamage = cfg.BindSyncedEntry("Hits", "PlayerHitDamage", 15, "Damage to a player in Damage mode (up to 2x at top speed).");
        PlayerKnockbackPower = cfg.BindSyncedEntry("Hits", "PlayerKnockbackPower", 12f, "How hard players you slide into get thrown.");
        // By the same clamping, any value outside the list falls back to "Stun", which is also the
        // default here.
        EnemyHitMode = cfg.BindSyncedEntry("Hits", "EnemyHitMode", "Stun", new ConfigDescription("What happens to monsters you slide into.", new AcceptableValueList<string>("Stun", "Damage", "Off")));
        EnemyHitSpeed = cfg.BindSyncedEntry("Hits", "EnemyHitSpeed", 9f, "Speed needed to hit a monster.");
        EnemyHitDamage = cfg.BindSyncedEntry("Hits", "EnemyHitDamage", 1, "Damage to a monster in Damage mode (a shovel hit is 1).");
        EnemyStunSeconds = cfg.BindSyncedEntry("Hits", "EnemyStunSeconds", 1.5f, "Stun time in Stun mode.");
        HitCooldown = cfg.BindSyncedEntry("Hits", "HitCooldown", 1f, "Seconds before the same player or monster can be hit again.");
        HitSpeedLoss = cfg.BindSyncedEntry("Hits", "HitSpeedLoss", 0.3f, "Fraction of speed lost when you ram someone.");

        // Bounce settings go in their own section. At the defaults, a hit more than 35 degrees
        // from straight-on below 22 m/s keeps between 55% and 90% of its speed, per the
        // descriptions.
        BounceEnabled = cfg.BindSyncedEntry("Bounce", "Enabled", true, "Bounce off walls you hit at an angle instead of crashing.");
        BounceMinAngle = cfg.BindSyncedEntry("Bounce", "MinAngle", 35f, "Hits more than this many degrees from straight-on bounce off.");
        BounceMaxSpeed = cfg.BindSyncedEntry("Bounce", "MaxSpeed", 22f, "Above this speed you crash instead of bouncing.");
        BounceKeepSteep = cfg.BindSyncedEntry("Bounce", "SpeedKeptSteep", 0.55f, "Speed kept bouncing at the steepest angle.");
        BounceKeepGlancing = cfg.BindSyncedEntry("Bounce", "SpeedKeptGlancing", 0.9f, "Speed kept just grazing a wall.");

        ForceSlideTag = cfg.BindSyncedEntry("ForceSlide", "Tag", "ForceSlide", "Colliders with this tag force anyone on them to slide.");
        ForceSlideNameMarker = cfg.BindSyncedEntry("ForceSlide", "NameMarker", "ForceSlide", "Colliders (or parents) with this in their name force sliding.");
        ForceSlideMinSpeed = cfg.BindSyncedEntry("ForceSlide", "MinSpeed", 4f, "Minimum slide speed on ForceSlide surfaces.");

        JumpComboSpeed = cfg.BindSyncedEntry("Combo", "JumpComboSpeed", 8f, "Slide speed above which jumping out of a slide gets a bonus.");
        JumpComboHigher = cfg.BindSyncedEntry("Combo", "JumpComboHigher", 0.45f, "Extra jump force at top slide speed.");
        JumpComboFurther = cfg.BindSyncedEntry("Combo", "JumpComboFurther", 0.5f, "Extra forward carry at top slide speed.");
        JumpBoostTime = cfg.BindSyncedEntry("Combo", "JumpBoostTime", 0.8f, "Seconds the extra jump force stays on.");
        DodgeSpeed = cfg.BindSyncedEntry("Combo", "DodgeSpeed", 9f, "Sliding this fast lets you slip through Forest Giant and Old Bird grabs.");
        SlipDrag = cfg.BindSyncedEntry("Combo", "SlipDrag", 1.6f, "How much faster a slip loses speed than a slide.");
        SlipSlopeGain = cfg.BindSyncedEntry("Combo", "SlipSlopeGain", 0.3f, "Fraction of the downhill boost you get while slipping.");
        SlipSteer = cfg.BindSyncedEntry("Combo", "SlipSteer", 0.15f, "Steering strength while slipping.");
        SlipSteerSpike = cfg.BindSyncedEntry("Combo", "SlipSteerSpike", 2.2f, "How hard steering randomly bites while slipping.");
        SlipWobble = cfg.BindSyncedEntry("Combo", "SlipWobble", 35f, "How much a slip wanders around (degrees/second).");
        SlipLockTime = cfg.BindSyncedEntry("Combo", "SlipLockTime", 0.8f, "Seconds after slipping before you can jump or crouch out.");
        // The field name drops the "Slime" prefix that the saved key "SlimeTripChancePerSecond"
        // carries.
        TripChancePerSecond = cfg.BindSyncedEntry("Combo", "SlimeTripChancePerSecond", 0.6f, "Chance per second of tripping while sprinting over slime.");

        // The key names scale each value per 50 lb, except the stamina one, which is per 100 lb.
        WeightFriction = cfg.BindSyncedEntry("Weight", "MomentumLossPer50lb", 2.5f, "How much weight drags a slide.");
        WeightSlopeLoss = cfg.BindSyncedEntry("Weight", "SlopeGainLossPer50lb", 0.35f, "How much weight shrinks what slopes give you.");
        WeightSpeedDrag = cfg.BindSyncedEntry("Weight", "SpeedDragPer50lb", 0.25f, "Heavy players brake harder the faster they go.");
        WeightSpeedCap = cfg.BindSyncedEntry("Weight", "TopSpeedLossPer50lb", 1f, "How much weight lowers your top slide speed.");
        WeightUphill = cfg.BindSyncedEntry("Weight", "UphillPer50lb", 0.6f, "Extra uphill slowdown per 50 lb.");
        WeightStamina = cfg.BindSyncedEntry("Weight", "StaminaDrainPer100lb", 1f, "Extra stamina drain per 100 lb.");

        StartSoundVolume = cfg.BindSyncedEntry("Effects", "StartSoundVolume", 1f, "Volume of the slide start sound.");
        LandingVolume = cfg.BindSyncedEntry("Effects", "LandingVolume", 0.5f, "Volume of the thud when you drop into a slide.");
        GritVolumeSlow = cfg.BindSyncedEntry("Effects", "GritVolumeSlow", 0.12f, "Volume of foot drag sounds at low speed.");
        GritVolumeFast = cfg.BindSyncedEntry("Effects", "GritVolumeFast", 0.35f, "Volume of foot drag sounds at high speed.");
        // LoopCutoffSlow and LoopCutoffFast are the two ends of the low-pass range, described as
        // applying near a stop and at full speed.
        LoopCutoffSlow = cfg.BindSyncedEntry("Effects", "LoopCutoffSlow", 900f, "Low-pass of the sliding sound when nearly stopped (Hz).");
        LoopCutoffFast = cfg.BindSyncedEntry("Effects", "LoopCutoffFast", 18000f, "Low-pass of the sliding sound at full speed (Hz).");

        MudSplashEnabled = cfg.BindSyncedEntry("Mud", "Enabled", true, "Sliding into quicksand fast sprays mud at you.");
        MudSplashSpeed = cfg.BindSyncedEntry("Mud", "SplashSpeed", 6f, "Speed needed to splash.");
        MudVisorSeconds = cfg.BindSyncedEntry("Mud", "VisorSeconds", 1f, "Seconds the mud blocks your visor.");
        MudSlipSeconds = cfg.BindSyncedEntry("Mud", "SlipSeconds", 3f, "Seconds you stay slippery after a splash.");
        MudSlipperiness = cfg.BindSyncedEntry("Mud", "Slipperiness", 3f, "How slippery you are on foot after a splash.");
        MudSteer = cfg.BindSyncedEntry("Mud", "SteerWhileSlippery", 0.5f, "Steering strength while slippery.");

        BodyShake = cfg.BindSyncedEntry("Shake", "BodyShake", 1.105f, "How much the body shakes while sliding.");
        CameraShake = cfg.BindSyncedEntry("Shake", "CameraShake", 1.105f, "How much the camera shakes while sliding.");
        BumpsPerMeter = cfg.BindSyncedEntry("Shake", "BumpsPerMeter", 0.9f, "How often you hit bumps on rough ground.");
        BumpSpeedLoss = cfg.BindSyncedEntry("Shake", "BumpSpeedLoss", 0.012f, "Fraction of speed a hard bump takes off.");

        FovBoost = cfg.BindSyncedEntry("Camera", "SpeedFovBoost", 12f, "Extra field of view at full slide speed.");
        SpeedBlur = cfg.BindSyncedEntry("Camera", "SpeedBlur", 1f, "Strength of the motion blur and vignette while sliding fast.");
        SpeedEffectStart = cfg.BindSyncedEntry("Camera", "SpeedEffectStart", 4f, "Speed where the FOV boost and blur start.");
        SpeedEffectRange = cfg.BindSyncedEntry("Camera", "SpeedEffectRange", 16f, "How many m/s above SpeedEffectStart they reach full strength.");

        // Each row holds one surface's defaults in the order Friction, SlopeGain, EntrySpeed,
        // Roughness, the column order the loop reads with indexes 0 to 3. For example, row 2
        // yields Friction 2.1, SlopeGain 0.6, EntrySpeed 0.85 and Roughness 1.0. Rows 0 and 10 are
        // identical, as are rows 2 and 9, so those pairs of surfaces start with the same values.
        float[,] surfaceDefaults = {
            { 1.0f, 1.0f, 1.00f, 0.6f },
            { 1.45f, 0.8f, 0.93f, 0.85f },
            { 2.1f, 0.6f, 0.85f, 1.0f },
            { 0.6f, 1.2f, 1.05f, 0.35f },
            { 0.55f, 1.25f, 1.06f, 0.55f },
            { 0.4f, 1.35f, 1.1f, 0.3f },
            { 0.9f, 1.0f, 0.98f, 0.7f },
            { 2.4f, 0.55f, 0.8f, 0.25f },
            { 0.7f, 1.1f, 1.0f, 0.4f },
            { 2.1f, 0.6f, 0.85f, 1.0f },
            { 1.0f, 1.0f, 1.00f, 0.6f }
        };
        // Enum.GetNames returns names in order of their underlying values, and row i of the table
        // is the default for name i. Reordering or renumbering SlideSurface therefore moves the
        // defaults to other surfaces. More than 11 names throws IndexOutOfRangeException here, and
        // fewer leave the trailing array slots null. Renaming a member changes its
        // "Surface.<Name>" section, so the value saved under the old name is no longer read.
        string[] names = System.Enum.GetNames(typeof(SlideSurface));
        // The loop runs once per enum name, not once per table row. The name count therefore
        // decides how many array slots and config sections are filled.
        for (int i = 0; i < names.Length; i++)
        {
            // All surfaces use the same four keys. The keys stay distinct because each surface
            // gets its own "Surface.<name>" section, and enum names are unique.
            SurfaceFriction[i] = cfg.BindSyncedEntry("Surface." + names[i], "Friction", surfaceDefaults[i, 0], "Multiplier on speed lost per second.");
            SurfaceSlopeGain[i] = cfg.BindSyncedEntry("Surface." + names[i], "SlopeGain", surfaceDefaults[i, 1], "Multiplier on downhill speed gain.");
            SurfaceEntrySpeed[i] = cfg.BindSyncedEntry("Surface." + names[i], "EntrySpeed", surfaceDefaults[i, 2], "Multiplier on the speed you keep when you drop into a slide.");
            SurfaceRoughness[i] = cfg.BindSyncedEntry("Surface." + names[i], "Roughness", surfaceDefaults[i, 3], "How much this surface shakes and bumps you.");
            // Each entry is added under the identifier built from its own bound entry, after all
            // four binds for the surface are done. With 11 names this adds 44 entries.
            EntryContainer.Add(SurfaceFriction[i].BoxedEntry.ToSyncedEntryIdentifier(), SurfaceFriction[i]);
            EntryContainer.Add(SurfaceSlopeGain[i].BoxedEntry.ToSyncedEntryIdentifier(), SurfaceSlopeGain[i]);
            EntryContainer.Add(SurfaceEntrySpeed[i].BoxedEntry.ToSyncedEntryIdentifier(), SurfaceEntrySpeed[i]);
            EntryContainer.Add(SurfaceRoughness[i].BoxedEntry.ToSyncedEntryIdentifier(), SurfaceRoughness[i]);
        }
        // Registration comes last, once every attributed field and all surface entries are in
        // place. Calling it before the loop would hand CSync an instance whose EntryContainer
        // lacks the surface entries.
        CSync.Lib.ConfigManager.Register(this);
    }
}
