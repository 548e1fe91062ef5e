// Stand-in for the game: ItemDrop and its item data, Attack, Recipe and Skills.SkillType.
using UnityEngine;

/// <summary>
/// Holds the item data that Humanoid.EquipItem reads: the item type picks the visual slot, and the
/// variant is copied only for shoulder and left-hand items.
/// </summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_variant;

        public enum ItemType
        {
            None,
            OneHandedWeapon,
            TwoHandedWeapon,
            Bow,
            Shield,
            Helmet,
            Chest,
            Legs,
            Shoulder,
            Customization
        }

        public enum AccessoryType
        {
            Hair,
            Beard
        }

        public class SharedData
        {
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public Attack m_attack;
            public Material m_armorMaterial;
            public bool m_helmetHideHair;
            public bool m_helmetHideBeard;
        }
    }
}

public class Attack
{
    public string m_attackAnimation = "";
    public GameObject m_attackProjectile;
}

public class Recipe
{
    public ItemDrop m_item;
}

public class Skills
{
    public enum SkillType
    {
        None,
        Swords,
        Knives,
        Axes,
        Polearms,
        Blocking,
        Bows,
        Crossbows,
        BloodMagic
    }
}
