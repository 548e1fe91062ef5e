/*
 * End-to-end checks of the plug-in, each made inside the game built in the stubs and judged only
 * from what that game wrote. A test takes a finished run, either one of the shared runs kept in
 * Runs or one it starts itself with Play or Serve. It then asserts on three things: the run's
 * printed output, its config file text, and the parsed "looks" lines. Summons holds the summons'
 * looks lines and Looks[0] the player's. The shared runs are read by several tests, so none of
 * these tests may change them.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SummonNPC.Tests;

/// <summary>
/// One test for each thing the plug-in does in the game, read from what the stand-in game prints.
/// </summary>
public class GameTests
{
    [Fact]
    public void LoadsBindsItsSettingsAndPatches()
    {
        GameRun run = Runs.FirstStart.Value;

        Assert.Contains("[Info:SummonNPC] Loading SummonNPC.", run.Output);
        // The whole output is searched, so an exception that was logged and then swallowed during
        // loading still fails this test.
        Assert.DoesNotContain("Exception", run.Output);
        Assert.Contains("Enable Mod = true", run.Config);
        Assert.Contains("Debug Logging = false", run.Config);
        Assert.Contains("NPC Names = NPC", run.Config);
        Assert.Contains("Body Type = Male", run.Config);
        // With the settings of the first start every summon wears HelmetBronze, while the player's
        // own default helmet in World is HelmetPadded. So this shows the plug-in's setting and not
        // gear copied from the player.
        Assert.All(run.Summons, summon => Assert.Equal("HelmetBronze", summon["helmet"]));
    }

    [Fact]
    public void BindsAppearanceChoicesFromTheItemDatabase()
    {
        GameRun run = Runs.FirstStart.Value;

        // The choices are the Customization items in the order World.CreateItems adds them, so
        // reordering that list changes what this expects.
        Assert.Equal(new[] { "HairNone", "Hair1", "Hair2", "Hair3" }, run.Options("Hair"));
        Assert.Equal(new[] { "BeardNone", "Beard1", "Beard2", "Beard3" }, run.Options("Beard"));
        Assert.Contains("Hair Color = #8C6345", run.Config);
        Assert.Contains("Skin Color = #A6A6A6", run.Config);
        Assert.Equal("None", run.Options("Helmet Prefab")[0]);
        Assert.Equal("None", run.Options("Cape Prefab")[0]);
        Assert.Equal("Default", run.Options("Melee Weapon")[0]);
        Assert.Equal("Default", run.Options("ShieldWood Appearance")[0]);
    }

    [Fact]
    public void MovesOldShieldSettings()
    {
        GameRun run = Runs.Skeleton.Value;

        // After the move the old section is gone, a valid old value (ShieldBanded) carries over
        // and an unknown one ('Nope') falls back to Default with one warning.
        Assert.DoesNotContain("[Shield Replacements]", run.Config);
        Assert.Contains("ShieldWood Appearance = ShieldBanded", run.Config);
        Assert.Contains("ShieldBronzeBuckler Appearance = Default", run.Config);
        Assert.Contains("[Warning:SummonNPC] Previous shield appearance 'Nope' is unavailable; using Default.", run.Output);
    }

    [Fact]
    public void DeadRaiserSpawnsTheNpc()
    {
        Assert.All(Runs.FirstStart.Value.Summons, summon => Assert.Equal(("SummonNPC_Summon", "MaleBody"), (summon["who"], summon["body"])));
        Assert.All(Runs.Dressed.Value.Summons, summon => Assert.Equal("FemaleBody", summon["body"]));
        Assert.All(Runs.Skeleton.Value.Summons, summon => Assert.Equal(("SummonNPC_Summon", "SkeletonBody"), (summon["who"], summon["body"])));

        // A local game counts as its own server (ZNet treats every mode but client as server), so
        // the local file's Enable Mod = false is reported as the server configuration. The one
        // summon is then the game's own Skeleton_Friendly.
        GameRun disabled = new GameRun("[General]\nEnable Mod = false\n").Play("local --casts 1");
        Assert.Contains("SummonNPC is disabled by the server configuration", disabled.Output);
        Assert.Equal("Skeleton_Friendly", Assert.Single(disabled.Summons)["who"]);

        // World keeps its prefabs across loads, so the second world registers against the same
        // staff. Registration must succeed once per world (two "now spawns" lines) without
        // reporting that the staff lost its skeleton.
        GameRun nextWorld = new GameRun().Play("local --casts 1 --worlds 2");
        Assert.DoesNotContain("no longer references Skeleton_Friendly", nextWorld.Output);
        Assert.Equal(2, Regex.Matches(nextWorld.Output, "Dead Raiser now spawns").Count);
    }

    [Fact]
    public void EachSummonGetsAName()
    {
        GameRun run = Runs.Dressed.Value;

        // Distinct and sorted, so this checks which names were used at all, not which summon got
        // which.
        Assert.Equal(new[] { "Astrid", "Bjorn" }, run.Summons.Select(summon => summon["name"]).Distinct().OrderBy(name => name));
    }

    [Fact]
    public void ArmourLooksReplaceTheSummonsGearOnly()
    {
        GameRun run = Runs.Dressed.Value;

        // The summons take only the configured armour: no legs, and cape variant 0 even though
        // World gives the CapeLinen prefab variant 1. The player keeps its default gear and that
        // variant 1.
        Assert.All(run.Summons, summon => Assert.Equal(
            ("HelmetYule", "ArmorIronChest", "none", "CapeLinen", "0"),
            (summon["helmet"], summon["chest"], summon["legs"], summon["cape"], summon["capeVariant"])));
        var player = run.Looks[0];
        Assert.Equal(
            ("HelmetPadded", "ArmorLeatherChest", "ArmorLeatherLegs", "CapeLinen", "1"),
            (player["helmet"], player["chest"], player["legs"], player["cape"], player["capeVariant"]));
    }

    [Fact]
    public void HairBeardAndColours()
    {
        GameRun run = Runs.Dressed.Value;

        // Hair colour prints as a vector and skin as a hex tint. The player's skin is "none"
        // because PrintLooks prints none when the body's property block is empty.
        Assert.All(run.Summons, summon => Assert.Equal(
            ("Hair1", "Beard2", "(1.00, 0.00, 0.00)", "#112233"),
            (summon["hair"], summon["beard"], summon["hairColor"], summon["skin"])));
        Assert.Equal(("Hair3", "none"), (run.Looks[0]["hair"], run.Looks[0]["skin"]));
    }

    [Fact]
    public void WeaponLooks()
    {
        GameRun run = Runs.Dressed.Value;
        var hands = run.Summons.Select(summon => (summon["right"], summon["left"], summon["leftVariant"])).ToList();

        // One tuple for each of the skeleton's three random item sets in World: the two
        // sword-and-shield sets and the bow set, each with its configured looks.
        Assert.Contains(("AxeBronze", "ShieldBanded", "0"), hands);
        Assert.Contains(("AxeBronze", "ShieldBronzeBuckler", "0"), hands);
        Assert.Contains(("none", "BowFineWood", "0"), hands);
        Assert.DoesNotContain(run.Summons, summon => summon["right"] == "skeleton_sword2");
    }

    [Fact]
    public void SkeletonBodyFit()
    {
        // A rigid helmet mount gets one offset, and the bronze chest shows on the skeleton through
        // an overlay using its _chest_d texture.
        Assert.All(Runs.Skeleton.Value.Summons, summon => Assert.Equal(
            ("HelmetPadded", "rigid", "(0.00, 0.16, -0.06)", "shown:ArmorBronzeChest_chest_d"),
            (summon["helmet"], summon["helmetAttach"], summon["helmetOffset"], summon["overlay"])));

        // HelmetTrollLeather is the helmet World mounts on attach_skin, so it takes the skinned
        // path and a different offset. ArmorIronChest is not an armour the overlay shows, so the
        // overlay stays hidden.
        GameRun skinned = Runs.Skeleton2("HelmetTrollLeather", "ArmorIronChest");
        Assert.All(skinned.Summons, summon => Assert.Equal(
            ("skinned", "(0.00, 0.10, -0.06)", "hidden"),
            (summon["helmetAttach"], summon["helmetOffset"], summon["overlay"])));
    }

    [Fact]
    public void ClientsTakeTheServersSettings()
    {
        GameRun client = new GameRun("[Summon]\nNPC Names = Local\n[Equipment]\nHelmet Prefab = None\n");
        GameRun unmodded = new GameRun(withPlugin: false);
        // Serve runs the server together with both clients: a modded client whose local name and
        // helmet differ, and a client without the plug-in. The modded client must wait for the
        // sync before the staff registers, take the server's name and helmet, and restore its own
        // values afterwards. The unmodded client is refused and never summons.
        GameRun server = new GameRun("[Summon]\nNPC Names = Astrid\n[Equipment]\nHelmet Prefab = HelmetYule\n").Serve(client, unmodded);

        var summon = Assert.Single(client.Summons);
        Assert.Equal(("Astrid", "HelmetYule"), (summon["name"], summon["helmet"]));
        Assert.True(client.Output.IndexOf("Waiting for the server configuration sync") < client.Output.IndexOf("Dead Raiser now spawns"));
        Assert.Contains("Restored the local configuration for SummonNPC.", client.Output);
        Assert.Equal("Astrid", Assert.Single(server.Summons)["name"]);
        Assert.Contains("Disconnected: SummonNPC is not installed; this server requires version 0.7.0 or newer.", unmodded.Output);
        Assert.Empty(unmodded.Summons);
    }
}
