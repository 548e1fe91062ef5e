// Stand-in for the game: the world built in code, with items, Player, Skeleton_Friendly and the Dead Raiser.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;
using Object = UnityEngine.Object;
using SkillType = Skills.SkillType;

public static class World
{
    /// <summary>
    /// The rig shared by the player and the skeleton: bone names and parent indices.
    /// </summary>
    private static readonly (string Name, int Parent)[] Bones =
    {
        ("Hips", -1), ("Spine", 0), ("Spine1", 1), ("Neck", 2), ("Head", 3),
        ("LeftArm", 2), ("RightArm", 2), ("LeftUpLeg", 0), ("RightUpLeg", 0)
    };

    /// <summary>
    /// Local offsets, one per entry in Bones and in the same order. The game's own characters come
    /// from modelled rigs with many more bones than these nine.
    /// </summary>
    private static readonly Vector3[] PlayerPose =
    {
        new(0f, 1f, 0f), new(0f, 0.1f, 0f), new(0f, 0.2f, 0f), new(0f, 0.25f, 0f), new(0f, 0.1f, 0f),
        new(-0.2f, 0.2f, 0f), new(0.2f, 0.2f, 0f), new(-0.1f, -0.05f, 0f), new(0.1f, -0.05f, 0f)
    };

    private static readonly Vector3[] SkeletonPose =
    {
        new(0f, 0.9f, 0f), new(0f, 0.12f, 0f), new(0f, 0.18f, 0f), new(0f, 0.22f, 0f), new(0f, 0.12f, 0f),
        new(-0.18f, 0.18f, 0f), new(0.18f, 0.18f, 0f), new(-0.09f, -0.05f, 0f), new(0.09f, -0.05f, 0f)
    };

    private static readonly List<GameObject> s_items = new List<GameObject>();
    private static readonly List<Recipe> s_recipes = new List<Recipe>();
    private static readonly List<GameObject> s_netPrefabs = new List<GameObject>();
    private static Transform s_prefabs;
    private static GameObject s_player;

    /// <summary>
    /// ZNet, then ObjectDB with the items and recipes, then ZNetScene with every prefab. Prefabs
    /// live under one inactive object, so they never wake or update.
    /// </summary>
    public static void Create()
    {
        new GameObject("_ZNet").AddComponent<ZNet>();
        // Prefabs are made for the first world only and kept, like the game's assets.
        if (s_prefabs == null)
        {
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            s_prefabs = prefabs.transform;

            CreateItems();
            GameObject player = CreatePlayer();
            GameObject skeleton = CreateSkeleton();
            GameObject projectile = Prefab("staff_skeleton_projectile");
            projectile.AddComponent<SpawnAbility>().m_spawnPrefab = new[] { skeleton };
            Item("StaffSkeleton", ItemType.OneHandedWeapon, SkillType.BloodMagic, "staff_summon", true)
                .GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.m_attackProjectile = projectile;
            s_netPrefabs.AddRange(s_items);
            s_netPrefabs.AddRange(new[] { player, skeleton, projectile });
        }

        GameObject database = new GameObject("_ObjectDB");
        database.SetActive(false);
        ObjectDB objectDB = database.AddComponent<ObjectDB>();
        objectDB.m_items.AddRange(s_items);
        objectDB.m_recipes.AddRange(s_recipes);
        database.SetActive(true);

        GameObject scene = new GameObject("_NetScene");
        scene.SetActive(false);
        ZNetScene netScene = scene.AddComponent<ZNetScene>();
        netScene.m_prefabs.AddRange(s_netPrefabs);
        scene.SetActive(true);
        Console.WriteLine($"[Game] World ready: {s_items.Count} items, {s_recipes.Count} recipes, {netScene.m_prefabs.Count} prefabs");
    }

    /// <summary>
    /// The player leaves the world: the session closes and the world's objects go; the prefabs
    /// and what was kept across loads stay.
    /// </summary>
    public static void Leave()
    {
        // In the game, leaving also saves the world and the character profile and goes back to the
        // main menu. Here only the network and the world's objects are torn down.
        ZNet.instance.Shutdown();
        foreach (ZNetView view in ZNetScene.instance.m_instances.Values)
        {
            Object.Destroy(view.gameObject);
        }

        ZDOMan.instance.m_objects.Clear();
        Object.Destroy(s_player);
        Object.Destroy(ZNetScene.instance.gameObject);
        Object.Destroy(ObjectDB.instance.gameObject);
        Object.Destroy(ZNet.instance.gameObject);
    }

