/*
 * Swaps the Dead Raiser staff's friendly-skeleton spawn for a cloned prefab, then restyles that
 * summon through Harmony patches on VisEquipment. The ZNetScene.Awake postfix waits for the server
 * config sync, then TryRegister clones Skeleton_Friendly, registers the clone in the scene's
 * prefab tables and rewrites the staff projectile's spawn array. CreateSummonPrefab either keeps
 * the skeleton mesh and adds a helmet mount and chest overlay, or rebinds the player body mesh
 * onto the cloned skeleton's bones by matching transform paths. SummonNpcMarker tags the clone so
 * that IsSummon can recognise it. SummonAppearance holds the shared helpers: a prefab-hash cache,
 * the NPC name stored in the ZDO, reflection-based hair and beard setup, hex colour parsing and
 * once-per-process warning flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SummonNPC;

/// <summary>
/// Runs after ZNetScene.Awake has built the scene's prefab tables, so the GetPrefab lookups below
/// can find the vanilla prefabs.
/// </summary>
[HarmonyPatch(typeof(ZNetScene), "Awake")]
internal static class RegisterSummonNpcPatch
{
    /// <summary>
    /// Vanilla prefab names looked up through GetPrefab. If any of the three cannot be resolved,
    /// TryRegister logs a warning and leaves the staff unchanged.
    /// </summary>
    private const string SourceSummonPrefabName = "Skeleton_Friendly";
    private const string StaffPrefabName = "StaffSkeleton";
    private const string PlayerPrefabName = "Player";
    /// <summary>
    /// Inactive parent for clones that persists across scene loads. GetCloneContainer creates it
    /// lazily.
    /// </summary>
    private static GameObject _cloneContainer;
    /// <summary>
    /// TryRegister skips work only when this matches the current scene and _registrationComplete is
    /// true. A new world's scene therefore runs the whole registration again.
    /// </summary>
    private static ZNetScene _registeredScene;
    private static bool _registrationComplete;
    /// <summary>
    /// Never reset, so the waiting message is logged once per process rather than once per scene.
    /// </summary>
    private static bool _waitingForServerConfigLogged;

    private static void Postfix(ZNetScene __instance)
    {
        SummonNpcPlugin.TryBindAppearanceConfig();

        // Registration waits for the server's values, because EnableMod and BodyType decide
        // whether a clone is built and which body it gets.
        if (!SummonNpcPlugin.ServerConfigSync.InitialSyncDone)
        {
            if (!_waitingForServerConfigLogged)
            {
                SummonNpcPlugin.LogSource.LogInfo(
                    "Waiting for the server configuration sync before registering the custom summon.");
                _waitingForServerConfigLogged = true;
            }

            return;
        }

        TryRegister(__instance);
    }

    internal static void TryRegister(ZNetScene scene)
    {
        // Repeat calls for an already-finished scene return here. An incomplete earlier attempt in
        // the same scene falls through and is retried.
        if (ReferenceEquals(_registeredScene, scene) && _registrationComplete) return;

        // Cleared first so that every early return below leaves the scene marked as not done,
        // which lets a later call try again.
        _registrationComplete = false;

        // In the disabled branch, no clone is built and any clone left in the staff by an earlier
        // enabled scene is put back to vanilla.
        if (!SummonNpcPlugin.EnableMod.Value)
        {
            SummonNpcPlugin.LogSource.LogInfo(
                "SummonNPC is disabled by the server configuration; vanilla summon behavior is unchanged.");
            // A staff that an earlier world's scene changed spawns the friendly skeleton again.
            SpawnAbility changedSpawn = scene.GetPrefab(StaffPrefabName)?.GetComponent<ItemDrop>()?.m_itemData?.m_shared
                ?.m_attack?.m_attackProjectile?.GetComponent<SpawnAbility>();
            GameObject friendlySkeleton = scene.GetPrefab(SourceSummonPrefabName);
            // Only entries whose name equals the summon name are swapped back, and other entries
            // are kept. The scene is marked complete even when the staff or the skeleton cannot be
            // found.
            if (changedSpawn?.m_spawnPrefab != null && friendlySkeleton != null)
                changedSpawn.m_spawnPrefab = changedSpawn.m_spawnPrefab.Select(prefab => prefab != null &&
                    prefab.name == SummonNpcPlugin.SummonPrefabName ? friendlySkeleton : prefab).ToArray();
            _registeredScene = scene;
            _registrationComplete = true;
            return;
        }

        GameObject sourceSummon = scene.GetPrefab(SourceSummonPrefabName);
        GameObject playerPrefab = scene.GetPrefab(PlayerPrefabName);
        GameObject staffPrefab = scene.GetPrefab(StaffPrefabName);
        if (sourceSummon == null || playerPrefab == null || staffPrefab == null)
        {
            SummonNpcPlugin.LogSource.LogWarning(
                "Could not find the vanilla Player, StaffSkeleton, or Skeleton_Friendly prefab; the Dead Raiser is unchanged.");
            return;
        }

        // Reusing a prefab the scene already resolves by the summon name avoids cloning again when
        // an earlier attempt in this scene registered the clone but failed later.
        GameObject summonPrefab = scene.GetPrefab(SummonNpcPlugin.SummonPrefabName);
        if (summonPrefab == null)
        {
            // The comparison ignores case, so "female" and "FEMALE" both select model index 1. Any
            // other value, including typos, selects index 0.
            bool isFemale = string.Equals(
                SummonNpcPlugin.BodyType.Value,
                "Female",
                StringComparison.OrdinalIgnoreCase);
            int bodyModelIndex = isFemale ? 1 : 0;
            summonPrefab = CreateSummonPrefab(sourceSummon, playerPrefab, bodyModelIndex);
            if (summonPrefab == null) return;

            // A clone the scene could not register is destroyed so it does not remain under the
            // container with nothing referencing it.
            if (!RegisterPrefab(scene, summonPrefab))
            {
                UnityEngine.Object.Destroy(summonPrefab);
                return;
            }
        }

        GameObject sourceStaffProjectile =
            staffPrefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_attack?.m_attackProjectile;
        SpawnAbility spawnAbility = sourceStaffProjectile != null
            ? sourceStaffProjectile.GetComponent<SpawnAbility>()
            : null;
        if (spawnAbility == null || spawnAbility.m_spawnPrefab == null)
        {
            SummonNpcPlugin.LogSource.LogWarning(
                "Could not find the Dead Raiser SpawnAbility; the Dead Raiser is unchanged.");
            return;
        }

        bool replacedSpawn = false;
        // Edits go to a copy, which is assigned back only if at least one entry matched. When
        // nothing matches, the original array is left untouched.
        GameObject[] updatedSpawnPrefabs = (GameObject[])spawnAbility.m_spawnPrefab.Clone();
        for (int index = 0; index < updatedSpawnPrefabs.Length; index++)
        {
            // Matched by prefab name, so every Skeleton_Friendly entry in the array is replaced, and
            // so is a clone that an earlier world's scene put there.
            if (updatedSpawnPrefabs[index] == null ||
                (updatedSpawnPrefabs[index].name != SourceSummonPrefabName &&
                 updatedSpawnPrefabs[index].name != SummonNpcPlugin.SummonPrefabName))
                continue;

            // An earlier world's clone is no longer spawned, so it does not linger under the
            // container.
            if (updatedSpawnPrefabs[index] != summonPrefab &&
                updatedSpawnPrefabs[index].name == SummonNpcPlugin.SummonPrefabName)
                UnityEngine.Object.Destroy(updatedSpawnPrefabs[index]);

            updatedSpawnPrefabs[index] = summonPrefab;
            replacedSpawn = true;
        }

        if (!replacedSpawn)
        {
            SummonNpcPlugin.LogSource.LogWarning(
                "The Dead Raiser no longer references Skeleton_Friendly; leaving its spawn unchanged.");
            return;
        }

        // The whole array is replaced in one step. For example, [Skeleton_Friendly, X] becomes
        // [summon, X], and X keeps its place.
        spawnAbility.m_spawnPrefab = updatedSpawnPrefabs;
        SummonNpcPlugin.LogSource.LogInfo(
            "Dead Raiser now spawns the configured custom summon with vanilla friendly-skeleton behavior.");
        // The scene is recorded as done only after a successful swap, so each warning path above
        // leaves it retryable.
        _registeredScene = scene;
        _registrationComplete = true;
    }

    /// <summary>
    /// Builds the clone and returns it, or returns null after destroying a partial clone and
    /// logging why. With UsesSkeletonBody it keeps the skeleton mesh and stores a helmet mount and
    /// chest overlay on the marker. Otherwise it rebinds the player body model chosen by
    /// bodyModelIndex onto the cloned skeleton's bones.
    /// </summary>
    private static GameObject CreateSummonPrefab(GameObject sourceSummon, GameObject playerPrefab, int bodyModelIndex)
    {
        VisEquipment sourceVisuals = sourceSummon.GetComponent<VisEquipment>();
        if (sourceVisuals?.m_bodyModel == null)
        {
            SummonNpcPlugin.LogSource.LogWarning(
                "Could not find the vanilla summon body model; the Dead Raiser is unchanged.");
            return null;
        }

        Transform cloneContainer = GetCloneContainer();
        // Because the container is inactive, the clone is inactive in the hierarchy, so its
        // components do not start running as a live creature.
        GameObject summon = UnityEngine.Object.Instantiate(sourceSummon, cloneContainer);
        // IsSummon and the name matching in TryRegister depend on this exact name.
        summon.name = SummonNpcPlugin.SummonPrefabName;

        // The marker is added before the validity checks, so every returned clone carries it. The
        // two mode-specific fields are filled only in the skeleton-body branch.
        SummonNpcMarker marker = summon.AddComponent<SummonNpcMarker>();
        Character character = summon.GetComponent<Character>();
        VisEquipment summonVisuals = summon.GetComponent<VisEquipment>();
        if (character == null || summonVisuals?.m_bodyModel == null)
        {
            UnityEngine.Object.Destroy(summon);
            SummonNpcPlugin.LogSource.LogWarning(
                "The friendly skeleton prefab is missing its Character or VisEquipment component; the Dead Raiser is unchanged.");
            return null;
        }

        character.m_name = "NPC";

        // In this mode m_helmet is not reassigned. The new mount is only stored on the marker, and
        // the skeleton's own helmet mount stays in place.
        if (SummonNpcPlugin.UsesSkeletonBody)
        {
            VisEquipment playerVisuals = playerPrefab.GetComponent<VisEquipment>();
            marker.PlayerHelmetMount = CreatePlayerHelmetMount(playerVisuals, summonVisuals);
            marker.ChestOverlay = SkeletonChestOverlay.Create(playerVisuals, summonVisuals);

            if (SummonNpcPlugin.DebugLogging.Value)
                SummonNpcPlugin.LogSource.LogInfo(
                    "Using the vanilla skeleton body and equipment mounts for the summoned NPC.");

            return summon;
        }

        VisEquipment sourcePlayerVisuals = playerPrefab.GetComponent<VisEquipment>();
        // Checks every value the rebinding reads before it is used. For example, with
        // bodyModelIndex 1, m_models must have at least two entries and entry 1 must have a mesh.
        bool hasRequiredVisuals = sourcePlayerVisuals?.m_bodyModel != null &&
                                  sourcePlayerVisuals.m_models != null &&
                                  sourcePlayerVisuals.m_models.Length > bodyModelIndex &&
                                  sourcePlayerVisuals.m_models[bodyModelIndex].m_mesh != null &&
                                  sourcePlayerVisuals.m_bodyModel.rootBone != null &&
                                  sourcePlayerVisuals.m_bodyModel.sharedMaterials.Length > 0;
        if (!hasRequiredVisuals)
        {
            UnityEngine.Object.Destroy(summon);
            SummonNpcPlugin.LogSource.LogWarning(
                "Could not find the player and summon body models; the Dead Raiser is unchanged.");
            return null;
        }

        SkinnedMeshRenderer sourceBody = sourcePlayerVisuals.m_bodyModel;
        VisEquipment.PlayerModel visualModel = sourcePlayerVisuals.m_models[bodyModelIndex];
        Mesh bodyMesh = visualModel.m_mesh;
        Material[] bodyMaterials = GetBodyMaterials(
            sourceBody,
            visualModel,
            bodyModelIndex,
            bodyMesh.subMeshCount);
        // A skinned mesh needs one bone per bind pose and one material per submesh. A mismatch in
        // either aborts the clone instead of producing a broken renderer.
        if (sourceBody.bones.Length != bodyMesh.bindposes.Length ||
            bodyMaterials.Length != bodyMesh.subMeshCount)
        {
            UnityEngine.Object.Destroy(summon);
            SummonNpcPlugin.LogSource.LogWarning(
                $"The {SummonNpcPlugin.BodyType.Value} body mesh is incompatible with the player rig " +
                $"(bones={sourceBody.bones.Length}, bind poses={bodyMesh.bindposes.Length}, " +
                $"materials={bodyMaterials.Length}, submeshes={bodyMesh.subMeshCount}); " +
                "the Dead Raiser is unchanged.");
            return null;
        }

        Transform[] sourceBones = sourceBody.bones;
        // Given the equality check above, zero bones here also means the mesh has zero bind poses,
        // and such a mesh could not deform.
        if (sourceBones.Length == 0)
        {
            UnityEngine.Object.Destroy(summon);
            SummonNpcPlugin.LogSource.LogWarning(
                "The player body model has no animation bones; the Dead Raiser is unchanged.");
            return null;
        }

        // The player's default hair colour is copied onto the clone. The configured colour is
        // applied separately by ApplyConfiguredHairColor.
        SummonAppearance.CopyDefaultHairColor(sourcePlayerVisuals, summonVisuals);

        // Passing the root as the bone makes FindMatchingBone return the clone's root directly. So
        // this is null only when the skeleton body has no rootBone, since the player's rootBone
        // was checked above.
        Transform targetBodyRoot = FindMatchingBone(
            sourceBody.rootBone,
            summonVisuals.m_bodyModel.rootBone,
            sourceBody.rootBone);
        if (targetBodyRoot == null)
        {
            UnityEngine.Object.Destroy(summon);
            SummonNpcPlugin.LogSource.LogWarning(
                "Could not match the player and cloned-skeleton animation rigs; the Dead Raiser is unchanged.");
            return null;
        }

        // Each player bone is located in the clone by its name path below the root. One unmatched
        // bone aborts the whole clone rather than leaving a partly bound mesh.
        Transform[] mappedBones = new Transform[sourceBones.Length];
        for (int index = 0; index < sourceBones.Length; index++)
        {
            Transform mappedBone = FindMatchingBone(
                sourceBody.rootBone,
                summonVisuals.m_bodyModel.rootBone,
                sourceBones[index]);
            if (mappedBone == null)
            {
                UnityEngine.Object.Destroy(summon);
                SummonNpcPlugin.LogSource.LogWarning(
                    $"Could not map player bone '{sourceBones[index]?.name}' to the cloned skeleton; " +
                    "the Dead Raiser is unchanged.");
                return null;
            }

            mappedBones[index] = mappedBone;
        }

        SkinnedMeshRenderer summonBody = summonVisuals.m_bodyModel;
        // The mesh, materials, root and bone array are swapped together so the bone indices baked
        // into the mesh line up with mappedBones.
        summonBody.sharedMesh = bodyMesh;
        summonBody.sharedMaterials = bodyMaterials;
        summonBody.rootBone = targetBodyRoot;
        summonBody.bones = mappedBones;
        summonBody.localBounds = sourceBody.localBounds;
        // Unity then recomputes the bounds every frame, so the copied player bounds do not cause
        // the body to be culled while it is still visible.
        summonBody.updateWhenOffscreen = true;
        summonBody.enabled = true;

        // If the mapping fails, a warning is logged and the skeleton's original helmet mount is
        // kept.
        Transform helmetMount = CreatePlayerHelmetMount(sourcePlayerVisuals, summonVisuals);
        if (helmetMount != null)
            summonVisuals.m_helmet = helmetMount;

        if (SummonNpcPlugin.DebugLogging.Value)
            SummonNpcPlugin.LogSource.LogInfo(
                $"Configured {SummonNpcPlugin.BodyType.Value} summon body mesh '{summonBody.sharedMesh.name}' " +
                $"with {mappedBones.Length} cloned bones and bounds {summonBody.localBounds}.");

        return summon;
    }

    /// <summary>
    /// Maps the parent bone of the player's helmet mount into the clone's rig, then creates a new
    /// child there with the player mount's local position, rotation and scale. Only the parent is
    /// mapped because the mount object itself may not exist in the skeleton's hierarchy. Returns
    /// null, with a warning, when either side is missing.
    /// </summary>
    private static Transform CreatePlayerHelmetMount(VisEquipment playerVisuals, VisEquipment cloneVisuals)
    {
        Transform sourceMount = playerVisuals?.m_helmet;
        Transform sourcePlayerRoot = playerVisuals?.m_bodyModel?.rootBone;
        Transform clonePlayerRoot = cloneVisuals.m_bodyModel?.rootBone;
        Transform cloneParent = sourceMount != null
            ? FindMatchingBone(sourcePlayerRoot, clonePlayerRoot, sourceMount.parent)
            : null;
        if (cloneParent == null || sourceMount == null)
        {
            SummonNpcPlugin.LogSource.LogWarning(
                "Could not map the player's helmet mount to the cloned skeleton rig; " +
                "keeping the skeleton's helmet mount.");
            return null;
        }

        GameObject mount = new GameObject("SummonNPC_SummonHelmetMount");
        Transform mountTransform = mount.transform;
        // Passing false keeps the new object's local values, which are then overwritten with the
        // player offsets, so the result does not depend on where the bone sits in the world.
        mountTransform.SetParent(cloneParent, false);
        mountTransform.localPosition = sourceMount.localPosition;
        mountTransform.localRotation = sourceMount.localRotation;
        mountTransform.localScale = sourceMount.localScale;

        if (SummonNpcPlugin.DebugLogging.Value)
            SummonNpcPlugin.LogSource.LogInfo(
                $"Created the summon helmet attachment from the player mount offset at '{cloneParent.name}'.");

        return mountTransform;
    }

    /// <summary>
    /// Model 0, with a material count that already matches, uses the player renderer's materials as
    /// they are. Otherwise every submesh receives one skin material. For example, index 1 with 2
    /// submeshes gives [base, base]. An empty result makes the caller's count check fail whenever
    /// the mesh has any submeshes.
    /// </summary>
    private static Material[] GetBodyMaterials(
        SkinnedMeshRenderer sourceBody,
        VisEquipment.PlayerModel playerModel,
        int bodyModelIndex,
        int subMeshCount)
    {
        Material[] sourceMaterials = sourceBody.sharedMaterials;
        if (bodyModelIndex == 0 && sourceMaterials.Length == subMeshCount)
            return sourceMaterials;

        Material skinMaterial = playerModel.m_baseMaterial;
        if (skinMaterial == null && sourceMaterials.Length > 0)
            skinMaterial = sourceMaterials[0];
        if (skinMaterial == null)
            return Array.Empty<Material>();

        Material[] materials = new Material[subMeshCount];
        for (int index = 0; index < materials.Length; index++)
            materials[index] = skinMaterial;

        return materials;
    }

    /// <summary>
    /// Unity's null check also treats a destroyed container as null, so a new one would be created.
    /// DontDestroyOnLoad keeps the clones alive for later worlds, whose spawn arrays may still
    /// reference them.
    /// </summary>
    private static Transform GetCloneContainer()
    {
        if (_cloneContainer != null) return _cloneContainer.transform;

        GameObject container = new GameObject("SummonNPC_ClonedPrefabs");
        container.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(container);
        _cloneContainer = container;
        return container.transform;
    }

    /// <summary>
    /// Walks up from sourceBone to sourceRoot, recording each name, then walks down from targetRoot
    /// with Transform.Find in reverse order. For the chain root→Spine→Head, the path is [Head,
    /// Spine], and the descent finds Spine first and then Head. Returns null if any name is missing
    /// on the target side.
    /// </summary>
    internal static Transform FindMatchingBone(Transform sourceRoot, Transform targetRoot, Transform sourceBone)
    {
        if (sourceRoot == null || targetRoot == null || sourceBone == null)
            return null;

        if (ReferenceEquals(sourceBone, sourceRoot))
            return targetRoot;

        var path = new List<string>();
        Transform current = sourceBone;
        // The walk stops either on reaching the root or on leaving the hierarchy at a null parent.
        while (current != null && !ReferenceEquals(current, sourceRoot))
        {
            path.Add(current.name);
            current = current.parent;
        }

        // If the walk ended at null, sourceBone is not below sourceRoot, so there is no path to
        // follow.
        if (!ReferenceEquals(current, sourceRoot))
            return null;

        Transform result = targetRoot;
        for (int index = path.Count - 1; index >= 0; index--)
        {
            result = result?.Find(path[index]);
            if (result == null) return null;
        }

        return result;
    }

    /// <summary>
    /// Adds the clone both to the scene's prefab list and to its private named-prefab dictionary,
    /// keyed by GetPrefabHash. A hash of 0 counts as failure. The Contains check avoids duplicate
    /// list entries, and the dictionary indexer overwrites any earlier entry with the same hash.
    /// </summary>
    private static bool RegisterPrefab(ZNetScene scene, GameObject prefab)
    {
        System.Collections.IDictionary prefabHashes = AccessTools.Field(
            typeof(ZNetScene),
            "m_namedPrefabs")?.GetValue(scene) as System.Collections.IDictionary;
        if (prefabHashes == null)
        {
            SummonNpcPlugin.LogSource.LogWarning(
                "Could not access the prefab hash registry; the Dead Raiser is unchanged.");
            return false;
        }

        int hash = scene.GetPrefabHash(prefab);
        if (hash == 0)
        {
            SummonNpcPlugin.LogSource.LogWarning(
                "Could not calculate the custom summon prefab hash; the Dead Raiser is unchanged.");
            return false;
        }

        if (!scene.m_prefabs.Contains(prefab))
            scene.m_prefabs.Add(prefab);

        prefabHashes[hash] = prefab;
        return true;
    }
}

/// <summary>
/// Attached to the cloned prefab and so carried by its instances, which lets IsSummon recognise
/// them and lets the chest patch reach the overlay.
/// </summary>
internal sealed class SummonNpcMarker : MonoBehaviour
{
    public Transform PlayerHelmetMount;
    public SkeletonChestOverlay ChestOverlay;
}

[HarmonyPatch(typeof(VisEquipment), "SetRightHandEquipped")]
internal static class SummonMeleeWeaponAppearancePatch
{
    /// <summary>
    /// Only the skeleton_sword2 hash is replaced. Any other right-hand item, a Default setting, or
    /// a configured name that cannot be resolved leaves the hash unchanged.
    /// </summary>
    private static void Prefix(VisEquipment __instance, ref int hash)
    {
        if (!SummonAppearance.IsSummon(__instance.gameObject)) return;
        if (string.Equals(SummonNpcPlugin.MeleeWeapon.Value, "Default", StringComparison.OrdinalIgnoreCase)) return;
        if (!SummonAppearance.TryGetPrefabHash("skeleton_sword2", out int swordHash) || hash != swordHash) return;
        if (SummonAppearance.TryGetPrefabHash(SummonNpcPlugin.MeleeWeapon.Value, out int newHash))
            hash = newHash;
    }
}

[HarmonyPatch(typeof(VisEquipment), "SetLeftHandEquipped")]
internal static class SummonLeftHandAppearancePatch
{
    /// <summary>
    /// skeleton_bow2 maps to BowPrefab, and shields are looked up by item name in
    /// ShieldAppearances. Items without an entry are left alone.
    /// </summary>
    private static void Prefix(VisEquipment __instance, ref int hash, ref int variant)
    {
        if (!SummonAppearance.IsSummon(__instance.gameObject) || hash == 0) return;

        GameObject leftItem = ObjectDB.instance?.GetItemPrefab(hash);
        if (leftItem == null) return;

        ConfigEntry<string> appearance;
        if (string.Equals(leftItem.name, "skeleton_bow2", StringComparison.Ordinal))
            appearance = SummonNpcPlugin.BowPrefab;
        else if (!SummonNpcPlugin.ShieldAppearances.TryGetValue(leftItem.name, out appearance))
            return;

        if (string.Equals(appearance.Value, "Default", StringComparison.OrdinalIgnoreCase)) return;
        // When the configured item is already equipped, the method returns early so the current
        // variant is kept.
        if (!SummonAppearance.TryGetPrefabHash(appearance.Value, out int newHash) || newHash == hash) return;

        hash = newHash;
        // Whenever the item is swapped, the variant is reset to 0 so the original item's variant
        // index is not applied to the new item.
        variant = 0;
    }
}

/// <summary>
/// Appearance helpers shared by the patches and by the summon builder. Their static caches and
/// warning flags last for the whole process.
/// </summary>
internal static class SummonAppearance
{
    private const string AssignedNpcNameZdoKey = "SummonNPC_NpcName";
    /// <summary>
    /// Only successful lookups are stored. Failed names are looked up again on each call but warned
    /// about once through MissingPrefabWarnings.
    /// </summary>
    private static readonly Dictionary<string, int> PrefabHashes =
        new Dictionary<string, int>(StringComparer.Ordinal);
    private static readonly HashSet<string> MissingPrefabWarnings = new HashSet<string>(StringComparer.Ordinal);
    private static bool _emptyNamesWarningLogged;
    private static bool _invalidHairColorWarningLogged;
    private static bool _invalidSkinColorWarningLogged;
    private static bool _missingHairItemFieldWarningLogged;
    private static bool _missingBeardItemFieldWarningLogged;
    private static bool _missingHairEquippedMethodWarningLogged;
    private static bool _missingBeardEquippedMethodWarningLogged;
    private static bool _missingHelmetHairSettingsWarningLogged;

    /// <summary>
    /// Reflection handles resolved once when the type is initialised. Each one is null when the
    /// game lacks that member, and each use checks for that.
    /// </summary>
    private static readonly FieldInfo HairItemField =
        AccessTools.Field(typeof(VisEquipment), "m_hairItem");
    private static readonly FieldInfo BeardItemField =
        AccessTools.Field(typeof(VisEquipment), "m_beardItem");
    private static readonly FieldInfo HelmetHideHairField =
        AccessTools.Field(typeof(VisEquipment), "m_helmetHideHair");
    private static readonly FieldInfo HelmetHideBeardField =
        AccessTools.Field(typeof(VisEquipment), "m_helmetHideBeard");
    private static readonly MethodInfo HairEquippedMethod =
        AccessTools.Method(typeof(VisEquipment), "SetHairEquipped");
    private static readonly MethodInfo BeardEquippedMethod =
        AccessTools.Method(typeof(VisEquipment), "SetBeardEquipped");
    private static readonly MethodInfo HairItemSelectionMethod =
        AccessTools.Method(typeof(VisEquipment), "GetHairItem");
    /// <summary>
    /// The name uses reflection's nested-type syntax. When the type is missing, both accessory
    /// values below are null.
    /// </summary>
    private static readonly Type AccessoryType =
        typeof(VisEquipment).Assembly.GetType("ItemDrop+ItemData+AccessoryType");
    private static readonly object HairAccessoryType = GetAccessoryType("Hair");
    private static readonly object BeardAccessoryType = GetAccessoryType("Beard");

    internal static bool IsSummon(GameObject gameObject)
    {
        // The name-prefix test also matches instances whose names carry Unity's "(Clone)" suffix.
        return gameObject.GetComponent<SummonNpcMarker>() != null ||
               gameObject.name.StartsWith(SummonNpcPlugin.SummonPrefabName, StringComparison.Ordinal);
    }

    /// <summary>
    /// Discards the result but still makes the owner assign and store a name.
    /// </summary>
    internal static void InitializeAssignedName(Tameable tameable)
    {
        TryGetAssignedName(tameable);
    }

    internal static string GetAssignedName(Tameable tameable, string fallback)
    {
        return TryGetAssignedName(tameable) ?? fallback;
    }

    /// <summary>
    /// Reads the name from the ZDO. Only the owner picks a random name when none is stored and
    /// writes it, and the owner also keeps s_tamedName equal to it. A non-owner that reads an empty
    /// value gets null, so GetAssignedName returns its fallback.
    /// </summary>
    private static string TryGetAssignedName(Tameable tameable)
    {
        ZNetView netView = tameable.GetComponent<ZNetView>();
        if (netView == null || !netView.IsValid()) return null;

        ZDO zdo = netView.GetZDO();
        if (zdo == null) return null;

        string assignedName = zdo.GetString(AssignedNpcNameZdoKey, string.Empty);
        if (string.IsNullOrWhiteSpace(assignedName) && netView.IsOwner())
        {
            assignedName = SelectNpcName();
            zdo.Set(AssignedNpcNameZdoKey, assignedName);
        }

        if (!string.IsNullOrWhiteSpace(assignedName) &&
            netView.IsOwner() &&
            !string.Equals(zdo.GetString(ZDOVars.s_tamedName, string.Empty), assignedName, StringComparison.Ordinal))
        {
            zdo.Set(ZDOVars.s_tamedName, assignedName);
        }

        return string.IsNullOrWhiteSpace(assignedName) ? null : assignedName;
    }

    /// <summary>
    /// The private m_hairColor field is read on every call. When the field is missing or does not
    /// hold a Vector3, the target keeps its colour and a warning is logged.
    /// </summary>
    internal static void CopyDefaultHairColor(VisEquipment source, VisEquipment target)
    {
        object value = AccessTools.Field(typeof(VisEquipment), "m_hairColor")?.GetValue(source);
        if (value is Vector3 color)
        {
            target.SetHairColor(color);
            return;
        }

        SummonNpcPlugin.LogSource.LogWarning(
            "Could not read the vanilla default hair color; the summon will keep its current hair color.");
    }

    /// <summary>
    /// Blank or "None" counts as success with hash 0, so callers write 0 and clear that slot. For
    /// example, ChestPrefab "None" makes the chest patch equip hash 0.
    /// </summary>
    internal static bool TryGetConfiguredPrefabHash(string prefabName, out int hash)
    {
        if (IsNone(prefabName))
        {
            hash = 0;
            return true;
        }

        return TryGetPrefabHash(prefabName.Trim(), out hash);
    }

    internal static bool IsNone(string prefabName)
    {
        return string.IsNullOrWhiteSpace(prefabName) ||
               string.Equals(prefabName.Trim(), "None", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True only for a name that is not None and resolves to a hash. It is false for both "None"
    /// and names that cannot be resolved.
    /// </summary>
    internal static bool CanApplyConfiguredPrefab(string prefabName)
    {
        return !IsNone(prefabName) && TryGetConfiguredPrefabHash(prefabName, out _);
    }

    /// <summary>
    /// Writes the configured hashes straight into the private item fields without equipping them.
    /// Names that cannot be resolved leave the fields as they were.
    /// </summary>
    internal static void PrepareConfiguredHairAndBeard(VisEquipment visuals)
    {
        if (TryGetConfiguredPrefabHash(SummonNpcPlugin.HairPrefab.Value, out int hairHash))
        {
            if (HairItemField != null)
                HairItemField.SetValue(visuals, hairHash);
            else if (!_missingHairItemFieldWarningLogged)
            {
                SummonNpcPlugin.LogSource.LogWarning(
                    "Could not access VisEquipment.m_hairItem; configured hair may not be applied.");
                _missingHairItemFieldWarningLogged = true;
            }
        }

        if (TryGetConfiguredPrefabHash(SummonNpcPlugin.BeardPrefab.Value, out int beardHash))
        {
            if (BeardItemField != null)
                BeardItemField.SetValue(visuals, beardHash);
            else if (!_missingBeardItemFieldWarningLogged)
            {
                SummonNpcPlugin.LogSource.LogWarning(
                    "Could not access VisEquipment.m_beardItem; configured beard may not be applied.");
                _missingBeardItemFieldWarningLogged = true;
            }
        }
    }

    /// <summary>
    /// Sets the fields first and then invokes the equip methods with the same hashes. Their bool
    /// result only decides whether the debug message is logged.
    /// </summary>
    internal static void ApplyConfiguredHairAndBeard(VisEquipment visuals)
    {
        PrepareConfiguredHairAndBeard(visuals);

        if (TryGetConfiguredPrefabHash(SummonNpcPlugin.HairPrefab.Value, out int hairHash))
        {
            if (HairEquippedMethod != null)
            {
                bool changed = HairEquippedMethod.Invoke(visuals, new object[] { hairHash }) is bool hairChanged &&
                               hairChanged;
                if (changed && SummonNpcPlugin.DebugLogging.Value)
                    SummonNpcPlugin.LogSource.LogInfo(
                        $"Applied hair prefab '{SummonNpcPlugin.HairPrefab.Value}'.");
            }
            else if (!_missingHairEquippedMethodWarningLogged)
            {
                SummonNpcPlugin.LogSource.LogWarning(
                    "Could not access VisEquipment.SetHairEquipped; configured hair may not be applied.");
                _missingHairEquippedMethodWarningLogged = true;
            }
        }

        if (TryGetConfiguredPrefabHash(SummonNpcPlugin.BeardPrefab.Value, out int beardHash))
        {
            if (BeardEquippedMethod != null)
            {
                bool changed = BeardEquippedMethod.Invoke(visuals, new object[] { beardHash }) is bool beardChanged &&
                               beardChanged;
                if (changed && SummonNpcPlugin.DebugLogging.Value)
                    SummonNpcPlugin.LogSource.LogInfo(
                        $"Applied beard prefab '{SummonNpcPlugin.BeardPrefab.Value}'.");
            }
            else if (!_missingBeardEquippedMethodWarningLogged)
            {
                SummonNpcPlugin.LogSource.LogWarning(
                    "Could not access VisEquipment.SetBeardEquipped; configured beard may not be applied.");
                _missingBeardEquippedMethodWarningLogged = true;
            }
        }
    }

    /// <summary>
    /// Asks the game's GetHairItem to adjust the configured hash for the helmet's hide setting. If
    /// any reflected member is missing, it warns once and returns the hash unchanged. A result that
    /// is not an int throws.
    /// </summary>
    internal static int GetHelmetAdjustedAccessoryHash(
        VisEquipment visuals,
        int configuredHash,
        bool beard)
    {
        FieldInfo hideField = beard ? HelmetHideBeardField : HelmetHideHairField;
        object accessoryType = beard ? BeardAccessoryType : HairAccessoryType;
        if (HairItemSelectionMethod == null || hideField == null || accessoryType == null)
        {
            if (!_missingHelmetHairSettingsWarningLogged)
            {
                SummonNpcPlugin.LogSource.LogWarning(
                    "Could not access Valheim's helmet hair settings; configured hair or beard may clip through helmets.");
                _missingHelmetHairSettingsWarningLogged = true;
            }

            return configuredHash;
        }

        object hideSetting = hideField.GetValue(visuals);
        object result = HairItemSelectionMethod.Invoke(
            visuals,
            new[] { hideSetting, configuredHash, accessoryType });
        if (result is int adjustedHash)
            return adjustedHash;

        throw new InvalidOperationException(
            "Valheim's GetHairItem method did not return an accessory prefab hash.");
    }

    /// <summary>
    /// A Default or invalid setting leaves the current hair colour untouched.
    /// </summary>
    internal static void ApplyConfiguredHairColor(VisEquipment visuals)
    {
        if (TryGetConfiguredHairColor(out Color color))
            visuals.SetHairColor(new Vector3(color.r, color.g, color.b));
    }

    /// <summary>
    /// Checks the cache first, then ObjectDB items, then scene prefabs. The scene is required even
    /// when the item is found, because it computes the hash. A hash of 0 is reported as failure and
    /// is not cached.
    /// </summary>
    internal static bool TryGetPrefabHash(string prefabName, out int hash)
    {
        if (PrefabHashes.TryGetValue(prefabName, out hash))
            return true;

        ZNetScene scene = ZNetScene.instance;
        GameObject prefab = ObjectDB.instance?.GetItemPrefab(prefabName) ??
                            scene?.GetPrefab(prefabName);
        if (scene == null || prefab == null)
        {
            WarnMissingPrefab(prefabName);
            hash = 0;
            return false;
        }

        hash = scene.GetPrefabHash(prefab);
        if (hash == 0)
        {
            WarnMissingPrefab(prefabName);
            return false;
        }

        PrefabHashes[prefabName] = hash;
        if (SummonNpcPlugin.DebugLogging.Value)
            SummonNpcPlugin.LogSource.LogInfo($"Using '{prefabName}' for summon appearance.");
        return true;
    }

    private static string SelectNpcName()
    {
        var names = new List<string>();
        foreach (string rawName in SummonNpcPlugin.NpcNames.Value.Split(','))
        {
            string name = rawName.Trim();
            if (name.Length > 0) names.Add(name);
        }

        if (names.Count == 0)
        {
            if (!_emptyNamesWarningLogged)
            {
                SummonNpcPlugin.LogSource.LogWarning("NPC Names contains no usable names; using 'NPC' instead.");
                _emptyNamesWarningLogged = true;
            }

            return "NPC";
        }

        // Random.Range with int bounds excludes the maximum, so each parsed name is equally
        // likely. For example, "x, ,y" yields [x, y], and the blank entry is dropped.
        return names[UnityEngine.Random.Range(0, names.Count)];
    }

    private static bool TryGetConfiguredHairColor(out Color color)
    {
        // Default disables the override without a warning, while any other unparsable value warns
        // once.
        string value = SummonNpcPlugin.HairColor.Value.Trim();
        if (string.Equals(value, "Default", StringComparison.OrdinalIgnoreCase))
        {
            color = default;
            return false;
        }

        if (TryParseHexColor(value, out color)) return true;

        if (!_invalidHairColorWarningLogged)
        {
            SummonNpcPlugin.LogSource.LogWarning(
                $"Invalid Hair Color '{value}'; use 'Default' or a hex value such as #AABBCC.");
            _invalidHairColorWarningLogged = true;
        }

        color = default;
        return false;
    }

    internal static Color GetConfiguredSkinColor()
    {
        string value = SummonNpcPlugin.SkinColor.Value.Trim();
        if (TryParseHexColor(value, out Color color)) return color;

        if (!_invalidSkinColorWarningLogged)
        {
            SummonNpcPlugin.LogSource.LogWarning(
                $"Invalid Skin Color '{value}'; use a hex value such as #A6A6A6. Keeping the default skin tone.");
            _invalidSkinColorWarningLogged = true;
        }

        // Fallback grey used when the configured value does not parse.
        return new Color(0.65f, 0.65f, 0.65f);
    }

    private static bool TryParseHexColor(string value, out Color color)
    {
        // Only "#RRGGBB" and "#RRGGBBAA" pass. The length and '#' checks reject shorter or
        // unprefixed strings that TryParseHtmlString might otherwise accept. For example,
        // "#AABBCC" has length 7 and passes.
        if ((value.Length == 7 || value.Length == 9) && value[0] == '#' &&
            ColorUtility.TryParseHtmlString(value, out color))
            return true;

        color = default;
        return false;
    }

    private static object GetAccessoryType(string name)
    {
        // Enum.IsDefined guards Enum.Parse, which would throw for an unknown name.
        if (AccessoryType == null || !Enum.IsDefined(AccessoryType, name))
            return null;

        return Enum.Parse(AccessoryType, name);
    }

    private static void WarnMissingPrefab(string prefabName)
    {
        // HashSet.Add returns false for a name already seen, so each missing prefab name is warned
        // about once per process.
        if (MissingPrefabWarnings.Add(prefabName))
            SummonNpcPlugin.LogSource.LogWarning(
                $"Could not resolve appearance prefab '{prefabName}'; leaving that visual unchanged.");
    }
}

/// <summary>
/// For summons, the prefix replaces any chest item with the configured one, or with 0 for None.
/// When the configured name cannot be resolved, the original chest is kept.
/// </summary>
[HarmonyPatch(typeof(VisEquipment), "SetChestEquipped")]
internal static class ApplySummonChestArmorPatch
{
    private static void Prefix(VisEquipment __instance, ref int hash)
    {
        if (SummonAppearance.IsSummon(__instance.gameObject) &&
            SummonAppearance.TryGetConfiguredPrefabHash(SummonNpcPlugin.ChestPrefab.Value, out int newHash))
        {
            hash = newHash;
        }
    }

    private static void Postfix(VisEquipment __instance, int hash, bool __result)
    {
        // The overlay is updated only when SetChestEquipped reports a change and the clone uses
        // the skeleton body. The hash it receives is the value the prefix wrote.
        if (!__result || !SummonNpcPlugin.UsesSkeletonBody ||
            !SummonAppearance.IsSummon(__instance.gameObject))
            return;

        __instance.GetComponent<SummonNpcMarker>()?.ChestOverlay?.ApplyArmor(hash);
    }
}
