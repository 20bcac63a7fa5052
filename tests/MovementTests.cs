/*
 * Drives slides through Round and Host and checks that measured speed loss, heading and camera
 * pitch match figures worked out from the slide settings. SlideAt starts a fresh round, runs the
 * optional setup before placing the player, and asserts that StartSliding accepts the 10 m/s push.
 * Each Round.Set is held by using var, so it is disposed when the test method ends.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class MovementTests
{
    static readonly float Sin15 = (float)System.Math.Sin(15 * System.Math.PI / 180);

    /// <summary>
    /// A tripped slide at 10 m/s along the heading, from a spot on the floor or the ramp.
    /// </summary>
    static Host SlideAt(Vector3 position, float heading, System.Action<Host> before = null)
    {
        var host = Round.New();
        before?.Invoke(host);
        Round.Place(host, host.Local, position, heading);
        Assert.True(host.Slide.StartSliding(Quaternion.Euler(0, heading, 0) * Vector3.forward * 10f));
        return host;
    }

    /// <summary>
    /// Turns a point half a unit up and z along the ramp by the ramp's rotation, so it lands on the
    /// incline.
    /// </summary>
    static Vector3 OnRamp(Host host, float z) => host.Ramp.transform.position + host.Ramp.transform.rotation * new Vector3(0, 0.5f, z);

    [Fact]
    public void SlopesSpeedUpDownhillAndSlowUphill()
    {
        using var noBumps = Round.Set(SlideConfig.BumpSpeedLoss, 0f);
        var probe = Round.New();
        var host = SlideAt(OnRamp(probe, -15), 0);
        float downhill = -Round.Loss(host, 10);
        // sin 15 * DownhillAcceleration 20 * Snow's SlopeGain 1.35, less Snow's friction eased by DownhillDrag
        Assert.Equal(Sin15 * 20f * 1.35f - 2.4f * 0.4f * 0.5f, downhill, 0.3f);

        // Starts at z 15 facing 180, so the slide climbs: sin 15 times 16 is about 4.14, plus the
        // full Snow friction of 0.96, roughly 5.1.
        host = SlideAt(OnRamp(probe, 15), 180);
        float uphill = Round.Loss(host, 10);
        Assert.Equal(Sin15 * 16f + 2.4f * 0.4f, uphill, 0.3f);

        // With the cap at 11, forty frames downhill would pass it, so the speed must settle
        // exactly on 11.
        using var cap = Round.Set(SlideConfig.MaxSlideSpeed, 11f);
        host = SlideAt(OnRamp(probe, -15), 0);
        host.Frames(40);
        Assert.Equal(11f, host.Slide.GetSlideSpeed(), 0.01f);
    }

    [Fact]
    public void FrictionGrowsWithLoadLowStaminaAndTheBrake()
    {
        using var noBumps = Round.Set(SlideConfig.BumpSpeedLoss, 0f);
        Assert.Equal(2.4f, Round.Loss(SlideAt(Vector3.zero, 0), 10), 0.05f);
        // "With no stamina, the flat-ground loss becomes 2.4 * 3 = 7.2 m/s per second."
        Assert.Equal(7.2f, Round.Loss(SlideAt(Vector3.zero, 0, h => h.Local.sprintMeter = 0f), 10), 0.05f);
        // Holding S adds 4 to the flat 2.4; the key is released so later slides run without the
        // brake.
        Host.Key(Key.S, true);
        Assert.Equal(2.4f + 4f, Round.Loss(SlideAt(Vector3.zero, 0), 10), 0.05f);
        Host.Key(Key.S, false);
        // 50 lb: loadLevel 1, so 2.4 * (1 + 2.5) plus 0.25 of the speed, from about 10 m/s
        float loaded = Round.Loss(SlideAt(Vector3.zero, 0, h => h.Local.carryWeight = 1f + 50f / 105f), 5);
        Assert.Equal(2.4f * 3.5f + 0.25f * 9.6f, loaded, 0.3f);
        var snow = SlideAt(new Vector3(0, 0.01f, 6), 0, h => Host.Box("SnowPatch", "Snow", new Vector3(0, -0.49f, 10), new Vector3(4, 1, 10)));
        Assert.Equal(2.4f * 0.4f, Round.Loss(snow, 10), 0.05f);
        // from concrete onto snow the grip eases over rather than jumping
        snow = SlideAt(new Vector3(0, 0.01f, 4.9f), 0, h => Host.Box("SnowPatch", "Snow", new Vector3(0, -0.49f, 10), new Vector3(4, 1, 10)));
        // The loss must fall between 1.26 and 2.1, clear of both pure Snow and pure concrete.
        Assert.InRange(Round.Loss(snow, 15), 2.4f * 0.4f + 0.3f, 2.4f - 0.3f);
    }

    [Fact]
    public void SteeringDriftAndLookLimitsTurnTheSlide()
    {
        var host = SlideAt(Vector3.zero, 0);
        InputSystem.actions.FindAction("Move").SetValue(new Vector2(1, 0));
        host.Frames(25);
        InputSystem.actions.FindAction("Move").SetValue(new Vector2(0, 0));
        // Full right input for 25 frames should turn the velocity 20 degrees.
        Assert.Equal(40f * 0.5f, Vector3.SignedAngle(Vector3.forward, host.Slide.velocity, Vector3.up), 1f);

        host = SlideAt(Vector3.zero, 0);
        host.Local.transform.rotation = Quaternion.Euler(0, 150, 0);
        host.Frames(1);
        // The player faces 150 degrees, yet a single frame turns the velocity only 20 degrees.
        Assert.Equal(20f, Vector3.SignedAngle(Vector3.forward, host.Slide.velocity, Vector3.up), 0.5f);

        host = SlideAt(Vector3.zero, 0);
        float straight = Round.Loss(host, 15);
        host = SlideAt(Vector3.zero, 0);
        Mouse.current.delta.Set(new Vector2(-100, 0));
        float drifting = Round.Loss(host, 15);
        Mouse.current.delta.Set(new Vector2(0, 0));
        Assert.True(Vector3.SignedAngle(Vector3.forward, host.Slide.velocity, Vector3.up) < -20f);
        // A leftward mouse sweep must turn the slide more than 20 degrees left and lose over 1
        // more than the straight run.
        Assert.True(drifting > straight + 1f);
    }

    [Fact]
    public void PitchStaminaAndAirTimeFollowTheSettings()
    {
        var host = SlideAt(Vector3.zero, 0);
        host.Local.cameraUp = 80f;
        host.Frames(1);
        Assert.Equal(80f - 240f * Host.FrameTime, host.Local.cameraUp, 0.01f);
        host.Frames(20);
        Assert.Equal(35f, host.Local.cameraUp);
        float stamina = host.Local.sprintMeter;
        host.Frames(10);
        Assert.Equal(stamina - 0.16f * 0.2f, host.Local.sprintMeter, 0.001f);

        host = SlideAt(Vector3.zero, 0);
        host.Local.transform.position = new Vector3(0, 100, 0);
        // At 100 units up the slide is airborne; it is still running after 45 frames and must be
        // over by frame 55.
        host.Frames(45);
        Assert.True(host.Slide.sliding);
        host.Frames(10);
        Assert.False(host.Slide.sliding);

        using var stay = Round.Set(SlideConfig.AutoStandUp, false);
        host = SlideAt(Vector3.zero, 0);
        host.Frames(250);
        // With AutoStandUp off, the slide still ends but the player stays crouched.
        Assert.False(host.Slide.sliding);
        Assert.True(host.Local.isCrouching);
    }
}
