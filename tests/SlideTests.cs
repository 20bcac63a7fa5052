/*
 * Sprints into a slide on flat concrete with bumps turned off, checks the entry speed and the
 * crouch, then steps frames until the slide stops by itself.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class SlideTests
{
    [Fact]
    public void SprintThenSlideKeySlidesAndStandsUpWhenSlow()
    {
        var host = Round.New();
        using var noBumps = Round.Set(SlideConfig.BumpSpeedLoss, 0f);
        Round.SlideFromSprint(host);
        Assert.True(host.Slide.sliding);
        Assert.True(host.Local.isCrouching);
        Assert.True(host.Local.disableMoveInput);
        // run speed 7 * EntryBoost 0.95 * Concrete's EntrySpeed 1
        Assert.Equal(7f * 0.95f, host.Slide.GetSlideSpeed(), 2);

        host.Frames(25);
        // 25 frames lose 2.4 times 0.52, about 1.25, which leaves about 5.40.
        Assert.Equal(7f * 0.95f - 2.4f * 0.52f, host.Slide.GetSlideSpeed(), 1);
        // The loop stops once sliding clears, with a limit of 200 frames.
        for (int i = 0; i < 200 && host.Slide.sliding; i++) host.Frames(1);
        Assert.False(host.Slide.sliding);
        Assert.False(host.Local.isCrouching);
        Assert.False(host.Local.disableMoveInput);
        Assert.Equal(0f, host.Slide.GetSlideSpeed());
    }
}
