/*
 * Holds game runs that several tests share, each built from hand-written config text. Lazy fields
 * play their run on the first read of Value, and later reads reuse that result. Skeleton2 is a
 * method, so every call plays a new run.
 */
using System;

namespace SummonNPC.Tests;

/// <summary>
/// Game runs that several tests read; each starts once, on a config file written by hand.
/// </summary>
internal static class Runs
{
    public static readonly Lazy<GameRun> FirstStart = new(() => new GameRun().Play("local --seed 1 --casts 2"));

    /// <summary>
    /// The name list has an empty entry between two names, and every equipment slot is set, Legs to
    /// None.
    /// </summary>
    public static readonly Lazy<GameRun> Dressed = new(() => new GameRun(
        """
        [Summon]
        NPC Names = Astrid, ,Bjorn
        [Appearance]
        Body Type = Female
        Hair = Hair1
        Beard = Beard2
        Hair Color = #FF0000
        Skin Color = #112233
        [Equipment]
        Helmet Prefab = HelmetYule
        Chest Prefab = ArmorIronChest
        Legs Prefab = None
        Cape Prefab = CapeLinen
        Melee Weapon = AxeBronze
        Bow Prefab = BowFineWood
        ShieldWood Appearance = ShieldBanded
        """).Play("local --seed 3 --casts 4"));

    /// <summary>
    /// Puts the shield replacements under their own section, one of them naming the unknown prefab
    /// "Nope".
    /// </summary>
    public static readonly Lazy<GameRun> Skeleton = new(() => new GameRun(
        """
        [Appearance]
        Body Type = Skeleton
        [Equipment]
        Helmet Prefab = HelmetPadded
        [Shield Replacements]
        ShieldWood Appearance = ShieldBanded
        ShieldBronzeBuckler Appearance = Nope
        """).Play("local --seed 1 --casts 1"));

    /// <summary>
    /// The helmet and chest arguments go straight into the config text.
    /// </summary>
    public static GameRun Skeleton2(string helmet, string chest) => new GameRun(
        $"""
        [Appearance]
        Body Type = Skeleton
        [Equipment]
        Helmet Prefab = {helmet}
        Chest Prefab = {chest}
        """).Play("local --seed 1 --casts 1");
}