    private static void CreateItems()
    {
        foreach (string name in new[] { "HairNone", "Hair1", "Hair2", "Hair3", "BeardNone", "Beard1", "Beard2", "Beard3" })
        {
            Item(name, ItemType.Customization);
        }

        Helmet("HelmetBronze", "attach", false);
        Helmet("HelmetPadded", "attach", false);
        Transform hood = Helmet("HelmetBerserkerHood", "attach", false).transform;
        Child(hood, "equipoffset", new Vector3(0f, 0.02f, 0.03f), Quaternion.Euler(0f, -90f, 0f));
        Helmet("HelmetYule", "attach", false);
        Helmet("HelmetLeather", "attach", true);
        Helmet("HelmetTrollLeather", "attach_skin", false);
        Helmet("GoblinHelmet", "attach", false);
        string[] chests = { "ArmorBronzeChest", "ArmorLeatherChest", "ArmorTunic1", "ArmorIronChest", "ArmorRagsChest", "Charred_Breastplate" };
        foreach (string name in chests)
        {
            Material material = new Material(Shader.Find("Custom/Player")) { name = name + "_mat" };
            if (name != "ArmorRagsChest")
            {
                material.SetTexture("_ChestTex", new Texture { name = name + "_chest_d" });
                material.SetTexture("_ChestBumpMap", new Texture { name = name + "_chest_n" });
            }

            Item(name, ItemType.Chest).GetComponent<ItemDrop>().m_itemData.m_shared.m_armorMaterial = material;
        }

        Item("ArmorBronzeLegs", ItemType.Legs);
        Item("ArmorLeatherLegs", ItemType.Legs);
        Item("CapeTrollHide", ItemType.Shoulder);
        Item("CapeDeerHide", ItemType.Shoulder);
        Item("CapeLinen", ItemType.Shoulder).GetComponent<ItemDrop>().m_itemData.m_variant = 1;
        Item("AxeBronze", ItemType.OneHandedWeapon, SkillType.Axes, "swing_axe", false);
        Item("SwordBronze", ItemType.OneHandedWeapon, SkillType.Swords, "sword_secondary", true);
        Item("KnifeFlint", ItemType.OneHandedWeapon, SkillType.Knives, "knife_stab", true);
        Item("GoblinSword", ItemType.OneHandedWeapon, SkillType.Swords, "swing_sword", true);
        Item("skeleton_sword2", ItemType.OneHandedWeapon, SkillType.Swords, "sword_secondary", false);
        Item("AtgeirBronze", ItemType.TwoHandedWeapon, SkillType.Polearms, "atgeir", true);
        Item("Tankard_dvergr", ItemType.OneHandedWeapon);
        Item("Bow", ItemType.Bow, SkillType.Bows, "bow_fire", true);
        Item("BowFineWood", ItemType.Bow, SkillType.Bows, "bow_fire", false);
        Item("skeleton_bow2", ItemType.Bow, SkillType.Bows, "bow_fire", false);
        Item("CrossbowArbalest", ItemType.Bow, SkillType.Crossbows, "crossbow_fire", true);
        Item("DvergerBow", ItemType.Bow, SkillType.Bows, "bow_fire", true);
        Item("ShieldWood", ItemType.Shield, SkillType.Blocking).GetComponent<ItemDrop>().m_itemData.m_variant = 1;
        Item("ShieldBronzeBuckler", ItemType.Shield, SkillType.Blocking);
        Item("ShieldBanded", ItemType.Shield, SkillType.Blocking);
        Item("Axe1h_JotunWarrior1", ItemType.Shield, SkillType.Blocking);
        Item("JotunShield", ItemType.Shield, SkillType.Blocking);
    }

