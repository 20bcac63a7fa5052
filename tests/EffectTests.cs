/*
 * Checks the slide's sounds, particles, body turn, camera effects and mud, as well as how a remote
 * player is seen to slide and the F8 jump to the test slopes. SlideOn builds a fresh round on a
 * long patch with a chosen tag and optional material, then starts a slide along +z. Sources and
 * Loop find the player's audio sources, either by creation order or by child name. Quicksand
 * places a trigger box carrying a QuicksandTrigger. RemoteSlide moves the second player directly
 * each frame. Most assertions compare effect values against formulas written out in the test.
 */
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

public class EffectTests
{
    /// <summary>
    /// The audio sources on a player's own object, in the order they were made: the game's movement audio, then
    /// the slide's one-shot source and its start source.
    /// </summary>
    static AudioSource[] Sources(PlayerControllerB player) => Object.FindObjectsOfType<AudioSource>().Where(a => a.gameObject == player.gameObject).ToArray();
    /// <summary>
    /// The loops are children of the player, named SlideLoopAudio for the slow loop and
    /// SlideLoopFastAudio for the fast one; First throws, failing the test, if no such child
    /// exists.
    /// </summary>
    static AudioSource Loop(PlayerControllerB player, string name = "SlideLoopAudio") =>
        player.transform.Cast<Transform>().First(t => t.name == name).GetComponent<AudioSource>();

    static Host SlideOn(string tag, string material = null, float speed = 10f)
    {
        var host = Round.New();
        // The patch's top face is at y 0.01 and it runs from z −5 to 25, so the whole slide stays
        // on it.
        var patch = Host.Box("Patch", tag, new Vector3(0, -0.49f, 10), new Vector3(6, 1, 30));
        if (material != null) patch.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(material);
        Assert.True(host.Slide.StartSliding(Vector3.forward * speed));
        return host;
    }

    /// <summary>
    /// Untagged ground and an unknown tag such as Lava both fall back to the concrete loop. A grate
    /// material turns an untagged patch into metal, but carpet does not override a wood tag.
    /// </summary>
    [Theory]
    [InlineData("Untagged", "RustySteelGrate", "SlideLoopMetalSlow")]
    [InlineData("Gravel", null, "SlideLoopGravelSlow")]
    [InlineData("Untagged", null, "SlideLoopConcreteSlow")]
    [InlineData("Lava", null, "SlideLoopConcreteSlow")]
    [InlineData("Wood", "Carpet", "SlideLoopWoodSlow")]
    public void TheGroundPicksTheSurface(string tag, string material, string loop)
    {
        var host = SlideOn(tag, material);
        host.Frames(1);
        Assert.Equal(loop, Loop(host.Local).clip.name);
    }

    [Fact]
    public void StartAndLoopSoundsFollowSpeed()
    {
        var host = SlideOn("Concrete", speed: 12f);
        host.Frames(1);
        var (_, oneShot, start) = (Sources(host.Local)[0], Sources(host.Local)[1], Sources(host.Local)[2]);
        // Starting at 12 m/s plays HitConcrete once, at half volume, on the one-shot source.
        Assert.Equal(("HitConcrete", 0.5f), (oneShot.oneShots[0].clip.name, oneShot.oneShots[0].volume));
        Assert.StartsWith("SlideStart", start.clip.name);
        Assert.True(start.isPlaying && start.volume == 1f);
        float speed = host.Slide.GetSlideSpeed(), level = (speed - 0.5f) / 10f;
        AudioSource slow = Loop(host.Local), fast = Loop(host.Local, "SlideLoopFastAudio");
        Assert.Equal("SlideLoopConcreteFast", fast.clip.name);
        Assert.True(slow.isPlaying && fast.isPlaying && slow.time < 3.6f);
        // 0.05 + 0.95 of the speed level, of SlideVolume 0.5, shared with the fast loop from 6 to 18 m/s
        Assert.Equal((0.05f + 0.95f * level) * 0.5f, slow.volume + fast.volume, 0.05f);
        Assert.Equal((speed - 6f) / 12f, fast.volume / (slow.volume + fast.volume), 0.05f);
        host.Frames(50);
        // The low-pass cutoff rises with the square of the speed level; at 5.5 m/s the level is
        // 0.5, so the cutoff is 900 + 17100 × 0.25 = 5175 Hz.
        Assert.Equal(Mathf.Lerp(900f, 18000f, Mathf.Pow((host.Slide.GetSlideSpeed() - 0.5f) / 10f, 2)), host.Slide.GetComponentInChildren<AudioLowPassFilter>().cutoffFrequency, 1000f);

        string previous = start.clip.name;
        // Each of eight restarts must pick a different start clip from the one before, so the
        // start sound never repeats back to back.
        for (int i = 0; i < 8; i++)
        {
            host.Slide.StopSliding();
            host.Frames(10);
            host.Slide.StartSliding(Vector3.forward * 8f);
            host.Frames(1);
            Assert.NotEqual(previous, start.clip.name);
            previous = start.clip.name;
        }
    }

