/*
 * Tests for the slide mechanic, driven through input actions and simulated frames. Each test
 * builds a fresh round with Round.New, presses keys or actions, advances frames and then checks
 * the state of host.Slide and host.Local. Config changes made with Round.Set are undone by `using`
 * when the scope ends, so later tests start from the same settings.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ControlTests
{
    static InputAction Action(string name) => InputSystem.actions.FindAction(name);

    [Fact]
    public void APressBeforeSprintSpeedWaitsWhileHeld()
    {
        // The player walks forward first, then holds Ctrl before sprint is pressed, so the start
        // has to wait until sprint arrives on frame 21.
        var host = Round.New();
        Action("Move").SetValue(new Vector2(0, 1));
        host.Frames(10);
        Host.Key(Key.LeftCtrl, true);
        host.Frames(5);
        Assert.False(host.Slide.sliding);
        Action("Sprint").SetPressed(true);
        host.Frames(1);
        Host.Key(Key.LeftCtrl, false);
        Host.Sprint(false);
        Assert.True(host.Slide.sliding);
        // The test expects a start to take 0.04 from a full meter.
        Assert.Equal(1f - 0.04f, host.Local.sprintMeter, 4);
    }

    [Theory]
    [InlineData("exhausted")]
    [InlineData("no stamina")]
    [InlineData("typing")]
    [InlineData("in the air")]
    [InlineData("cooling down")]
    [InlineData("sprint long over")]
    public void NoSlideStartsAgainstTheRules(string rule)
    {
        // `using var` of null is legal and disposes nothing. Lowering the minimum speed keeps
        // speed from being the reason a start is refused, so only the expired sprint grace can
        // block it.
        using var slow = rule == "sprint long over" ? Round.Set(SlideConfig.MinStartSpeed, 3f) : null;
        var host = Round.New();
        Host.Sprint(true);
        host.Frames(50);
        switch (rule)
        {
            case "exhausted": host.Local.isExhausted = true; break;
            // 0.03 is below the 0.04 that the first test shows a start costs.
            case "no stamina": host.Local.sprintMeter = 0.03f; break;
            case "typing": host.Local.isTypingChat = true; break;
            // Jump is held for 5 frames, so the player is airborne when Ctrl is tapped.
            case "in the air": Action("Jump").SetPressed(true); host.Frames(5); Action("Jump").SetPressed(false); break;
            case "cooling down": Round.Tap(host, Key.LeftCtrl); host.Slide.StopSliding(); break;
            // The grace test passes after 10 frames without sprint and this case fails after 15,
            // so the window lies between the two.
            case "sprint long over": Action("Sprint").SetPressed(false); host.Frames(15); break;
        }
        Round.Tap(host, Key.LeftCtrl);
        Assert.False(host.Slide.sliding);
    }

    [Fact]
    public void SprintGraceAllowsALateStart()
    {
        var host = Round.New();
        using var slow = Round.Set(SlideConfig.MinStartSpeed, 3f);
        Host.Sprint(true);
        host.Frames(50);
        Action("Sprint").SetPressed(false);
        host.Frames(10);
        Round.Tap(host, Key.LeftCtrl);
        Assert.True(host.Slide.sliding);
    }

    [Fact]
    public void SlideKeysCountAndKeyboardCrouchDoesNot()
    {
        var host = Round.New();
        Round.SlideFromSprint(host, Key.C);
        Assert.False(host.Slide.sliding);

        using (Round.Set(SlidingCompanyPlugin.AdditionalSlideKey, true))
        {
            host = Round.New();
            Round.SlideFromSprint(host, Key.C);
            Assert.True(host.Slide.sliding);
        }

        // A crouch action from the keyboard must not slide, while the same action from a gamepad
        // must.
        foreach (InputDevice device in new InputDevice[] { Keyboard.current, Gamepad.current })
        {
            host = Round.New();
            Host.Sprint(true);
            host.Frames(50);
            Action("Crouch").SetPressed(true, device);
            host.Frames(1);
            Action("Crouch").SetPressed(false);
            Assert.Equal(device is Gamepad, host.Slide.sliding);
        }

        // SlideFromSprint taps LeftCtrl by default, so a default key of None must leave that tap
        // unused.
        using (Round.Set(SlidingCompanyPlugin.DefaultSlideKey, Key.None))
        {
            host = Round.New();
            Round.SlideFromSprint(host);
            Assert.False(host.Slide.sliding);
        }
    }

    [Fact]
    public void EntrySpeedIsCappedAndScaledBySurface()
    {
        // With bump loss at zero, the measured speed reflects only the entry.
        using var noBumps = Round.Set(SlideConfig.BumpSpeedLoss, 0f);
        var host = Round.New();
        using (Round.Set(SlideConfig.EntrySpeedCap, 0.5f))
        {
            Round.SlideFromSprint(host);
            // 7 * 0.5 + 1 = 4.5 m/s at most, times EntryBoost
            Assert.Equal(4.5f * 0.95f, host.Slide.GetSlideSpeed(), 0.01f);
        }

        host = Round.New();
        Host.Box("SnowPatch", "Snow", new Vector3(0, -0.49f, 10), new Vector3(4, 1, 10));
        Round.SlideFromSprint(host);
        // The expected value is an uncapped entry of 7, times the same 0.95 as above, times 1.1 on
        // snow.
        Assert.Equal(7f * 0.95f * 1.1f, host.Slide.GetSlideSpeed(), 0.01f);
    }

    [Fact]
    public void ToggleCancelsAfterTheDelayAndHoldEndsOnRelease()
    {
        var host = Round.New();
        Round.SlideFromSprint(host);
        // This tap comes right after the start and must not cancel the slide. The tap 8 frames
        // later must cancel it and also leave the player standing.
        Round.Tap(host, Key.LeftCtrl);
        Assert.True(host.Slide.sliding);
        host.Frames(8);
        Round.Tap(host, Key.LeftCtrl);
        Assert.False(host.Slide.sliding);
        Assert.False(host.Local.isCrouching);

        using var hold = Round.Set(SlidingCompanyPlugin.SlideMode, "Hold");
        host = Round.New();
        Host.Sprint(true);
        host.Frames(50);
        // In Hold mode the key stays down for 20 frames while sprinting, and the slide lasts only
        // until it is released.
        Host.Key(Key.LeftCtrl, true);
        host.Frames(20);
        Host.Sprint(false);
        Assert.True(host.Slide.sliding);
        Host.Key(Key.LeftCtrl, false);
        host.Frames(1);
        Assert.False(host.Slide.sliding);
    }

    [Fact]
    public void ForcedSlidesIgnoreCancelButLosingControlEndsAnySlide()
    {
        var host = Round.New();
        Round.SlideFromSprint(host);
        // A forced slide ignores the cancel tap. Each of the four control losses below must end a
        // normal slide within one frame and leave move input enabled.
        host.Slide.ForceSlide(5f);
        host.Frames(10);
        Round.Tap(host, Key.LeftCtrl);
        Assert.True(host.Slide.sliding);

        foreach (Action<GameNetcodeStuff.PlayerControllerB> lose in new Action<GameNetcodeStuff.PlayerControllerB>[]
                 { p => p.inTerminalMenu = true, p => p.quickMenuManager.isMenuOpen = true, p => p.isClimbingLadder = true, p => p.inSpecialInteractAnimation = true })
        {
            host = Round.New();
            Round.SlideFromSprint(host);
            lose(host.Local);
            host.Frames(1);
            Assert.False(host.Slide.sliding);
            Assert.False(host.Local.disableMoveInput);
        }
    }

    [Fact]
    public void SlideJumpCarriesSpeedAndFastOnesJumpHigher()
    {
        var host = Round.New();
        Round.SlideFromSprint(host);
        Vector3 velocity = host.Slide.velocity;
        Action("Jump").SetPressed(true);
        host.Frames(1);
        Action("Jump").SetPressed(false);
        Assert.False(host.Slide.sliding);
        Assert.True(host.Local.isJumping);
        Assert.Contains("PlayerJumped", host.Local.rpcsSent);
        // A base jump keeps 0.8 of the slide velocity as external force, at a jump force of 13.
        Assert.Equal((velocity * 0.8f).magnitude, host.Local.externalForceAutoFade.magnitude, 1);
        Assert.Equal(13f, host.Local.jumpForce);

        host = Round.New();
        host.Local.sprintMultiplier = 3f;
        Round.SlideFromSprint(host);
        velocity = host.Slide.velocity;
        // combo runs from 0 at 8 m/s to 1 at 35 m/s. For example, 21.5 m/s gives 0.5, so the jump
        // force is 13 × 1.225 = 15.925 and 1.05 of the velocity is carried.
        float combo = Mathf.InverseLerp(8f, 35f, velocity.magnitude);
        Action("Jump").SetPressed(true);
        host.Frames(1);
        Action("Jump").SetPressed(false);
        Assert.Equal(13f * (1f + 0.45f * combo), host.Local.jumpForce, 3);
        Assert.Equal((velocity * (0.8f + 0.5f * combo)).magnitude, host.Local.externalForceAutoFade.magnitude, 1);
        // After 45 frames the boosted jump force must have returned to 13.
        host.Frames(45);
        Assert.Equal(13f, host.Local.jumpForce);
    }
}
