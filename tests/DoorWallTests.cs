/*
 * Slides the local player into doors, walls and trees, and checks what each hit does to the door,
 * the player's health and the slide's speed. Door builds a shut door with an optional panel
 * collider, an AnimatedObjectTrigger wired to its own Animator and AudioSource, and a
 * NavMeshObstacle. SlideAt starts a slide on a fresh round at a given speed and heading. Most
 * tests then step one frame at a time and record the speed at the start of the frame in which the
 * hit happens. From that speed they derive the expected speed after the hit.
 */
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class DoorWallTests
{
    /// <summary>
    /// A shut door across the path at z, its panel a box on the door itself.
    /// </summary>
    static DoorLock Door(float z, bool boolDoor = true, bool panel = true)
    {
        var go = new GameObject("Door");
        go.transform.position = new Vector3(0, 0, z);
        // With panel false the door has no collider of its own, so a slide can reach it only
        // through some other collider, as in the blocking-collider test.
        if (panel)
        {
            var box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 1.25f, 0);
            box.size = new Vector3(2, 2.5f, 0.2f);
        }
        var trigger = go.AddComponent<AnimatedObjectTrigger>();
        trigger.isBool = boolDoor;
        trigger.triggerAnimator = go.AddComponent<Animator>();
        trigger.animationString = "open";
        trigger.thisAudioSource = go.AddComponent<AudioSource>();
        trigger.secondaryAudios = new[] { AudioClip.Create("DoorCreak", 22050, 1, 44100, false) };
        var door = go.AddComponent<DoorLock>();
        door.navMeshObstacle = go.AddComponent<NavMeshObstacle>();
        return door;
    }

    /// <summary>
    /// Heading is in degrees about the up axis, so 45 aims halfway between +z and +x; the assertion
    /// fails the test if StartSliding refuses the velocity.
    /// </summary>
    static Host SlideAt(float speed, float heading = 0)
    {
        var host = Round.New();
        Assert.True(host.Slide.StartSliding(Quaternion.Euler(0, heading, 0) * Vector3.forward * speed));
        return host;
    }

    [Fact]
    public void ASlideOpensADoorAheadAndPassesThrough()
    {
        // Bumps are off, so the speed assertion below only has to account for friction and the
        // door hit.
        using var noBumps = Round.Set(SlideConfig.BumpSpeedLoss, 0f);
        var host = Round.New();
        var door = Door(3f);
        // The twin has no panel and a non-bool trigger; the test only checks that its animator
        // speed follows the main door's.
        door.twinDoor = Door(3f, boolDoor: false, panel: false);
        bool invoked = false;
        door.GetComponent<AnimatedObjectTrigger>().onTriggerBool.AddListener(on => invoked = on);
        host.Slide.StartSliding(Vector3.forward * 10f);
        float before = 0f;
        // The loop stops on the frame the door opens, which leaves before holding the speed at the
        // start of that frame; the 30-frame cap stops a missed door from hanging the test.
        for (int i = 0; i < 30 && !door.isDoorOpened; i++)
        {
            before = host.Slide.GetSlideSpeed();
            host.Frames(1);
        }
        var trigger = door.GetComponent<AnimatedObjectTrigger>();
        Assert.True(door.isDoorOpened && trigger.boolValue && trigger.triggerAnimator.GetBool("open") && invoked);
        Assert.False(door.navMeshObstacle.enabled);
        Assert.Single(trigger.thisAudioSource.oneShots);
        // While the slide passes through, both animators play at 2.5 times speed; 50 frames later
        // both are back at 1.
        Assert.Equal(2.5f, trigger.triggerAnimator.speed);
        Assert.Equal(2.5f, door.twinDoor.GetComponent<Animator>().speed);
        // Expected: one frame of the 2.4 per-second loss, then 0.85 of what remains; for example
        // before 9.8 with a 0.02 s frame gives (9.8 − 0.048) × 0.85 ≈ 8.29.
        Assert.Equal((before - 2.4f * Host.FrameTime) * 0.85f, host.Slide.GetSlideSpeed(), 0.05f);
        host.Frames(50);
        Assert.True(host.Slide.sliding);
        Assert.True(host.Local.transform.position.z > 4f);
        Assert.Equal(1f, trigger.triggerAnimator.speed);
        Assert.Equal(1f, door.twinDoor.GetComponent<Animator>().speed);
    }

    [Fact]
    public void ABlockingColliderFindsTheNearestDoor()
    {
        var host = Round.New();
        var door = Door(1.5f, boolDoor: false, panel: false);
        // The concrete frame box stands exactly where the panel-less door is, so the slide hits a
        // non-door collider and has to find the door near it.
        Host.Box("Frame", "Concrete", new Vector3(0, 1.25f, 1.5f), new Vector3(2, 2.5f, 0.2f));
        // the slide looks the doors up again at most every 5 s
        host.Frames(260);
        host.Slide.StartSliding(Vector3.forward * 10f);
        host.Frames(5);
        Assert.True(door.isDoorOpened);
        Assert.True(host.Slide.sliding);
    }

    [Fact]
    public void FastSlidesBashLockedDoorsAndSlowOnesCrash()
    {
        // DoorBashSpeed is set to 9, so the first run at 10 m/s bashes the locked door and the
        // second run at 8.5 m/s does not.
        using var bash = Round.Set(SlideConfig.DoorBashSpeed, 9f);
        var host = Round.New();
        var door = Door(2f);
        door.isLocked = true;
        host.Slide.StartSliding(Vector3.forward * 10f);
        float before = 0f;
        for (int i = 0; i < 30 && door.isLocked; i++)
        {
            before = host.Slide.GetSlideSpeed();
            host.Frames(1);
        }
        Assert.True(door.isDoorOpened);
        Assert.Contains(door.GetComponent<AudioSource>().oneShots, s => s.clip.name.StartsWith("CrawlerHitWall"));
        // A bash makes a noise of range 30 and loudness 1, costs the player 20 health, and keeps
        // 0.6 of the speed left after one frame of friction.
        Assert.Contains(host.Rounds.noises, n => n.range == 30f && n.loudness == 1f);
        Assert.Equal(80, host.Local.health);
        Assert.Equal((before - 2.4f * Host.FrameTime) * 0.6f, host.Slide.GetSlideSpeed(), 0.2f);

        // Below the bash speed the slide ends against the locked door, and the player stays short
        // of z 2.
        host = Round.New();
        door = Door(2f);
        door.isLocked = true;
        host.Slide.StartSliding(Vector3.forward * 8.5f);
        host.Frames(30);
        Assert.False(host.Slide.sliding);
        Assert.True(door.isLocked);
        Assert.True(host.Local.transform.position.z < 2f);
    }

    [Fact]
    public void GlancingHitsBounceAndHeadOnHitsCrashAndHurt()
    {
        // At 45° the slide meets the wall at x 2.5 at a glancing angle, so it keeps going with its
        // x velocity reversed and does no damage.
        var host = SlideAt(9f, 45f);
        Host.Box("Wall", "Concrete", new Vector3(2.5f, 1.25f, 0), new Vector3(1, 2.5f, 40));
        host.Frames(15);
        Assert.True(host.Slide.sliding);
        Assert.True(host.Slide.velocity.x < 0f);
        Assert.Equal(100, host.Local.health);

        // With DamageVsRunSpeed at 0, damage depends only on the impact speed through the curve
        // below.
        using var fromSix = Round.Set(SlideConfig.DamageVsRunSpeed, 0f);
        // The cases are full health at 10 m/s, 10 health at 10 m/s to show the hit leaves at least
        // 1, and 6.5 m/s near the low end of the curve.
        foreach (var (health, speed) in new[] { (100, 10f), (10, 10f), (100, 6.5f) })
        {
            host = SlideAt(speed);
            host.Local.health = health;
            Host.Box("Wall", "Concrete", new Vector3(0, 1.25f, 1.5f), new Vector3(4, 2.5f, 1));
            float impact = 0f;
            for (int i = 0; i < 30 && host.Slide.sliding; i++)
            {
                // This is the speed less one frame of friction; on the last pass it holds the
                // speed at the moment of the crash.
                impact = host.Slide.GetSlideSpeed() - 2.4f * Host.FrameTime;
                host.Frames(1);
            }
            Assert.False(host.Slide.sliding);
            // 5 at DamageStartSpeed 6 up to 15 at 9 m/s, then on toward 100 at 30 m/s
            float damage = impact < 9f ? Mathf.Lerp(5f, 15f, (impact - 6f) / 3f) : 15f + 85f * (impact - 9f) / 21f;
            // At an impact of 10 the damage is 15 + 85/21 ≈ 19.05, which rounds to 19, so health
            // goes 100 → 81; with 10 health, max(1, 10 − 19) = 1; at 6.5 the lerp gives ≈ 6.67,
            // which rounds to 7, leaving 93.
            Assert.Equal(System.Math.Max(1, health - Mathf.RoundToInt(damage)), host.Local.health);
        }
    }

    [Fact]
    public void HeavyFastSlidesBreakTreesAndLightOnesCrash()
    {
        using var treeSpeed = Round.Set(SlideConfig.TreeBreakSpeed, 9f);
        foreach (float pounds in new[] { 30f, 10f })
        {
            var host = SlideAt(10f);
            // 30 lb gives a carryWeight of ≈ 1.286 and 10 lb ≈ 1.095; the test expects the split
            // at 25 lb, so only the heavier slide breaks the tree and keeps sliding.
            host.Local.carryWeight = 1f + pounds / 105f;
            var tree = Host.Box("Tree", "Wood", new Vector3(0, 2f, 1.5f), new Vector3(0.6f, 4f, 0.6f));
            // The loop ends once the tree is destroyed (it then compares equal to null) or the
            // slide stops.
            for (int i = 0; i < 30 && tree != null && host.Slide.sliding; i++) host.Frames(1);
            Assert.Equal(pounds >= 25f, tree == null);
            Assert.Equal(pounds >= 25f, host.Slide.sliding);
        }
    }
}
