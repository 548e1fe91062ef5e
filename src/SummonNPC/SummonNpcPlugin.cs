/*
 * Valheim BepInEx plugin that registers its settings with ServerSync, applies the assembly's
 * Harmony patches, and then builds appearance settings whose allowed values come from the loaded
 * item database. Awake binds the general settings and creates the ConfigSync instance. The Start
 * coroutine waits until ObjectDB has items, binds the appearance and equipment entries, then waits
 * for ZNet, ZNetScene and the first ServerSync sync before calling
 * RegisterSummonNpcPatch.TryRegister. Option lists are gathered from ObjectDB items and recipes,
 * filtered by item type, name prefixes and attack data, and sorted with a placeholder or default
 * first. The static config entries are shared, and _appearanceConfigBound makes the appearance
 * binding happen once.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ServerSync;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SummonNPC
{
    /// <summary>
    /// The GUID in this attribute is also used as the Harmony instance ID and the ConfigSync name,
    /// so changing it changes all three.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class SummonNpcPlugin : BaseUnityPlugin
    {
        internal const string PluginGuid = "com.summonnpc.valheim";
        internal const string PluginName = "SummonNPC";
        internal const string PluginVersion = "0.7.0";
        internal static readonly string SummonPrefabName = "SummonNPC_Summon";

        private Harmony _harmony;
        /// <summary>
        /// Stays false until BindAppearanceConfig has bound every appearance entry. A second pass
        /// would call ShieldAppearances.Add again with the same keys and throw.
        /// </summary>
        private static bool _appearanceConfigBound;

        // Equipment prefabs with these prefixes are never shown as appearance options.
        private static readonly string[] ExcludedPrefabPrefixes =
        {
            "FW", "SP", "Goblin", "Charred", "Dverger", "Jotun", "StoneGolem"
        };

        // Shield kinds that summons can hold and that receive separate appearance settings.
        private static readonly string[] SummonShieldPrefabs =
        {
            "ShieldWood",
            "ShieldBronzeBuckler"
        };

        /// <summary>
        /// Chooses both the filter used in AddPrefabOptions and where GetPrefabOptions puts the
        /// default value.
        /// </summary>
        private enum PrefabChoice { Hair, Beard, Helmet, Chest, Legs, Cape, Shield }

        /// <summary>
        /// The null! initializers only quiet nullable warnings. The general entries are set in
        /// Awake, but the appearance and equipment entries stay null until BindAppearanceConfig
        /// runs.
        /// </summary>
        internal static ManualLogSource LogSource { get; private set; } = null!;
        internal static ConfigEntry<bool> EnableMod { get; private set; } = null!;
        internal static ConfigEntry<bool> DebugLogging { get; private set; } = null!;
        internal static ConfigEntry<string> NpcNames { get; private set; } = null!;
        internal static ConfigEntry<string> BodyType { get; private set; } = null!;
        internal static ConfigEntry<string> HairPrefab { get; private set; } = null!;
        internal static ConfigEntry<string> BeardPrefab { get; private set; } = null!;
        internal static ConfigEntry<string> HairColor { get; private set; } = null!;
        internal static ConfigEntry<string> SkinColor { get; private set; } = null!;
        internal static ConfigEntry<string> HelmetPrefab { get; private set; } = null!;
        internal static ConfigEntry<string> ChestPrefab { get; private set; } = null!;
        internal static ConfigEntry<string> LegsPrefab { get; private set; } = null!;
        internal static ConfigEntry<string> CapePrefab { get; private set; } = null!;
        internal static ConfigEntry<string> MeleeWeapon { get; private set; } = null!;
        internal static ConfigEntry<string> BowPrefab { get; private set; } = null!;
        /// <summary>
        /// Keyed by the shield prefab names in SummonShieldPrefabs with ordinal comparison, and
        /// filled once by BindShieldAppearances.
        /// </summary>
        internal static readonly Dictionary<string, ConfigEntry<string>> ShieldAppearances =
            new Dictionary<string, ConfigEntry<string>>(StringComparer.Ordinal);
        private static ConfigFile PluginConfig { get; set; } = null!;
        internal static ConfigSync ServerConfigSync { get; private set; } = null!;

        /// <summary>
        /// Reads BodyType.Value on every access and compares without regard to case, so "skeleton"
        /// counts as well. It is valid only after Awake has bound BodyType.
        /// </summary>
        internal static bool UsesSkeletonBody =>
            string.Equals(BodyType.Value, "Skeleton", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Unity calls this before Start. Only the general and summon settings are bound here,
        /// because appearance options depend on item data that is not loaded yet.
        /// </summary>
        private void Awake()
        {
            LogSource = Logger;
            PluginConfig = Config;

            EnableMod = Config.Bind(
                "General",
                "Enable Mod",
                true,
                "Set to false to leave the game's summon behavior unchanged. Restart the game after changing this setting.");

            DebugLogging = Config.Bind(
                "General",
                "Debug Logging",
                false,
                "Enable extra local troubleshooting messages. Restart to capture startup details.");

            NpcNames = Config.Bind(
                "Summon",
                "NPC Names",
                "NPC",
                "Comma-separated names; one name is randomly selected for each summon.");

            BodyType = Config.Bind(
                "Appearance",
                "Body Type",
                "Male",
                new ConfigDescription(
                    "Body model used by the summoned NPC: Male, Female, or the vanilla skeleton. "
                    + "Restart the game after changing this setting. Hair and beard appearance settings apply to player bodies.",
                    new AcceptableValueList<string>("Male", "Female", "Skeleton")));

            // With MinimumRequiredVersion equal to CurrentVersion, only the same plugin version is
            // accepted, and ModRequired makes the plugin required on the other side. IsLocked
            // keeps synchronized entries under the server's control.
            ServerConfigSync = new ConfigSync(PluginGuid)
            {
                DisplayName = PluginName,
                CurrentVersion = PluginVersion,
                MinimumRequiredVersion = PluginVersion,
                ModRequired = true,
                IsLocked = true
            };
            // Only these three general entries are synchronized; Debug Logging stays a local
            // setting.
            AddSynchronizedConfigEntry(EnableMod);
            AddSynchronizedConfigEntry(NpcNames);
            AddSynchronizedConfigEntry(BodyType);

            LogSource.LogInfo("Loading SummonNPC.");
            _harmony = new Harmony(PluginGuid);
            // PatchAll scans the whole plugin assembly for Harmony patch classes, including any
            // that live in other files.
            _harmony.PatchAll(typeof(SummonNpcPlugin).Assembly);
        }

        /// <summary>
        /// Unity runs this as a coroutine after Awake. Each yield return null waits one frame.
        /// </summary>
        private IEnumerator Start()
        {
            // ObjectDB.instance can exist before its item list is filled, so this waits until
            // m_items has at least one entry and option lists are not built empty.
            while (!IsObjectDatabaseReady(ObjectDB.instance))
            {
                yield return null;
            }

            // Appearance binding comes before the network wait. If TryBindAppearanceConfig already
            // bound everything, the guard turns this call into a no-op.
            BindAppearanceConfig(ObjectDB.instance);

            // Waits for the network objects and for ServerSync's first sync, so the registration
            // below sees the server's synchronized values rather than the local file.
            while (ZNet.instance == null || ZNetScene.instance == null || !ServerConfigSync.InitialSyncDone)
            {
                yield return null;
            }

            RegisterSummonNpcPatch.TryRegister(ZNetScene.instance);
        }

        private void OnDestroy()
        {
            // UnpatchAll with this instance's ID removes only the patches this plugin applied,
            // leaving other mods' Harmony patches in place.
            _harmony?.UnpatchAll(_harmony.Id);
        }

        /// <summary>
        /// A variant that does not wait: it binds immediately if ObjectDB already has items and
        /// otherwise does nothing.
        /// </summary>
        internal static void TryBindAppearanceConfig()
        {
            ObjectDB objectDatabase = ObjectDB.instance;
            if (IsObjectDatabaseReady(objectDatabase))
            {
                BindAppearanceConfig(objectDatabase);
            }
        }

        private static bool IsObjectDatabaseReady(ObjectDB objectDatabase)
        {
            return objectDatabase != null && objectDatabase.m_items.Count > 0;
        }

        /// <summary>
        /// Every option list is built before any Bind call, because each AcceptableValueList fixes
        /// its allowed values when the entry is created.
        /// </summary>
        private static void BindAppearanceConfig(ObjectDB objectDatabase)
        {
            if (_appearanceConfigBound)
            {
                return;
            }

            string[] hairOptions = GetPrefabOptions(objectDatabase, PrefabChoice.Hair, "HairNone");
            string[] beardOptions = GetPrefabOptions(objectDatabase, PrefabChoice.Beard, "BeardNone");
            string[] helmetOptions = GetPrefabOptions(objectDatabase, PrefabChoice.Helmet, "HelmetBronze");
            string[] chestOptions = GetPrefabOptions(objectDatabase, PrefabChoice.Chest, "ArmorBronzeChest");
            string[] legsOptions = GetPrefabOptions(objectDatabase, PrefabChoice.Legs, "ArmorBronzeLegs");
            string[] capeOptions = GetPrefabOptions(objectDatabase, PrefabChoice.Cape, "CapeTrollHide");
            string[] weaponOptions = GetMeleeWeaponOptions(objectDatabase);
            string[] bowOptions = GetBowOptions(objectDatabase);
            // Shield is not a hair or beard choice, so GetPrefabOptions puts "None" at index 0.
            // For example, ["None", "ShieldBronzeBuckler", "ShieldWood"] becomes ["Default",
            // "ShieldBronzeBuckler", "ShieldWood"] after the next line.
            string[] shieldOptions = GetPrefabOptions(objectDatabase, PrefabChoice.Shield, "None");
            shieldOptions[0] = "Default";
            // Hair and beard lists have no placeholder, so their default is an allowed value only
            // if GetPrefabOptions found that prefab.
            HairPrefab = BindPrefabChoice(
                "Hair",
                "HairNone",
                "Hair prefab name; use HairNone to remove hair.",
                hairOptions);
            BeardPrefab = BindPrefabChoice(
                "Beard",
                "BeardNone",
                "Beard prefab name; use BeardNone to remove the beard.",
                beardOptions);
            // Color entries are free-form strings with no list of allowed values, and they are
            // synchronized right after binding.
            HairColor = PluginConfig.Bind(
                "Appearance",
                "Hair Color",
                "#8C6345",
                "Hex hair color, such as #8C6345. Use Default to preserve the game's default hair color.");
            SkinColor = PluginConfig.Bind(
                "Appearance",
                "Skin Color",
                "#A6A6A6",
                "Hex skin color, such as #A6A6A6.");
            AddSynchronizedConfigEntry(HairColor);
            AddSynchronizedConfigEntry(SkinColor);

            HelmetPrefab = BindPrefabChoice(
                "Helmet Prefab",
                "HelmetBronze",
                "Helmet prefab name, or None to remove the helmet.",
                helmetOptions,
                "Equipment");
            ChestPrefab = BindPrefabChoice(
                "Chest Prefab",
                "ArmorBronzeChest",
                "Chest armor prefab name, or None to remove chest armor.",
                chestOptions,
                "Equipment");
            LegsPrefab = BindPrefabChoice(
                "Legs Prefab",
                "ArmorBronzeLegs",
                "Leg armor prefab name, or None to remove leg armor.",
                legsOptions,
                "Equipment");
            CapePrefab = BindPrefabChoice(
                "Cape Prefab",
                "CapeTrollHide",
                "Cape prefab name, or None to remove the cape.",
                capeOptions,
                "Equipment");
            // "Default" is always index 0 of weaponOptions and bowOptions, so the default value of
            // these two entries is always allowed.
            MeleeWeapon = BindPrefabChoice(
                "Melee Weapon",
                "Default",
                "Weapon appearance. Default keeps the vanilla look; combat and ranged loadouts remain unchanged.",
                weaponOptions,
                "Equipment");
            BowPrefab = BindPrefabChoice(
                "Bow Prefab",
                "Default",
                "Bow appearance for ranged summons. Default keeps the vanilla look; damage, attacks, and summon loadout chances remain unchanged.",
                bowOptions,
                "Equipment");
            // Shield entries are bound last, and BindShieldAppearances also saves the config file.
            BindShieldAppearances(shieldOptions);
            // The flag is set only after all bindings succeed.
            _appearanceConfigBound = true;
            if (DebugLogging.Value)
            {
                // Every list except hair and beard starts with a placeholder, so one is subtracted
                // to count real prefabs; hair and beard counts use the full length.
                LogSource.LogInfo(
                    $"Loaded appearance choices: hair={hairOptions.Length}, beard={beardOptions.Length}, "
                    + $"helmets={helmetOptions.Length - 1}, chest={chestOptions.Length - 1}, "
                    + $"legs={legsOptions.Length - 1}, capes={capeOptions.Length - 1}, "
                    + $"melee weapons={weaponOptions.Length - 1}, bows={bowOptions.Length - 1}, "
                    + $"shields={shieldOptions.Length - 1}.");
            }
        }

        /// <summary>
        /// Moves each shield setting from the "Shield Replacements" section into "Equipment".
        /// Binding the old key reads any value already in the file, that value becomes the new
        /// entry's default, and the old entry is then removed.
        /// </summary>
        private static void BindShieldAppearances(string[] options)
        {
            foreach (string shieldPrefab in SummonShieldPrefabs)
            {
                string key = shieldPrefab + " Appearance";
                ConfigEntry<string> legacyEntry = PluginConfig.Bind(
                    "Shield Replacements",
                    key,
                    "Default",
                    "Previous location for this shield appearance.");
                string defaultValue = legacyEntry.Value;
                // A stored value missing from the current options falls back to "Default". For
                // example, a stored "ShieldBanded" with options ["Default", "ShieldWood"] gives a
                // warning and "Default".
                if (Array.IndexOf(options, defaultValue) < 0)
                {
                    LogSource.LogWarning(
                        $"Previous shield appearance '{defaultValue}' is unavailable; using Default.");
                    defaultValue = "Default";
                }

                // The migrated default applies only when the Equipment key is not already in the
                // file; an existing value there takes priority.
                ShieldAppearances.Add(
                    shieldPrefab,
                    BindPrefabChoice(
                        key,
                        defaultValue,
                        $"Appearance for summons carrying {shieldPrefab}; Default keeps the original shield. This does not change combat or add shields to summons.",
                        options,
                        "Equipment"));
                // Removing the old definition means the Save below no longer writes the legacy
                // key.
                PluginConfig.Remove(legacyEntry.Definition);
            }

            PluginConfig.Save();

            // A length of 1 means the array holds only the "Default" placeholder.
            if (options.Length == 1)
            {
                LogSource.LogWarning("No usable shield appearances were found in the item database.");
            }
        }

        /// <summary>
        /// Adds the entry to ServerSync and marks it synchronized, so the server's value replaces
        /// the local one once synced.
        /// </summary>
        private static void AddSynchronizedConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            ServerConfigSync.AddConfigEntry(configEntry).SynchronizedConfig = true;
        }

        /// <summary>
        /// Every entry bound here gets a fixed list of allowed values and is synchronized. Section
        /// defaults to "Appearance"; equipment callers pass "Equipment".
        /// </summary>
        private static ConfigEntry<string> BindPrefabChoice(
            string key,
            string defaultValue,
            string description,
            string[] options,
            string section = "Appearance")
        {
            ConfigEntry<string> configEntry = PluginConfig.Bind(
                section,
                key,
                defaultValue,
                new ConfigDescription(
                    description,
                    new AcceptableValueList<string>(options)));
            AddSynchronizedConfigEntry(configEntry);
            return configEntry;
        }

        /// <summary>
        /// Collects matching item names, adds the default only if it resolves to a prefab with an
        /// ItemDrop, and sorts without regard to case. Hair and beard put the default first only
        /// when it exists; every other choice puts "None" first. For example, {"Hair3", "HairNone",
        /// "Hair1"} becomes ["HairNone", "Hair1", "Hair3"].
        /// </summary>
        private static string[] GetPrefabOptions(
            ObjectDB objectDatabase,
            PrefabChoice choice,
            string defaultValue)
        {
            HashSet<string> prefabNames = new HashSet<string>(StringComparer.Ordinal);
            bool keepsDefaultFirst = choice == PrefabChoice.Hair ||
                choice == PrefabChoice.Beard;

            AddPrefabOptions(objectDatabase.m_items, prefabNames, choice);

            GameObject defaultPrefab = objectDatabase.GetItemPrefab(defaultValue);
            ItemDrop? defaultItem = defaultPrefab?.GetComponent<ItemDrop>();

            // "None" is never added as a name, so it cannot repeat the placeholder inserted below.
            if (!string.Equals(defaultValue, "None", StringComparison.OrdinalIgnoreCase) && defaultItem != null)
            {
                prefabNames.Add(defaultValue);
            }

            List<string> options = new List<string>(prefabNames);
            if (keepsDefaultFirst)
            {
                // The default is taken out before sorting so it can be put back at index 0 instead
                // of in alphabetical order.
                options.Remove(defaultValue);
            }
            options.Sort(StringComparer.OrdinalIgnoreCase);

            if (keepsDefaultFirst)
            {
                if (prefabNames.Contains(defaultValue))
                {
                    options.Insert(0, defaultValue);
                }
            }
            else
            {
                options.Insert(0, "None");
            }

            // This can only happen for hair or beard, since every other choice has already gained
            // the "None" entry.
            if (options.Count == 0)
            {
                LogSource.LogWarning($"No {choice} prefabs were found in the loaded prefab registry.");
            }

            return options.ToArray();
        }

        /// <summary>
        /// Melee options come from crafted recipe items, plus AxeBronze and the dvergr tankard when
        /// they exist. "Default" is placed first.
        /// </summary>
        private static string[] GetMeleeWeaponOptions(ObjectDB objectDatabase)
        {
            HashSet<string> prefabNames = new HashSet<string>(StringComparer.Ordinal);

            foreach (Recipe recipe in objectDatabase.m_recipes)
            {
                ItemDrop? craftedItem = recipe?.m_item;
                if (craftedItem == null || IsExcludedPrefab(craftedItem.gameObject.name))
                {
                    continue;
                }

                // Looks the crafted item up again by name so the option is the name registered in
                // ObjectDB, and skips items that are not registered.
                GameObject prefab = objectDatabase.GetItemPrefab(craftedItem.gameObject.name);
                if (prefab != null && IsMeleeWeaponPrefab(prefab))
                {
                    prefabNames.Add(prefab.name);
                }
            }

            GameObject bronzeAxe = objectDatabase.GetItemPrefab("AxeBronze");
            if (bronzeAxe != null && IsMeleeWeaponPrefab(bronzeAxe))
            {
                prefabNames.Add(bronzeAxe.name);
            }

            // The tankard needs only an ItemDrop component; it is added without the melee-weapon
            // check.
            GameObject tankard = objectDatabase.GetItemPrefab("Tankard_dvergr");
            if (tankard != null && tankard.GetComponent<ItemDrop>() != null)
            {
                prefabNames.Add(tankard.name);
            }
            else
            {
                LogSource.LogWarning("Tankard_dvergr is unavailable in the item database; its appearance cannot be selected.");
            }

            List<string> options = new List<string>(prefabNames);
            options.Sort(StringComparer.OrdinalIgnoreCase);
            options.Insert(0, "Default");

            if (options.Count == 1)
            {
                LogSource.LogWarning("No melee weapon appearances were found in the item database.");
            }

            return options.ToArray();
        }

        private static bool IsMeleeWeaponPrefab(GameObject prefab)
        {
            return IsMeleeWeaponData(prefab?.GetComponent<ItemDrop>()?.m_itemData?.m_shared);
        }

        /// <summary>
        /// Counts as melee only if it is a one-handed weapon whose attack has a non-blank animation
        /// and no projectile, so thrown or ranged one-handers are left out.
        /// </summary>
        private static bool IsMeleeWeaponData(ItemDrop.ItemData.SharedData data)
        {
            Attack attack = data?.m_attack;
            return data != null
                && data.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon
                && attack != null
                && !string.IsNullOrWhiteSpace(attack.m_attackAnimation)
                && attack.m_attackProjectile == null;
        }

        /// <summary>
        /// Bows come from item names starting with "Bow" and from recipe outputs. Both sources go
        /// through AddBowOption, and the set removes duplicates.
        /// </summary>
        private static string[] GetBowOptions(ObjectDB objectDatabase)
        {
            HashSet<string> prefabNames = new HashSet<string>(StringComparer.Ordinal);
            foreach (GameObject item in objectDatabase.m_items)
            {
                if (item != null && item.name.StartsWith("Bow", StringComparison.OrdinalIgnoreCase))
                {
                    AddBowOption(item, prefabNames);
                }
            }

            foreach (Recipe recipe in objectDatabase.m_recipes)
            {
                ItemDrop? craftedItem = recipe?.m_item;
                if (craftedItem != null)
                {
                    AddBowOption(objectDatabase.GetItemPrefab(craftedItem.gameObject.name), prefabNames);
                }
            }

            List<string> options = new List<string>(prefabNames);
            options.Sort(StringComparer.OrdinalIgnoreCase);
            options.Insert(0, "Default");

            if (options.Count == 1)
            {
                LogSource.LogWarning("No player bow appearances were found in the item database.");
            }

            return options.ToArray();
        }

        /// <summary>
        /// Skips null and excluded names, then adds the name only if the item data passes
        /// IsPlayerBowData.
        /// </summary>
        private static void AddBowOption(GameObject prefab, HashSet<string> prefabNames)
        {
            if (prefab == null || IsExcludedPrefab(prefab.name))
            {
                return;
            }

            if (IsPlayerBowData(prefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared))
            {
                prefabNames.Add(prefab.name);
            }
        }

        /// <summary>
        /// Requires the Bow item type, the Bows skill and an attack with a non-blank animation.
        /// </summary>
        private static bool IsPlayerBowData(ItemDrop.ItemData.SharedData data)
        {
            return data != null
                && data.m_itemType == ItemDrop.ItemData.ItemType.Bow
                && data.m_skillType == Skills.SkillType.Bows
                && data.m_attack != null
                && !string.IsNullOrWhiteSpace(data.m_attack.m_attackAnimation);
        }

        /// <summary>
        /// Hair and beard are chosen by name prefix; armor, capes and shields are chosen by the
        /// ItemDrop item type. Cape maps to the Shoulder type.
        /// </summary>
        private static void AddPrefabOptions(
            IEnumerable<GameObject> prefabs,
            HashSet<string> prefabNames,
            PrefabChoice choice)
        {
            foreach (GameObject prefab in prefabs)
            {
                if (prefab == null || IsExcludedPrefab(prefab.name))
                {
                    continue;
                }

                // These exact names are skipped for the shield list only, ignoring case.
                if (choice == PrefabChoice.Shield && IsExcludedShieldPrefab(prefab.name))
                {
                    continue;
                }

                // An item actually named "None" is skipped so it cannot clash with the "None"
                // placeholder.
                if (string.Equals(prefab.name, "None", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // A prefab without ItemDrop data gives an empty string, so only the name-based
                // hair and beard rules can match it.
                string itemType = prefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_itemType.ToString() ?? string.Empty;
                bool includePrefab = choice switch
                {
                    PrefabChoice.Hair => prefab.name.StartsWith("Hair", StringComparison.Ordinal),
                    PrefabChoice.Beard => prefab.name.StartsWith("Beard", StringComparison.Ordinal),
                    PrefabChoice.Helmet => itemType == nameof(ItemDrop.ItemData.ItemType.Helmet),
                    PrefabChoice.Chest => itemType == nameof(ItemDrop.ItemData.ItemType.Chest),
                    PrefabChoice.Legs => itemType == nameof(ItemDrop.ItemData.ItemType.Legs),
                    PrefabChoice.Cape => itemType == nameof(ItemDrop.ItemData.ItemType.Shoulder),
                    PrefabChoice.Shield => itemType == nameof(ItemDrop.ItemData.ItemType.Shield),
                    _ => false
                };

                if (includePrefab)
                {
                    prefabNames.Add(prefab.name);
                }
            }
        }

        private static bool IsExcludedShieldPrefab(string prefabName)
        {
            return string.Equals(prefabName, "Axe1h_JotunWarrior 1", StringComparison.OrdinalIgnoreCase)
                || string.Equals(prefabName, "Axe1h_JotunWarrior1", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The match is a prefix ignoring case, so "SpearBronze" is excluded because it begins with
        /// "Sp", which matches "SP".
        /// </summary>
        private static bool IsExcludedPrefab(string prefabName)
        {
            foreach (string prefix in ExcludedPrefabPrefixes)
            {
                if (prefabName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
