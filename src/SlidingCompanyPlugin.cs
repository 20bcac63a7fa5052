/*
 * Reads settings and assets once at plugin startup and stores them in static fields for other code
 * to read. It creates SlideConfig from the same config file, binds per-player keys, slide mode and
 * volume, then loads sound clips, animations, particle effects, a post-processing volume and a
 * test-slope prefab from an asset bundle beside the plugin DLL. Effect objects are instantiated
 * once and survive scene loads. Harmony patches from SlidePatches are applied last, once every
 * static is filled.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using CSync.Lib;
using HarmonyLib;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

[BepInPlugin("CyveDex.SlidingCompany", "Sliding Company", "1.1.2")]
[BepInDependency("com.sigurd.csync", "5.0.1")]
public class SlidingCompanyPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Start clips are picked from 20 numbered variants; the two loop arrays hold one slot per
    /// SlideSurface value.
    /// </summary>
    public static AudioClip[] slideStartSFX = new AudioClip[20], slideLoopSFX = new AudioClip[11], slideLoopFastSFX = new AudioClip[11];

    public static ConfigEntry<Key> DefaultSlideKey, AdditionalSlideKeyBind, BrakeKey, TestSlopesKey;
    public static ConfigEntry<bool> AdditionalSlideKey;
    public static ConfigEntry<string> SlideMode;
    public static ConfigEntry<float> SlideVolume;

    public static AnimationClip slideInAnimation, slideLoopAnimation, slideOutAnimation;
    public static ParticleSystem splinterParticle, grassParticle, sparkParticle, mudParticle;
    public static ParticleSystem[] dustParticles = new ParticleSystem[11];
    public static Volume speedVolume;
    public static GameObject testSlopesPrefab;

    void Awake()
    {
        new SlideConfig(Config);
        DefaultSlideKey = Config.Bind("Controls", "DefaultSlideKey",
            Key.LeftCtrl, "Slide key, separate from the game's crouch key. Not synced.");
        AdditionalSlideKey = Config.Bind("Controls", "AdditionalSlideKey",
            false, "Turns on a second slide key, set with AdditionalSlideKeyBind. Not synced.");
        AdditionalSlideKeyBind = Config.Bind("Controls", "AdditionalSlideKeyBind",
            Key.C, "The second slide key. Not synced.");
        // AcceptableValueList restricts the stored mode to the two strings "Toggle" and "Hold".
        SlideMode = Config.Bind("Controls", "SlideMode", "Toggle",
            new ConfigDescription("Toggle: press to slide, press again to stop. Hold: slide until you let go. Not synced.",
                new AcceptableValueList<string>("Toggle", "Hold")));
        BrakeKey = Config.Bind("Controls", "BrakeKey",
            Key.S, "Hold while sliding to slow down. Not synced.");
        SlideVolume = Config.Bind("Audio", "SlideVolume",
            0.4f, "Volume of the sliding sound. Not synced, everyone sets their own.");
        TestSlopesKey = Config.Bind("Controls", "TestSlopesKey",
            Key.F8, "Host only. Teleports you to a test slope of every surface, only you see them.");

        // The bundle file "slidingcompany" must sit in the same folder as the plugin DLL.
        AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(Info.Location), "slidingcompany"));
        string[] surfaceNames = System.Enum.GetNames(typeof(SlideSurface));

        for (int i = 0; i < slideStartSFX.Length; i++)
            slideStartSFX[i] = bundle.LoadAsset<AudioClip>("SlideStart" + (i + 1).ToString("00"));

        // Arrays are indexed by the surface's enum value, so SlideSurface must keep at most 11
        // members with values 0, 1, 2… in declared order, or the slots misalign or overflow.
        for (int i = 0; i < surfaceNames.Length; i++)
        {
            slideLoopFastSFX[i] = bundle.LoadAsset<AudioClip>("SlideLoop" + surfaceNames[i] + "Fast");
            // A surface with a Fast clip also loads its own Slow clip; a surface without one falls
            // back to the shared "SlideLoopGround" loop and keeps a null fast slot.
            slideLoopSFX[i] = bundle.LoadAsset<AudioClip>(slideLoopFastSFX[i] != null ?
                "SlideLoop" + surfaceNames[i] + "Slow" : "SlideLoopGround");
            // The None surface gets no dust effect, so its slot in dustParticles stays null.
            if (i != (int)SlideSurface.None)
                dustParticles[i] = Spawn<ParticleSystem>(bundle, "SlideDust" + surfaceNames[i]);
        }

        slideInAnimation = bundle.LoadAsset<AnimationClip>("SlideIn");
        slideLoopAnimation = bundle.LoadAsset<AnimationClip>("SlideLoop");
        slideOutAnimation = bundle.LoadAsset<AnimationClip>("SlideOut");
        splinterParticle = Spawn<ParticleSystem>(bundle, "SlideSplinters");
        grassParticle = Spawn<ParticleSystem>(bundle, "SlideGrassStrands");
        sparkParticle = Spawn<ParticleSystem>(bundle, "SlideSparks");
        mudParticle = Spawn<ParticleSystem>(bundle, "SlideMud");
        speedVolume = Spawn<Volume>(bundle, "SlideSpeedVolume");
        testSlopesPrefab = bundle.LoadAsset<GameObject>("SlideTestSlopes");

        // Patching runs after every asset is assigned, so patched code never sees these statics
        // unset.
        new Harmony("CyveDex.SlidingCompany").PatchAll(typeof(SlidePatches));
    }

    /// <summary>
    /// Instantiates a copy of the named bundle prefab, keeps it alive across scene changes, and
    /// returns its component of type T, which is null if the prefab lacks one.
    /// </summary>
    private static T Spawn<T>(AssetBundle bundle, string name) where T : Component
    {
        GameObject spawned = Instantiate(bundle.LoadAsset<GameObject>(name));
        DontDestroyOnLoad(spawned);
        return spawned.GetComponent<T>();
    }
}