    [Fact]
    public void GritNoiseThudAndFadeOut()
    {
        var host = SlideOn("Concrete");
        // The wall at z 9 spans the patch, so the 10 m/s slide ends on it head-on.
        Host.Box("Wall", "Concrete", new Vector3(0, 1.25f, 9f), new Vector3(6, 2.5f, 1));
        for (int i = 0; i < 100 && host.Slide.sliding; i++) host.Frames(1);
        Assert.False(host.Slide.sliding);
        AudioSource oneShot = Sources(host.Local)[1];
        // The grit sound is a DragFoot clip at 0.12 to 0.35 of the 0.5 slide volume.
        Assert.Contains(oneShot.oneShots, s => s.clip.name.StartsWith("DragFoot") && s.volume >= 0.12f * 0.5f && s.volume <= 0.35f * 0.5f);
        // One more frame lets the crash thud play; it plays at full volume exactly once.
        host.Frames(1);
        Assert.Equal(1, oneShot.oneShots.Count(s => s.clip.name == "HitConcrete" && s.volume == 1f));
        // The crash makes one or two noises, each with range 14 and loudness 0.55.
        Assert.InRange(host.Rounds.noises.Count, 1, 2);
        Assert.All(host.Rounds.noises, n => Assert.Equal((14f, 0.55f), (n.range, n.loudness)));
        // After 20 more frames the loop has faded out, and no second thud has played.
        host.Frames(20);
        Assert.False(Loop(host.Local).isPlaying);
        Assert.Equal(1, oneShot.oneShots.Count(s => s.clip.name == "HitConcrete" && s.volume == 1f));
    }

    [Fact]
    public void RoughGroundBumpsTheSlideMore()
    {
        // With friction off and bumps strong, the only thing that differs between the two runs is
        // how rough the ground is.
        using var noFriction = Round.Set(SlideConfig.MomentumLoss, 0f);
        using var hardBumps = Round.Set(SlideConfig.BumpSpeedLoss, 0.05f);
        var host = SlideOn("Gravel");
        host.Frames(40);
        float gravel = host.Slide.GetSlideSpeed();
        host = SlideOn("Carpet");
        host.Frames(40);
        Assert.True(gravel < host.Slide.GetSlideSpeed() - 0.3f);
    }

    [Theory]
    [InlineData("Concrete", -1)]
    [InlineData("Metal", 2)]
    [InlineData("Wood", 0)]
    [InlineData("Grass", 1)]
    public void DustAndBitsFlyFromTheGround(string tag, int bitsKind)
    {
        // bitsKind indexes bits: 0 splinters for wood, 1 grass, 2 sparks for metal, −1 nothing for
        // concrete. Metal is the only surface that raises no dust.
        var surface = System.Enum.Parse<SlideSurface>(tag);
        // The particle systems are static on the plugin, so the test compares against counts taken
        // before the slide.
        ParticleSystem dust = SlidingCompanyPlugin.dustParticles[(int)surface];
        ParticleSystem[] bits = { SlidingCompanyPlugin.splinterParticle, SlidingCompanyPlugin.grassParticle, SlidingCompanyPlugin.sparkParticle };
        int dustBefore = dust.particleCount;
        int[] bitsBefore = bits.Select(b => b.particleCount).ToArray();
        var host = SlideOn(tag);
        host.Frames(20);
        Assert.Equal(surface != SlideSurface.Metal, dust.particleCount > dustBefore + 5);
        for (int i = 0; i < bits.Length; i++) Assert.Equal(i == bitsKind, bits[i].particleCount > bitsBefore[i]);
    }

    static QuicksandTrigger Quicksand(float z, bool water = false, float x = 0f)
    {
        // The box is 4 wide and 2 deep and spans y 0 to 1; isTrigger lets the slide pass through
        // it instead of crashing.
        var box = Host.Box("Quicksand", "Untagged", new Vector3(x, 0.5f, z), new Vector3(4, 1, 2));
        box.isTrigger = true;
        var quicksand = box.gameObject.AddComponent<QuicksandTrigger>();
        quicksand.isWater = water;
        return quicksand;
    }