    private static GameObject CreatePlayer()
    {
        GameObject player = Prefab("Player");
        Humanoid humanoid = player.AddComponent<Humanoid>();
        humanoid.m_name = "Player";
        string[] gear = { "HelmetPadded", "ArmorLeatherChest", "ArmorLeatherLegs", "CapeLinen", "AxeBronze", "ShieldBanded" };
        humanoid.m_defaultItems = gear.Select(FindItem).ToArray();
        Material male = new Material(Shader.Find("Custom/Player")) { name = "PlayerMale" };
        Material female = new Material(Shader.Find("Custom/Player")) { name = "PlayerFemale" };
        VisEquipment visuals = Rig(player, PlayerPose, new Vector3(0f, 0.1f, 0.01f), Quaternion.identity, "MaleBody", male);
        visuals.m_isPlayer = true;
        visuals.m_models = new[]
        {
            new VisEquipment.PlayerModel { m_mesh = visuals.m_bodyModel.sharedMesh, m_baseMaterial = male },
            new VisEquipment.PlayerModel { m_mesh = BodyMesh("FemaleBody", visuals.m_bodyModel.bones, 0.9f), m_baseMaterial = female }
        };
        visuals.SetHairColor(new Vector3(0.75f, 0.6f, 0.45f));
        return player;
    }

    /// <summary>
    /// ZNetView comes first, so its Awake gives the ZDO before the other components wake.
    /// </summary>
    private static GameObject CreateSkeleton()
    {
        GameObject skeleton = Prefab("Skeleton_Friendly");
        skeleton.AddComponent<ZNetView>();
        Humanoid humanoid = skeleton.AddComponent<Humanoid>();
        humanoid.m_name = "Skeleton";
        humanoid.m_randomSets = new[]
        {
            new Humanoid.ItemSet { m_items = new[] { FindItem("skeleton_sword2"), FindItem("ShieldWood") } },
            new Humanoid.ItemSet { m_items = new[] { FindItem("skeleton_sword2"), FindItem("ShieldBronzeBuckler") } },
            new Humanoid.ItemSet { m_items = new[] { FindItem("skeleton_bow2") } }
        };
        skeleton.AddComponent<Tameable>();
        Material bone = new Material(Shader.Find("Custom/Creature")) { name = "SkeletonBone" };
        VisEquipment visuals = Rig(skeleton, SkeletonPose, new Vector3(0f, 0.04f, 0f), Quaternion.Euler(0f, 90f, 0f), "SkeletonBody", bone);
        // Skeletons grow no hair; the plug-in raises the chances for its player-bodied summons.
        visuals.m_npcHairChance = 0f;
        visuals.m_npcBeardChance = 0f;
        return skeleton;
    }

