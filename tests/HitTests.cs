/*
 * Covers what a slide does when it reaches other players and monsters, and the network messages
 * that carry knockback and stuns. SlideInto places the second player facing the local one and
 * starts the local slide toward it. Receive plays another peer: it sets the server flag, the
 * client id and the local player, then hands a captured message to the messaging manager. Sent
 * messages are captured as a name, an optional target client and bytes. Tests check that routing,
 * then replay the same bytes on the receiving side.
 */
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class HitTests
{
    /// <summary>
    /// Two players; the local one slides along +z at the speed toward the other, standing at z.
    /// </summary>
    static Host SlideInto(float speed, float z = 2f)
    {
        var host = Round.New(2);
        // A 180° turn makes the standing player face the slider, along −z.
        Round.Place(host, host.Players[1], new Vector3(0, 0, z), 180);
        Assert.True(host.Slide.StartSliding(Vector3.forward * speed));
        return host;
    }

    static CustomMessagingManager Messages(Host host) => host.Network.CustomMessagingManager;

    /// <summary>
    /// Plays the receiving peer: its player becomes the local one, then the message is handed to its handler.
    /// </summary>
    static void Receive(Host host, int peer, (string name, ulong? target, byte[] bytes) message, ulong sender)
    {
        // Peer 0 is the server.
        host.Network.IsServer = peer == 0;
        host.Network.LocalClientId = (ulong)peer;
        GameNetworkManager.Instance.localPlayerController = host.Players[peer];
        Messages(host).Deliver(message.name, sender, message.bytes);
    }

    [Fact]
    public void TheRoundStartLoadsClipsAndHandlers()
    {
        var host = Round.New(2);
        // Round start loads three DragFoot clips and takes the crawler's wall-hit clip for door
        // bashes.
        Assert.Equal(3, PlayerSlide.dragFootSFX.Length);
        Assert.Same(Object.FindObjectsOfType<CrawlerAI>()[0].hitWallSFX, PlayerSlide.doorBashSFX);
        // A knockback payload is a player index followed by a force; the receiver applies the
        // force to that player, and with y at 12 the shake is Big.
        var writer = new FastBufferWriter(32, Unity.Collections.Allocator.Temp);
        writer.WriteValueSafe(1);
        writer.WriteValueSafe(new Vector3(0, 12, 0));
        Receive(host, 1, ("SlidingCompany.Knockback", 1, writer.ToArray()), 0);
        Assert.Equal(new Vector3(0, 12, 0), host.Players[1].externalForceAutoFade);
        Assert.Equal(ScreenShakeType.Big, host.Hud.shakes.Single());
    }

    [Fact]
    public void FastSlidesHurtAndThrowPlayersAhead()
    {
        using var damage = Round.Set(SlideConfig.PlayerHitMode, "Damage");
        var host = SlideInto(10f);
        host.Frames(20);
        float speed = 10f - 2.4f * 0.1f;
        // Damage is 15 × (1 + (speed − 8)/27): at 9.76 m/s that is ≈ 15.98, which rounds to 16 and
        // leaves 84 health.
        Assert.Equal(100 - Mathf.RoundToInt(15 * (1 + (speed - 8f) / 27f)), host.Players[1].health);
        // The slider is the server here, so the knockback goes straight to client 1, and the shove
        // RPC reports True for a fast hit.
        var knockback = Messages(host).sentMessages.Single();
        Assert.Equal(("SlidingCompany.Knockback", (ulong?)1), (knockback.name, knockback.target));
        Assert.Contains("Shove:True", host.Local.rpcsSent);

        // Replayed on peer 1, the force throws the player both up and sideways by more than 5; a y
        // above 10 gives the Big shake.
        Receive(host, 1, knockback, 0);
        Vector3 force = host.Players[1].externalForceAutoFade;
        Assert.True(force.y > 5f && Mathf.Abs(force.x) > 5f);
        Assert.Equal(force.y > 10f ? ScreenShakeType.Big : ScreenShakeType.Small, host.Hud.shakes.Single());
    }

    /// <summary>
    /// Knockback mode sends the throw but deals no damage; Off does neither.
    /// </summary>
    [Theory]
    [InlineData("Knockback", 100, 1)]
    [InlineData("Off", 100, 0)]
    public void HitModesDecideWhatAHitDoes(string mode, int health, int messages)
    {
        using var set = Round.Set(SlideConfig.PlayerHitMode, mode);
        var host = SlideInto(10f);
        host.Frames(60);
        Assert.Equal(health, host.Players[1].health);
        Assert.Equal(messages, Messages(host).sentMessages.Count);
    }

    [Fact]
    public void ASlowSlideBumpingIntoAPlayerEndsWithAShove()
    {
        // A 4.5 m/s slide into a player 1 m away ends within two frames with a slow shove, a
        // 0.55-volume sound and no message.
        var host = SlideInto(4.5f, 1f);
        host.Frames(2);
        Assert.False(host.Slide.sliding);
        Assert.Contains("Shove:False", host.Local.rpcsSent);
        Assert.Equal(0.55f, host.Local.movementAudio.oneShots.Single().volume);
        Assert.Empty(Messages(host).sentMessages);
    }

    [Fact]
    public void ClientsSendKnockbackThroughTheServerAndBadIndicesAreDropped()
    {
        var host = SlideInto(10f);
        // As client 2, the slider sends the knockback to the server (target 0) instead of to the
        // victim.
        host.Network.IsServer = false;
        host.Network.LocalClientId = 2;
        host.Frames(20);
        var toServer = Messages(host).sentMessages.Single();
        Assert.Equal((ulong?)0, toServer.target);
        Messages(host).sentMessages.Clear();
        // the server passes it on to the victim's client
        host.Network.IsServer = true;
        host.Network.LocalClientId = 0;
        Messages(host).Deliver(toServer.name, 2, toServer.bytes);
        Assert.Equal((ulong?)1, Messages(host).sentMessages.Single().target);

        // Index 7 names no player, so the server sends nothing further.
        var writer = new FastBufferWriter(32, Unity.Collections.Allocator.Temp);
        writer.WriteValueSafe(7);
        writer.WriteValueSafe(Vector3.up);
        Messages(host).Deliver("SlidingCompany.Knockback", 1, writer.ToArray());
        Assert.Single(Messages(host).sentMessages);
    }

    static EnemyAI Enemy(float z, bool canDie = true)
    {
        var go = new GameObject("Enemy");
        // The enemy is spawned so that a received stun can find it; the trigger box with
        // EnemyAICollisionDetect is what the slide actually touches.
        go.AddComponent<NetworkObject>().Spawn();
        var enemy = go.AddComponent<EnemyAI>();
        enemy.enemyType.canDie = canDie;
        var body = Host.Box("EnemyBody", "Untagged", new Vector3(0, 1, z), new Vector3(0.8f, 2, 0.8f));
        body.isTrigger = true;
        body.gameObject.AddComponent<EnemyAICollisionDetect>().mainScript = enemy;
        return enemy;
    }

    [Fact]
    public void FastSlidesStunMonstersAndTellTheOthers()
    {
        var host = Round.New();
        var enemy = Enemy(1.5f);
        host.Slide.StartSliding(Vector3.forward * 10f);
        host.Frames(1);
        // The stun lasts 1.5 and names the slider. The slide keeps 0.7 of its speed after one
        // frame of friction, and the stun goes to everyone (no target).
        Assert.Equal(1.5f, enemy.stunNormalizedTimer);
        Assert.Same(host.Local, enemy.stunnedByPlayer);
        Assert.Equal((10f - 2.4f * Host.FrameTime) * 0.7f, host.Slide.GetSlideSpeed(), 0.15f);
        var stun = Messages(host).sentMessages.Single();
        Assert.Equal(("SlidingCompany.Stun", (ulong?)null), (stun.name, stun.target));

        // a client applies a received stun to a spawned, living monster only
        enemy.SetEnemyStunned(false);
        // Delivered on the server, the stun is sent on once more. Delivered on a client, a dead
        // enemy is left unstunned.
        Receive(host, 1 - 1, stun, 1);
        Assert.Equal(2, Messages(host).sentMessages.Count);
        host.Network.IsServer = false;
        host.Network.LocalClientId = 1;
        enemy.SetEnemyStunned(false);
        enemy.isEnemyDead = true;
        Messages(host).Deliver(stun.name, 0, stun.bytes);
        Assert.Equal(0f, enemy.stunNormalizedTimer);
    }

    [Fact]
    public void DamageModeHitsMonstersOncePerCooldown()
    {
        using var damage = Round.Set(SlideConfig.EnemyHitMode, "Damage");
        var host = Round.New();
        var enemy = Enemy(1.5f);
        var immortal = Enemy(1.5f, canDie: false);
        host.Slide.StartSliding(Vector3.forward * 10f);
        host.Frames(10);
        // Over 10 frames of contact the mortal enemy loses one point only, the canDie-false one
        // keeps 3, and no message is sent.
        Assert.Equal(2, enemy.enemyHP);
        Assert.Equal(3, immortal.enemyHP);
        Assert.Empty(Messages(host).sentMessages);
    }

    [Fact]
    public void SlidersAreNotShoved()
    {
        // A walking player shoves another only when that other isn't sliding. The other's
        // PlayerSlide is disabled so the sliding flag stays as set.
        foreach (bool sliding in new[] { true, false })
        {
            var host = Round.New(2);
            Round.Place(host, host.Players[1], new Vector3(0, 0, 0.6f), 180);
            var other = host.Players[1].GetComponent<PlayerSlide>();
            other.enabled = false;
            other.sliding = sliding;
            UnityEngine.InputSystem.InputSystem.actions.FindAction("Move").SetValue(new Vector2(0, 1));
            host.Local.movementSpeed = 0.2f;
            host.Frames(2);
            Host.Sprint(false);
            Assert.Equal(!sliding, host.Players[1].externalForceAutoFade != Vector3.zero);
        }
    }

    [Fact]
    public void FastSlidersDodgeGrabs()
    {
        var host = Round.New();
        var giant = new GameObject("Giant").AddComponent<ForestGiantAI>();
        var bird = new GameObject("OldBird").AddComponent<RadMechAI>();
        host.Slide.StartSliding(Vector3.forward * 10f);
        // Grabs by the giant and the RadMechAI miss the sliding player; once the slide stops, both
        // land.
        giant.GrabPlayerServerRpc(0);
        bird.GrabPlayerServerRpc(0);
        Assert.Null(giant.inSpecialAnimationWithPlayer);
        Assert.Null(bird.inSpecialAnimationWithPlayer);
        host.Slide.StopSliding();
        giant.GrabPlayerServerRpc(0);
        bird.GrabPlayerServerRpc(0);
        Assert.Same(host.Local, giant.inSpecialAnimationWithPlayer);
        Assert.Same(host.Local, bird.inSpecialAnimationWithPlayer);
    }
}
