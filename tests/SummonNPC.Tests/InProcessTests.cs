/*
 * Checks run against one copy of the plug-in and the world built in the stubs, loaded into this
 * process. xUnit builds that copy once through the InProcessGame fixture and shares it by every
 * test in this class. The fixture points Console at a StringWriter before anything loads, so LogOf
 * can cut out just what one action printed. Tests that need their own objects clone them under an
 * inactive holder, so nothing they make wakes in the shared world. Register builds a fresh
 * ZNetScene whose Awake makes the plug-in register against the given prefabs. The settings and
 * version tests talk to ConfigSync directly with hand-built packages.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using ServerSync;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using Object = UnityEngine.Object;

namespace SummonNPC.Tests;

/// <summary>
/// The plug-in loaded once into this process with the stand-in world, as the game would hold it.
/// </summary>
public sealed class InProcessGame
{
    public readonly StringWriter Log = new();
    public readonly ZNetScene Scene;

    public InProcessGame()
    {
        // Swapped before the plug-in loads so its loading lines land in Log too. Log is shared by
        // every test here and never cleared, which is why LogOf slices from an offset.
        Console.SetOut(Log);
        // A new GUID-named temp folder per fixture, so no settings file from an earlier run is
        // picked up.
        Chainloader.Start(Path.Combine(Path.GetTempPath(), "summonnpc-" + Guid.NewGuid().ToString("N")));
        new GameObject("Plug-ins").AddComponent<SummonNpcPlugin>();
        // The world is built after the plug-in object exists, so the ZNetScene that World.Create
        // activates triggers the plug-in's registration in this shared world.
        World.Create();
        Scene = ZNetScene.instance;
    }

    /// <summary>
    /// What the game logged while the action ran.
    /// </summary>
    public string LogOf(Action action)
    {
        // The length of the log is taken before the action. For example, if 120 characters were
        // already logged and the action adds 40, Substring(120) returns just those 40.
        int start = Log.GetStringBuilder().Length;
        action();
        return Log.ToString().Substring(start);
    }
}

public class InProcessTests : IClassFixture<InProcessGame>
{
    private readonly InProcessGame _game;

    public InProcessTests(InProcessGame game)
    {
        _game = game;
    }

    [Fact]
    public void FindMatchingBoneFollowsTheNamePath()
    {
        Transform source = Chain("Root", "Hips", "Spine");
        Transform target = Chain("Root", "Hips", "Spine");
        Transform spine = source.Find("Hips/Spine");

        // Bones are matched by their name path below each root. The source root maps to the target
        // itself, a bone outside source's hierarchy gives null, and so does a path the target
        // lacks (the last chain has no Spine under Hips).
        Assert.Same(target.Find("Hips/Spine"), RegisterSummonNpcPatch.FindMatchingBone(source, target, spine));
        Assert.Same(target, RegisterSummonNpcPatch.FindMatchingBone(source, target, source));
        Assert.Null(RegisterSummonNpcPatch.FindMatchingBone(source.Find("Hips"), target, Chain("Other", "Spine").Find("Spine")));
        Assert.Null(RegisterSummonNpcPatch.FindMatchingBone(source, Chain("Root", "Hips"), spine));
    }

    [Fact]
    public void RegistrationRefusesMissingPrefabsAndIncompatibleBodies()
    {
        GameObject player = _game.Scene.GetPrefab("Player");
        GameObject skeleton = _game.Scene.GetPrefab("Skeleton_Friendly");
        GameObject staff = _game.Scene.GetPrefab("StaffSkeleton");
        // Without the staff among the prefabs, registration stops with the missing-prefab message
        // and goes no further.
        Assert.Contains("Could not find the vanilla Player, StaffSkeleton, or Skeleton_Friendly prefab", Register(player, skeleton));

        // Dropping the first bind pose gives, with World's nine bones, bones=9 and bind poses=8.
        // The regex captures the bone count and the lookahead (?!\1,) demands a different
        // bind-pose count.
        GameObject fewerBindPoses = PlayerCopy(player, visuals => visuals.m_models[0].m_mesh.bindposes = visuals.m_models[0].m_mesh.bindposes.Skip(1).ToArray());
        Assert.Matches(@"bones=(\d+), bind poses=(?!\1,)\d+,", Register(fewerBindPoses, skeleton, staff));

        GameObject noMaterial = PlayerCopy(player, visuals =>
        {
            // One null material slot plus two submeshes. The log reports materials=0, so null
            // slots are not counted, and PlayerCopy has also left every base material null.
            visuals.m_bodyModel.sharedMaterials = new Material[] { null };
            visuals.m_models[0].m_mesh.subMeshCount = 2;
        });
        Assert.Contains("materials=0, submeshes=2", Register(noMaterial, skeleton, staff));
    }

    [Fact]
    public void ConfiguredNamesResolveToPrefabHashes()
    {
        // Blank text and "none" both succeed with hash 0, meaning no item. Names are trimmed
        // first, so " HelmetBronze " hashes as "HelmetBronze".
        Assert.True(SummonAppearance.TryGetConfiguredPrefabHash(" ", out int blank));
        Assert.True(SummonAppearance.TryGetConfiguredPrefabHash("none", out int none));
        Assert.True(SummonAppearance.TryGetConfiguredPrefabHash(" HelmetBronze ", out int bronze));
        Assert.Equal((0, 0, "HelmetBronze".GetStableHashCode()), (blank, none, bronze));

        string log = _game.LogOf(() =>
        {
            // The same unknown name fails twice but is reported once, so a repeated lookup of a
            // bad setting does not flood the log.
            Assert.False(SummonAppearance.TryGetConfiguredPrefabHash("HelmetMissing", out _));
            Assert.False(SummonAppearance.TryGetConfiguredPrefabHash("HelmetMissing", out _));
        });
        Assert.Single(Regex.Matches(log, "Could not resolve appearance prefab 'HelmetMissing'"));
    }

    [Fact]
    public void ChestOverlayShowsListedArmourOnlyWithAGraphicsDevice()
    {
        // Cloned under an inactive holder so the skeleton's components never wake or register in
        // the shared world.
        VisEquipment skeleton = Object.Instantiate(_game.Scene.GetPrefab("Skeleton_Friendly"), Inactive()).GetComponent<VisEquipment>();
        SkeletonChestOverlay overlay = SkeletonChestOverlay.Create(_game.Scene.GetPrefab("Player").GetComponent<VisEquipment>(), skeleton);
        SkinnedMeshRenderer renderer = overlay.GetComponent<SkinnedMeshRenderer>();

        // World gives ArmorBronzeChest textures, so the overlay shows with its _chest_d map.
        // ArmorIronChest is textured too yet hides it, so only listed armour shows. Hash 0,
        // meaning no chest, hides an overlay that was shown.
        overlay.ApplyArmor("ArmorBronzeChest".GetStableHashCode());
        Assert.True(renderer.enabled);
        Assert.Equal("ArmorBronzeChest_chest_d", renderer.sharedMaterial.mainTexture.name);
        overlay.ApplyArmor("ArmorIronChest".GetStableHashCode());
        Assert.False(renderer.enabled);
        overlay.ApplyArmor("ArmorBronzeChest".GetStableHashCode());
        overlay.ApplyArmor(0);
        Assert.False(renderer.enabled);

        // With no graphics device even listed armour stays hidden. The finally puts Vulkan back so
        // later tests in this shared process still see a device.
        SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
        try
        {
            overlay.ApplyArmor("ArmorBronzeChest".GetStableHashCode());
            Assert.False(renderer.enabled);
        }
        finally
        {
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Vulkan;
        }
    }

    [Fact]
    public void ClientGetsItsLocalValuesBackAfterLeaving()
    {
        ConfigFile serverFile = new(TempFile(), false);
        ConfigFile clientFile = new(TempFile(), false);
        ConfigSync server = new("test.values") { CurrentVersion = "1.0.0" };
        // The same name pairs the two objects. The client is locked, so while server values apply
        // its entries are made read-only.
        ConfigSync client = new("test.values") { CurrentVersion = "1.0.0", MinimumRequiredVersion = "1.0.0", IsLocked = true };
        server.AddConfigEntry(serverFile.Bind("General", "Name", "server name", ""));
        server.AddConfigEntry(serverFile.Bind("General", "Late", "server late", ""));
        ConfigurationManagerAttributes attributes = new();
        ConfigEntry<string> name = clientFile.Bind("General", "Name", "local name", new ConfigDescription("", null, attributes));
        client.AddConfigEntry(name);

        // The server package's bytes are wrapped in a new ZPackage, whose constructor rewinds to
        // position 0, so the client reads from the start as with a packet off the wire.
        client.ReceiveServerValues(1, new ZPackage(server.CreateValuesPackage().GetArray()));
        // Late is bound and added only after the values arrived, yet still takes the server value.
        // So received values are kept and applied to entries added later.
        ConfigEntry<string> late = clientFile.Bind("General", "Late", "local late", "");
        client.AddConfigEntry(late);
        Assert.True(client.InitialSyncDone);
        Assert.Equal(("server name", "server late", true), (name.Value, late.Value, attributes.ReadOnly));

        // Restoring brings back both local values, clears ReadOnly on the entry's attributes and
        // marks the first sync as not done.
        client.RestoreLocalValues();
        Assert.Equal(("local name", "local late", false), (name.Value, late.Value, attributes.ReadOnly));
        Assert.False(client.InitialSyncDone);
    }

    [Fact]
    public void ServerRefusesClientsWithoutTheModOrBelowTheMinimum()
    {
        ConfigSync server = new("test.versions") { DisplayName = "Test", CurrentVersion = "1.2.0", MinimumRequiredVersion = "1.2.0", ModRequired = true };

        // Client 7 has sent no version, which counts as not installed because ModRequired is set.
        Assert.Equal("Test is not installed; this server requires version 1.2.0 or newer.", server.CheckClientVersion(7));
        server.ReceiveClientVersion(7, Version("1.1.9"));
        // 1.1.9 is below 1.2.0.
        Assert.Equal("Test 1.1.9 is too old; this server requires version 1.2.0 or newer.", server.CheckClientVersion(7));
        server.ReceiveClientVersion(7, Version("1.10.0"));
        // 1.10.0 passes, so version parts compare as numbers; as text "1.10" would sort below
        // "1.2".
        Assert.Null(server.CheckClientVersion(7));
    }

    private static ZPackage Version(string version)
    {
        // After writing, the package's position is at its end, so the bytes are wrapped in a new
        // package that reads the string from the start.
        ZPackage package = new();
        package.Write(version);
        return new ZPackage(package.GetArray());
    }

    private static string TempFile() => Path.Combine(Path.GetTempPath(), "summonnpc-" + Guid.NewGuid().ToString("N") + ".cfg");

    private static Transform Inactive()
    {
        GameObject holder = new("Holder");
        holder.SetActive(false);
        return holder.transform;
    }

    private static Transform Chain(params string[] names)
    {
        Transform root = new GameObject(names[0]).transform;
        Transform parent = root;
        foreach (string name in names.Skip(1))
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            parent = child;
        }

        return root;
    }

    /// <summary>
    /// A Player prefab of its own, with copied body models and meshes that the change may break.
    /// </summary>
    private static GameObject PlayerCopy(GameObject player, Action<VisEquipment> change)
    {
        // Cloned under an inactive holder so the copy never wakes. It is renamed because the
        // clone's name carries "(Clone)", and registration looks the prefab up as Player.
        GameObject copy = Object.Instantiate(player, Inactive());
        copy.name = "Player";
        VisEquipment visuals = copy.GetComponent<VisEquipment>();
        // Meshes are cloned so the change edits the copy's meshes rather than the prefab's, which
        // other tests share. Base materials are set to null in every model.
        visuals.m_models = visuals.m_models
            .Select(model => new VisEquipment.PlayerModel { m_mesh = Object.Instantiate(model.m_mesh), m_baseMaterial = null })
            .ToArray();
        change(visuals);
        return copy;
    }

    /// <summary>
    /// A new network scene with these prefabs; its Awake makes the plug-in register there.
    /// </summary>
    private string Register(params GameObject[] prefabs)
    {
        return _game.LogOf(() =>
        {
            // Kept inactive until the prefab list is filled, so ZNetScene.Awake sees these prefabs
            // when SetActive(true) wakes it.
            GameObject holder = new("Scene");
            holder.SetActive(false);
            holder.AddComponent<ZNetScene>().m_prefabs.AddRange(prefabs);
            holder.SetActive(true);
        });
    }
}