    /// <summary>
    /// Visual/Armature/Hips... bones, a "body" renderer skinned to them, and the helmet mount on
    /// the head.
    /// </summary>
    private static VisEquipment Rig(
        GameObject root, Vector3[] pose, Vector3 mount, Quaternion mountRotation, string meshName, Material material)
    {
        Transform visual = Child(root.transform, "Visual");
        Transform armature = Child(visual, "Armature");
        Transform[] bones = new Transform[Bones.Length];
        for (int index = 0; index < bones.Length; index++)
        {
            bones[index] = Child(Bones[index].Parent < 0 ? armature : bones[Bones[index].Parent], Bones[index].Name, pose[index]);
        }

        SkinnedMeshRenderer body = Child(visual, "body").gameObject.AddComponent<SkinnedMeshRenderer>();
        body.bones = bones;
        body.rootBone = bones[0];
        body.sharedMesh = BodyMesh(meshName, bones, 1f);
        body.sharedMaterials = new[] { material };
        body.localBounds = new Bounds(new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 1f));
        VisEquipment visuals = root.AddComponent<VisEquipment>();
        visuals.m_bodyModel = body;
        visuals.m_helmet = Child(bones[4], "Helmet_attach", mount, mountRotation);
        return visuals;
    }

    /// <summary>
    /// A placeholder body: one vertex on each bone, fully weighted to it, one bind pose per bone;
    /// the first three triangles touch the spine bones.
    /// </summary>
    private static Mesh BodyMesh(string name, Transform[] bones, float width)
    {
        Vector3[] vertices = new Vector3[bones.Length];
        BoneWeight[] weights = new BoneWeight[bones.Length];
        Matrix4x4[] bindposes = new Matrix4x4[bones.Length];
        for (int index = 0; index < bones.Length; index++)
        {
            Vector3 position = bones[index].position;
            vertices[index] = new Vector3(position.x * width, position.y, position.z);
            weights[index] = new BoneWeight { boneIndex0 = index, weight0 = 1f };
            bindposes[index] = Matrix4x4.TRS(position, bones[index].rotation, Vector3.one).inverse;
        }

        Mesh mesh = new Mesh { name = name, vertices = vertices, boneWeights = weights, bindposes = bindposes, isReadable = true };
        mesh.subMeshCount = 1;
        mesh.SetTriangles(new[] { 0, 1, 2, 2, 3, 4, 2, 5, 6, 0, 7, 8, 3, 4, 5 }, 0);
        return mesh;
    }

    private static GameObject Helmet(string name, string attach, bool hidesHairAndBeard)
    {
        GameObject helmet = Item(name, ItemType.Helmet);
        ItemDrop.ItemData.SharedData shared = helmet.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_helmetHideHair = hidesHairAndBeard;
        shared.m_helmetHideBeard = hidesHairAndBeard;
        Transform child = Child(helmet.transform, attach);
        if (attach == "attach_skin")
        {
            SkinnedMeshRenderer renderer = child.gameObject.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = name };
            renderer.bones = new[] { Child(child, "Head"), Child(child, "Neck") };
        }

        return helmet;
    }

    private static GameObject Item(string name, ItemType type, SkillType skill = SkillType.None, string animation = "", bool recipe = false)
    {
        GameObject item = Prefab(name);
        ItemDrop drop = item.AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_itemType = type;
        drop.m_itemData.m_shared.m_skillType = skill;
        if (animation.Length > 0)
        {
            drop.m_itemData.m_shared.m_attack = new Attack { m_attackAnimation = animation };
        }

        s_items.Add(item);
        if (recipe)
        {
            // Only items flagged here get a recipe, with no ingredients or crafting station. In
            // the game most of these armour pieces can be crafted as well.
            s_recipes.Add(new Recipe { m_item = drop });
        }

        return item;
    }

    private static GameObject FindItem(string name)
    {
        return s_items.Find(item => item.name == name);
    }

    private static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.transform.SetParent(s_prefabs, false);
        return prefab;
    }

    private static Transform Child(Transform parent, string name, Vector3 position = default, Quaternion? rotation = null)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent, false);
        child.localPosition = position;
        if (rotation != null)
        {
            child.localRotation = rotation.Value;
        }

        return child;
    }

    /// <summary>
    /// A local player from the Player prefab, with its own hair and beard.
    /// </summary>
    public static Humanoid SpawnPlayer()
    {
        // Hair and beard are set straight on the visuals; in the game the local player's looks
        // come from the chosen character profile.
        GameObject player = s_player = Object.Instantiate(ZNetScene.instance.GetPrefab("Player"), Vector3.zero, Quaternion.identity);
        player.GetComponent<VisEquipment>().SetHairItem("Hair3");
        player.GetComponent<VisEquipment>().SetBeardItem("Beard2");
        return player.GetComponent<Humanoid>();
    }

    /// <summary>
    /// The Dead Raiser's attack: its projectile leaves the caster and lands a few frames later.
    /// </summary>
    public static void Cast(Humanoid caster)
    {
        Attack attack = ObjectDB.instance.GetItemPrefab("StaffSkeleton").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack;
        // The projectile is made directly above the caster. The game's staff attack also plays its
        // animation and costs eitr before anything is fired.
        GameObject projectile = Object.Instantiate(attack.m_attackProjectile, caster.transform.position + Vector3.up, caster.transform.rotation);
        projectile.GetComponent<SpawnAbility>().Setup(caster);
    }

    /// <summary>
    /// One "[Game] looks" line: who, name, body, each slot, hair colour, skin tint and chest overlay.
    /// </summary>
    public static void PrintLooks(GameObject character)
    {
        VisEquipment visuals = character.GetComponent<VisEquipment>();
        Tameable tameable = character.GetComponent<Tameable>();
        string name = tameable != null ? tameable.GetHoverName() : character.GetComponent<Character>().m_name;
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        visuals.m_bodyModel.GetPropertyBlock(block, 0);
        string skin = block.isEmpty ? "none" : "#" + ColorUtility.ToHtmlStringRGB(block.GetColor(Shader.PropertyToID("_SkinColor")));
        SkinnedMeshRenderer overlay = Array.Find(
            character.GetComponentsInChildren<SkinnedMeshRenderer>(true), renderer => renderer.name == "SummonNPC_ChestOverlay");
        string overlayState = overlay == null ? "none" : overlay.enabled ? "shown:" + overlay.sharedMaterial.mainTexture.name : "hidden";
        Console.WriteLine($"[Game] looks who={character.name.Replace("(Clone)", "")}; name={name}; " +
            $"body={visuals.m_bodyModel.sharedMesh.name}; {visuals.GetLooks()}; skin={skin}; overlay={overlayState}");
    }
}