    [Fact]
    public void SlidingIntoQuicksandSpraysMud()
    {
        int before = SlidingCompanyPlugin.mudParticle.particleCount;
        var host = SlideOn("Concrete");
        // Two pits, at z 2 and at z 5 (the second marked as water); the test expects 45 mud
        // particles in total.
        Quicksand(2f);
        Quicksand(5f, water: true);
        host.Frames(40);
        Assert.Equal(before + 45, SlidingCompanyPlugin.mudParticle.particleCount);
        Assert.Contains(Sources(host.Local)[1].oneShots, s => s.clip.name.StartsWith("SplashSmall") && s.volume == 0.8f);
        Assert.True(host.Hud.helmetGoop.activeSelf);
        // While the player is muddied, the camera goop takes the mud color. Once it clears, the
        // goop returns to 0.3, 0.8, 0.2 at alpha 0.5.
        Assert.Equal(new Color(63 / 255f, 44 / 255f, 26 / 255f), host.Hud.spitOnCameraMat.GetColor("_BaseColor"));
        host.Slide.StopSliding();
        host.Frames(5);
        // Five frames after the slide stops, slipperyFloor is 3.
        Assert.Equal(3f, host.Local.slipperyFloor);
        host.Frames(60);
        Assert.False(host.Hud.helmetGoop.activeSelf);
        Assert.Equal(0.5f, host.Hud.spitOnCameraAlpha);
        Assert.Equal(new Color(0.3f, 0.8f, 0.2f), host.Hud.spitOnCameraMat.GetColor("_BaseColor"));
    }

    /// <summary>
    /// Moves the second player crouched along +z at the speed, as its own peer would.
    /// </summary>
    static Host RemoteSlide(float speed, int frames, bool crouched = true)
    {
        var host = Round.New(2);
        var remote = host.Players[1];
        remote.isCrouching = crouched;
        // Only the position moves; the speed the slide reports afterwards is about this per-frame
        // movement speed.
        for (int i = 0; i < frames; i++)
        {
            remote.transform.position += Vector3.forward * speed * Host.FrameTime;
            host.Frames(1);
        }
        return host;
    }

    [Fact]
    public void OtherPlayersSlideWhenCrouchingFast()
    {
        // Not crouching at 8 m/s and crouching at 3 m/s both stay unslid; crouching at 8 m/s
        // slides at about 8.
        Assert.False(RemoteSlide(8f, 20, crouched: false).Players[1].GetComponent<PlayerSlide>().sliding);
        Assert.False(RemoteSlide(3f, 20).Players[1].GetComponent<PlayerSlide>().sliding);
        var host = RemoteSlide(8f, 20);
        var remote = host.Players[1];
        Assert.Equal(8f, remote.GetComponent<PlayerSlide>().GetSlideSpeed(), 0.1f);
        Assert.True(Loop(remote).isPlaying);

        int before = SlidingCompanyPlugin.mudParticle.particleCount;
        // The pit is placed 1.5 m ahead of the remote, in its own lane.
        Quicksand(remote.transform.position.z + 1.5f, x: remote.transform.position.x);
        for (int i = 0; i < 20; i++)
        {
            remote.transform.position += Vector3.forward * 8f * Host.FrameTime;
            host.Frames(1);
        }
        Assert.Equal(before + 45, SlidingCompanyPlugin.mudParticle.particleCount);
        // A remote player in the mud gets every face decal turned on, while the local helmet goop
        // stays off.
        Assert.True(remote.slimeOnFaceDecals.All(d => d.gameObject.activeSelf));
        Assert.False(host.Hud.helmetGoop.activeSelf);
    }

    /// <summary>
    /// The yaw of the model's first bone from +z, in degrees; a slide along +x gives 90.
    /// </summary>
    static float Turn(Host host) => Vector3.SignedAngle(Vector3.forward, host.Local.thisPlayerModel.bones[0].forward, Vector3.up);

