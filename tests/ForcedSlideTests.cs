/*
 * Tests slides the player can't end at will: ForceSlide calls, force-slide ground and tripping on
 * slime, together with StartSliding's own rules. StandOn builds a fresh round, lets the caller
 * build ground, places the local player on it and runs one frame so the ground check can fire.
 * Road is a 4 by 20 strip under that spot. Tapping LeftCtrl, which ends the slip slide once its
 * window is over, shows that a forced slide keeps going.
 */
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ForcedSlideTests
{
    [Fact]
    public void ForceSlideHoldsASlideForItsWindow()
    {
        using var noBumps = Round.Set(SlideConfig.BumpSpeedLoss, 0f);
        var host = Round.New();
        var started = new List<PlayerControllerB>();
        // SlideStarted is static, so the listener is removed after the frame to keep later slides
        // out of the list.
        PlayerSlide.SlideStarted += started.Add;
        // The second, shorter call starts no second slide (SlideStarted fires once) and does not
        // change the speed of 6.
        host.Slide.ForceSlide(2f, 6f, new Vector3(0, 50, 3));
        host.Slide.ForceSlide(0.5f, 6f, new Vector3(0, 50, 3));
        host.Frames(1);
        PlayerSlide.SlideStarted -= started.Add;
        Assert.Equal(new[] { host.Local }, started);
        Assert.Equal(6f, host.Slide.GetSlideSpeed(), 0.01f);
        // A forced start refills the sprint meter.
        Assert.Equal(1f, host.Local.sprintMeter);
        Round.Tap(host, Key.LeftCtrl);
        host.Frames(60);
        Assert.True(host.Slide.sliding);
        Assert.True(host.Slide.isForced);
        Assert.Equal(0f, host.Slide.velocity.y);
        Assert.True(host.Slide.GetSlideSpeed() > 6f);

        // StopSliding ends even a forced slide, after which the speed reads 0.
        host.Slide.StopSliding();
        host.Frames(1);
        Assert.False(host.Slide.sliding);
        Assert.Equal(0f, host.Slide.GetSlideSpeed());
    }

    [Fact]
    public void StartSlidingTripsOnlyALocalPlayerNotYetSliding()
    {
        var host = Round.New(2);
        Assert.True(host.Slide.StartSliding(new Vector3(1, 0, 0)));
        // slower than 2 m/s: along its direction at max(2, ForceSlide.MinSpeed 4)
        Assert.Equal(new Vector3(4, 0, 0), host.Slide.velocity);
        Assert.Equal(1f, host.Local.sprintMeter);
        // A second start while already sliding returns false, and so does a start on a player that
        // isn't local.
        Assert.False(host.Slide.StartSliding(new Vector3(9, 0, 0)));
        Assert.False(host.Players[1].GetComponent<PlayerSlide>().StartSliding(new Vector3(9, 0, 0)));

        host = Round.New();
        Assert.True(host.Slide.StartSliding(new Vector3(0, 0, 9)));
        Assert.Equal(9f, host.Slide.GetSlideSpeed(), 0.01f);
    }

    static Host StandOn(System.Func<BoxCollider> ground)
    {
        var host = Round.New();
        ground();
        // The road's top is at y 0.1 and it spans z 15 to 35, so the player lands on it at z 20.
        Round.Place(host, host.Local, new Vector3(0, 0.2f, 20), 0);
        host.Frames(1);
        return host;
    }

    static BoxCollider Road(string name = "Road", string tag = "Concrete") =>
        Host.Box(name, tag, new Vector3(0, -0.4f, 25), new Vector3(4, 1, 20));

    [Fact]
    public void GroundForcesASlideThatNeverStops()
    {
        using var noBumps = Round.Set(SlideConfig.BumpSpeedLoss, 0f);
        var host = StandOn(() => Road(tag: "ForceSlide"));
        Assert.True(host.Slide.sliding);
        Assert.True(host.Slide.isForced);
        Round.Tap(host, Key.LeftCtrl);
        host.Frames(60);
        Assert.True(host.Slide.sliding);
        // On ForceSlide-tagged ground the slide holds 4 m/s and ignores LeftCtrl.
        Assert.Equal(4f, host.Slide.GetSlideSpeed(), 0.01f);

        host = StandOn(() =>
        {
            var road = Road();
            // The road keeps its Concrete tag; a parent whose name holds "forceslide" is enough to
            // force the slide.
            var parent = new GameObject("icy forceslide lane");
            road.transform.SetParent(parent.transform);
            return road;
        });
        Assert.True(host.Slide.sliding);

        host = StandOn(() =>
        {
            var road = Road();
            // minSpeed on a ForceSlideSurface sets the speed the forced slide holds.
            road.gameObject.AddComponent<ForceSlideSurface>().minSpeed = 7f;
            return road;
        });
        Assert.Equal(7f, host.Slide.GetSlideSpeed(), 0.01f);
    }

    [Fact]
    public void GroundThatDoesNotForce()
    {
        var host = StandOn(() =>
        {
            var road = Road();
            // A disabled ForceSlideSurface does not force a slide.
            road.gameObject.AddComponent<ForceSlideSurface>().enabled = false;
            return road;
        });
        Assert.False(host.Slide.sliding);

        // The tag check follows the ForceSlideTag setting: with it changed here, the
        // ForceSlide-tagged road no longer forces.
        using (Round.Set(SlideConfig.ForceSlideTag, ""))
        {
            host = StandOn(() => Road(tag: "ForceSlide"));
            Assert.False(host.Slide.sliding);
        }

        host = Round.New();
        // A ForceSlide-tagged board parented to the player itself is not taken as ground.
        var board = Host.Box("ForceSlideBoard", "ForceSlide", Vector3.zero, new Vector3(1, 0.1f, 1));
        board.transform.SetParent(host.Local.transform, false);
        board.transform.localPosition = new Vector3(0, 0.1f, 0);
        host.Frames(2);
        Assert.False(host.Slide.sliding);
    }

    [Fact]
    public void SprintingOnSlimeTripsIntoALockedSlip()
    {
        // The trip chance is huge, so the first sprinting frame on slime trips.
        using var alwaysTrip = Round.Set(SlideConfig.TripChancePerSecond, 1000f);
        using var noBumps = Round.Set(SlideConfig.BumpSpeedLoss, 0f);
        var host = Round.New();
        Host.Sprint(true);
        // Sprinting on normal ground never trips.
        host.Frames(30);
        Assert.False(host.Slide.sliding);
        host.Local.alreadyOnSlipperyFloor = true;
        host.Local.slimeSlipAudio.clip = AudioClip.Create("SlimeSlip", 44100, 1, 44100, false);
        host.Local.slimeSlipAudio.Play();
        host.Local.slimeSlipAudio.volume = 0.5f;
        host.Local.slipperyForce = new Vector3(2, 0, 2);
        host.Frames(1);
        Host.Sprint(false);
        // The trip starts a slide, clears slipperyForce and leaves the sprint meter near full.
        Assert.True(host.Slide.sliding);
        Assert.Equal(Vector3.zero, host.Local.slipperyForce);
        Assert.Equal(1f, host.Local.sprintMeter, 0.01f);

        // Neither jumping nor LeftCtrl ends the slip early.
        InputSystem.actions.FindAction("Jump").SetPressed(true);
        host.Frames(1);
        InputSystem.actions.FindAction("Jump").SetPressed(false);
        Round.Tap(host, Key.LeftCtrl);
        // SlipDrag 1.6 times the flat loss
        Assert.Equal(2.4f * 1.6f, Round.Loss(host, 10), 0.05f);
        Assert.True(host.Slide.sliding);
        host.Frames(30);
        // Thirty frames later the slip is no longer held, and LeftCtrl ends it.
        Round.Tap(host, Key.LeftCtrl);
        Assert.False(host.Slide.sliding);
    }
}
