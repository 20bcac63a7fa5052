/*
 * Each test starts a new round with Round.New and checks what loading left behind: the written
 * config file, saved values versus fallbacks, the synced entry container, and the sound, particle
 * and animation assets for each surface.
 */
using System.IO;
using CSync.Lib;
using UnityEngine;
using Xunit;

public class LoadTests
{
    [Fact]
    public void LoadingWritesTheConfigAndPatchesPlayers()
    {
        var host = Round.New();
        string text = File.ReadAllText(Round.ConfigFile);
        Assert.Contains("[Slide]", text);
        Assert.Contains("MinStartSpeed = 5", text);
        Assert.Contains("[Surface.Snow]", text);
        // The pattern accepts only non-bracket characters after the Snow header, so the Friction
        // line must lie inside that section, before the next header starts.
        Assert.Matches(@"\[Surface\.Snow\][^\[]*Friction = 0\.4\r?\n", text);
        Assert.Contains("DefaultSlideKey = LeftCtrl", text);
        Assert.NotNull(host.Local.GetComponent<PlayerSlide>());
    }

    [Fact]
    public void SavedValuesWinAndUnlistedOptionsFallBack()
    {
        Round.New();
        Assert.Equal(0.5f, SlidingCompanyPlugin.SlideVolume.Value);
        Assert.Equal("Knockback", SlideConfig.PlayerHitMode.Value);
        Assert.Equal("Toggle", SlidingCompanyPlugin.SlideMode.Value);
        // a saved key that nothing binds stays in the file
        Assert.Contains("RetiredKey = 2", File.ReadAllText(Round.ConfigFile));
    }

    [Fact]
    public void EverySyncedEntryIsInTheContainer()
    {
        Round.New();
        // The lookup by this string must return the SlideConfig that owns the container; the fixed
        // count fails if any synced entry is added or dropped.
        var config = (SlideConfig)ConfigManager.Registered("CyveDex.SlidingCompany");
        Assert.Equal(116 + 44, config.EntryContainer.Count);
        Assert.Contains(config.EntryContainer, e => e.Key.Definition.Section == "Surface.None" && e.Key.Definition.Key == "Roughness");
        Assert.Contains(config.EntryContainer, e => e.Key.Definition.Key == "TurnRateDegrees");
        // Assert.Same requires the entry stored under Snow friction's synced identifier to be the
        // very object held in SurfaceFriction.
        Assert.Same(SlideConfig.SurfaceFriction[(int)SlideSurface.Snow], config.EntryContainer[CSync.Extensions.ConfigEntryExtensions.ToSyncedEntryIdentifier(SlideConfig.SurfaceFriction[(int)SlideSurface.Snow].BoxedEntry)]);
    }

    [Fact]
    public void AssetsLoadPerSurface()
    {
        Round.New();
        Assert.Equal("SlideStart20", SlidingCompanyPlugin.slideStartSFX[19].name);
        Assert.Equal("SlideLoopMetalSlow", SlidingCompanyPlugin.slideLoopSFX[(int)SlideSurface.Metal].name);
        Assert.Equal("SlideLoopMetalFast", SlidingCompanyPlugin.slideLoopFastSFX[(int)SlideSurface.Metal].name);
        Assert.Equal("SlideLoopGround", SlidingCompanyPlugin.slideLoopSFX[(int)SlideSurface.Rock].name);
        // Rock has no fast loop, and no dust is loaded for the None surface, so these slots are
        // expected to be null.
        Assert.Null(SlidingCompanyPlugin.slideLoopFastSFX[(int)SlideSurface.Rock]);
        Assert.Null(SlidingCompanyPlugin.dustParticles[(int)SlideSurface.None]);
        Assert.NotNull(SlidingCompanyPlugin.dustParticles[(int)SlideSurface.Grass]);
        Assert.NotNull(SlidingCompanyPlugin.speedVolume);
        Assert.Equal(0.5f, SlidingCompanyPlugin.slideOutAnimation.length);
    }
}