    [Fact]
    public void TheBodyTurnsToTheSlideAndGetsUpAfter()
    {
        var host = Round.New();
        host.Slide.StartSliding(Vector3.right * 10f);
        host.Frames(10);
        Assert.Equal(90f, Turn(host), 1f);
        host.Slide.StopSliding();
        host.Frames(10);
        // For 10 frames after the slide stops the body still points near 90, and within 25 more it
        // turns back to 0.
        Assert.Equal(90f, Turn(host), 10f);
        host.Frames(25);
        Assert.Equal(0f, Turn(host), 0.5f);

        host = Round.New();
        host.Slide.StartSliding(Vector3.right * 10f);
        host.Frames(10);
        // Jumping out of the slide skips the slow get-up, so 10 frames later the body is already
        // back at 0.
        InputSystem.actions.FindAction("Jump").SetPressed(true);
        host.Frames(1);
        InputSystem.actions.FindAction("Jump").SetPressed(false);
        host.Frames(9);
        Assert.Equal(0f, Turn(host), 0.5f);
    }

    [Fact]
    public void TheCameraShakesZoomsAndBlursAndIsPutBack()
    {
        var host = Round.New();
        host.Slide.StartSliding(Vector3.forward * 10f);
        host.Frames(10);
        Camera camera = host.Local.gameplayCamera;
        var data = camera.GetComponent<HDAdditionalCameraData>();
        // Motion blur and motion vectors are both switched on through the camera's custom frame
        // settings.
        Assert.True(data.customRenderingSettings && data.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.MotionBlur]);
        Assert.True(data.renderingPathCustomFrameSettings.IsEnabled(FrameSettingsField.MotionBlur) && data.renderingPathCustomFrameSettings.IsEnabled(FrameSettingsField.MotionVectors));
        // the effect builds at 3 per second toward (speed - 4) / 16
        float effect = Mathf.Min(0.2f * 3f, (host.Slide.GetSlideSpeed() - 4f) / 16f);
        // After 10 frames at about 9.8 m/s the effect is min(0.6, 5.8/16 ≈ 0.36), giving a field
        // of view of ≈ 64.3.
        Assert.Equal(60f + 12f * effect, camera.fieldOfView, 0.3f);
        Assert.Equal(effect, SlidingCompanyPlugin.speedVolume.weight, 0.03f);
        // Shake moves the camera off its resting local position of 0, 2.2, 0; the arms model is
        // hidden and the visor is held at its target point.
        Assert.NotEqual(new Vector3(0, 2.2f, 0), camera.transform.localPosition);
        Assert.False(host.Local.thisPlayerModelArms.enabled);
        Assert.Equal(host.Local.localVisorTargetPoint.position, host.Local.localVisor.position);

        // Disabling the component resets the blur weight and the arms at once; the field of view
        // and camera position are back after one frame.
        host.Slide.enabled = false;
        Assert.Equal(0f, SlidingCompanyPlugin.speedVolume.weight);
        Assert.True(host.Local.thisPlayerModelArms.enabled);
        host.Frames(1);
        Assert.Equal(60f, camera.fieldOfView, 0.001f);
        Assert.Equal(new Vector3(0, 2.2f, 0), camera.transform.localPosition);

        // a new round that ends the player mid-slide takes the blur off too
        host = Round.New();
        host.Slide.StartSliding(Vector3.forward * 10f);
        host.Frames(10);
        new Host();
        Assert.Equal(0f, SlidingCompanyPlugin.speedVolume.weight);
    }

    [Fact]
    public void TheHostGoesToTheTestSlopes()
    {
        var host = Round.New();
        // F8 does nothing while the player is typing in chat.
        host.Local.isTypingChat = true;
        Round.Tap(host, Key.F8);
        Assert.Equal(0f, host.Local.transform.position.x);
        host.Local.isTypingChat = false;
        host.Slide.StartSliding(Vector3.forward * 10f);
        // Two taps while sliding end the slide, leave exactly one slopes object, and put the
        // player within 1 m of 2988, 501, 2990.
        Round.Tap(host, Key.F8);
        Round.Tap(host, Key.F8);
        Assert.False(host.Slide.sliding);
        var slopes = Object.FindObjectsOfType<Transform>().Where(t => t.name == "SlideTestSlopes").ToArray();
        Assert.Equal(new Vector3(3000, 500, 3000), slopes.Single().position);
        Assert.Equal(new Vector3(2988, 501, 2990), host.Local.transform.position, new Approx());

        host = Round.New();
        // As a non-server peer, F8 does not move the player.
        host.Network.IsServer = false;
        Round.Tap(host, Key.F8);
        Assert.Equal(0f, host.Local.transform.position.x);
    }

    /// <summary>
    /// Vectors within 1 m of each other count as equal. GetHashCode returns a constant so that
    /// equal vectors always hash alike and Equals decides.
    /// </summary>
    class Approx : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1f;
        public int GetHashCode(Vector3 v) => 0;
    }
}
