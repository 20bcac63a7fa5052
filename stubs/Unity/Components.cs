// Stand-in for Unity's audio, animation, particle, camera and rendering components: only what this plug-in calls,
// plain behaviour (a value set stays readable, Play/Stop set isPlaying, Emit adds to particleCount).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency, asset = true };
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }
    public class AnimationCurve { }

    public class AudioSource : Behaviour
    {
        readonly Dictionary<AudioSourceCurveType, AnimationCurve> curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        float playTime;
        public bool playOnAwake { get; set; } = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public AudioClip clip { get; set; }
        public float time { get => playTime; set => playTime = clip == null ? 0f : Mathf.Clamp(value, 0f, clip.length); }
        // host side: every one-shot played, with its volume
        public readonly List<(AudioClip clip, float volume)> oneShots = new List<(AudioClip, float)>();

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => curves[type] = curve;
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => curves.TryGetValue(type, out var curve) ? curve : null;
        /// <summary>
        /// Playback time never advances in this stub, so isPlaying stays true until Stop; in Unity
        /// a clip that does not loop ends and clears isPlaying by itself.
        /// </summary>
        public void Play() { isPlaying = clip != null; playTime = 0f; }
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) => oneShots.Add((clip, volumeScale));
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public class AnimationClip : Object
    {
        public float length { get; internal set; }

        // A blank clip holds no curves, so it leaves the pose as it is.
        public void SampleAnimation(GameObject go, float time) { }
    }

    // Plays its (blank) state: every frame, between Update and LateUpdate, it writes the rest pose back onto the
    // transforms under it, so LateUpdate edits last one frame, as with Unity's Animator.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        List<(Transform bone, Vector3 position, Quaternion rotation)> restPose;
        /// <summary>
        /// Nothing here reads speed, so changing it does not change the pose.
        /// </summary>
        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

        internal void Evaluate()
        {
            // The rest pose is taken once, at the first evaluation, so the pose at that moment
            // counts as rest, and bones added under the animator later are never reset.
            if (restPose == null)
            {
                restPose = new List<(Transform, Vector3, Quaternion)>();
                Capture(transform);
            }
            foreach (var (bone, position, rotation) in restPose)
            {
                bone.localPosition = position;
                bone.localRotation = rotation;
            }
        }

        void Capture(Transform parent)
        {
            foreach (Transform child in parent)
            {
                restPose.Add((child, child.localPosition, child.localRotation));
                Capture(child);
            }
        }
    }

    public class ParticleSystem : Component
    {
        public int particleCount { get; private set; }

        /// <summary>
        /// The parameters are ignored and particleCount only grows; in Unity particles die after
        /// their lifetime and the count is capped by maxParticles.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => particleCount += count;

        public struct EmitParams
        {
            public bool applyShapeToPosition { get; set; }
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        // host side: a named material
        public Material(string name) { this.name = name; asset = true; }

        public Color GetColor(string name) => colors.TryGetValue(name, out Color color) ? color : new Color(0, 0, 0, 0);
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.AI
{
    public class NavMeshObstacle : Behaviour { }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        readonly List<System.Action<T0>> listeners = new List<System.Action<T0>>();
        public void AddListener(System.Action<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public float weight = 1f;
    }

    public struct BitArray128
    {
        ulong low, high;
        public bool this[uint index]
        {
            get => ((index < 64 ? low : high) & (1UL << (int)(index % 64))) != 0;
            set
            {
                ulong bit = 1UL << (int)(index % 64);
                if (index < 64) low = value ? low | bit : low & ~bit;
                else high = value ? high | bit : high & ~bit;
            }
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum FrameSettingsField { MotionVectors = 10, MotionBlur = 81 }

    public struct FrameSettingsOverrideMask
    {
        public BitArray128 mask;
    }

    public struct FrameSettings
    {
        BitArray128 bits;
        public void SetEnabled(FrameSettingsField field, bool value) => bits[(uint)field] = value;
        public bool IsEnabled(FrameSettingsField field) => bits[(uint)field];
    }

    public class HDAdditionalCameraData : MonoBehaviour
    {
        public bool customRenderingSettings;
        public FrameSettingsOverrideMask renderingPathCustomFrameSettingsOverrideMask;
        public FrameSettings renderingPathCustomFrameSettings;
    }

    public class DecalProjector : Behaviour { }
}
