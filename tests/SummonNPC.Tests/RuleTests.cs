/*
 * Exercises the config rules the summons depend on. It covers falling back on unusable values,
 * option lists filtered from the item database, accepted colour forms, helmets hiding hair,
 * skeleton helmet fit and a server switching the mod off. Runs that several tests read are built
 * lazily, so each config plays once however many tests use it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SummonNPC.Tests;

/// <summary>
/// The rules and error paths that the jobs rest on, read from the stand-in game.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Shared by three tests. Its name list holds only a comma, so no name survives, and "red" and
    /// "#FFF" are both rejected colour forms.
    /// </summary>
    private static readonly Lazy<GameRun> Odd = new(() => new GameRun(
        """
        [Summon]
        NPC Names = ,
        [Appearance]
        Hair = Hair2
        Hair Color = red
        Skin Color = #FFF
        [Equipment]
        Helmet Prefab = HelmetLeather
        """).Play("local --seed 1 --casts 2"));

    [Fact]
    public void OptionListsFilterTheItemDatabase()
    {
        GameRun run = Runs.FirstStart.Value;

        // Each list is compared as one joined string, so the leading None or Default entry, the
        // order and every member must match exactly.
        Assert.Equal("None, HelmetBerserkerHood, HelmetBronze, HelmetLeather, HelmetPadded, HelmetTrollLeather, HelmetYule", string.Join(", ", run.Options("Helmet Prefab")));
        Assert.Equal("None, ArmorBronzeChest, ArmorIronChest, ArmorLeatherChest, ArmorRagsChest, ArmorTunic1", string.Join(", ", run.Options("Chest Prefab")));
        Assert.Equal("Default, AxeBronze, KnifeFlint, SwordBronze, Tankard_dvergr", string.Join(", ", run.Options("Melee Weapon")));
        Assert.Equal("Default, Bow, BowFineWood", string.Join(", ", run.Options("Bow Prefab")));
        Assert.Equal("Default, ShieldBanded, ShieldBronzeBuckler, ShieldWood", string.Join(", ", run.Options("ShieldBronzeBuckler Appearance")));
    }

    [Fact]
    public void NoUsableNamesGiveNpcWithOneWarning()
    {
        GameRun run = Odd.Value;

        Assert.All(run.Summons, summon => Assert.Equal("NPC", summon["name"]));
        Assert.Equal(2, run.Summons.Count);
        // Two casts but exactly one match, so the warning must not repeat for each summon.
        Assert.Single(Regex.Matches(run.Output, "NPC Names contains no usable names"));
    }

    [Fact]
    public void ColoursTakeOnlyLongHexForms()
    {
        GameRun invalid = Odd.Value;
        Assert.Single(Regex.Matches(invalid.Output, "Invalid Hair Color 'red'"));
        Assert.Single(Regex.Matches(invalid.Output, "Invalid Skin Color '#FFF'"));
        // Rejected colours fall back to these values on every summon rather than failing the cast.
        Assert.All(invalid.Summons, summon => Assert.Equal(("(0.75, 0.60, 0.45)", "#A6A6A6"), (summon["hairColor"], summon["skin"])));

        // Eight-digit forms are accepted, and their last two digits are dropped: #00FF0080 gives
        // (0.00, 1.00, 0.00) and #11223344 gives #112233.
        GameRun withAlpha = new GameRun("[Appearance]\nHair Color = #00FF0080\nSkin Color = #11223344\n").Play("local --casts 1");
        Assert.Equal(("(0.00, 1.00, 0.00)", "#112233"), (withAlpha.Summons[0]["hairColor"], withAlpha.Summons[0]["skin"]));
    }

    [Fact]
    public void HelmetThatHidesHairHidesTheConfiguredHairAndBeard()
    {
        // The config asks for Hair2, but HelmetLeather hides hair and beard, so both read "none".
        Assert.All(Odd.Value.Summons, summon => Assert.Equal(("HelmetLeather", "none", "none"), (summon["helmet"], summon["hair"], summon["beard"])));
    }

    [Fact]
    public void SkeletonHelmetFitHasPerPrefabTweaksAndTunicsShowTheOverlay()
    {
        GameRun yule = Runs.Skeleton2("HelmetYule", "ArmorTunic1");
        // HelmetYule raises the helmet by 0.19, and a tunic chest shows its overlay.
        Assert.Equal(("(0.00, 0.19, 0.00)", "shown:ArmorTunic1_chest_d"), (yule.Summons[0]["helmetOffset"], yule.Summons[0]["overlay"]));

        GameRun hood = Runs.Skeleton2("HelmetBerserkerHood", "None");
        Assert.Equal(("(0.03, 0.12, -0.03)", "hidden"), (hood.Summons[0]["helmetOffset"], hood.Summons[0]["overlay"]));
    }

    [Fact]
    public void ServerThatDisablesTheModLeavesClientsVanilla()
    {
        GameRun client = new GameRun();
        // The client keeps its default config, so only the server's setting can turn the mod off.
        new GameRun("[General]\nEnable Mod = false\n").Serve(client);

        Assert.Contains("SummonNPC is disabled by the server configuration", client.Output);
        // The single summon is the plain Skeleton_Friendly, not a dressed NPC.
        Assert.Equal("Skeleton_Friendly", Assert.Single(client.Summons)["who"]);
    }
}
