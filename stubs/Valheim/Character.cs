// Stand-in for the game: Character, and Humanoid, a character that equips items.
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name = "";
}

public class Humanoid : Character
{
    public class ItemSet
    {
        public GameObject[] m_items = new GameObject[0];
    }

    public GameObject[] m_defaultItems = new GameObject[0];
    public ItemSet[] m_randomSets = new ItemSet[0];

    /// <summary>
    /// On spawn: the default items, then one random set.
    /// </summary>
    private void Start()
    {
        foreach (GameObject item in m_defaultItems)
        {
            EquipItem(item);
        }

        if (m_randomSets.Length > 0)
        {
            foreach (GameObject item in m_randomSets[Random.Range(0, m_randomSets.Length)].m_items)
            {
                EquipItem(item);
            }
        }
    }

    /// <summary>
    /// Shows the item in its slot; bows and shields go in the left hand.
    /// </summary>
    public void EquipItem(GameObject item)
    {
        VisEquipment visuals = GetComponent<VisEquipment>();
        ItemDrop.ItemData data = item.GetComponent<ItemDrop>().m_itemData;
        switch (data.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Helmet:
                visuals.m_helmetItem = item.name;
                break;
            case ItemDrop.ItemData.ItemType.Chest:
                visuals.m_chestItem = item.name;
                break;
            case ItemDrop.ItemData.ItemType.Legs:
                visuals.m_legItem = item.name;
                break;
            case ItemDrop.ItemData.ItemType.Shoulder:
                visuals.m_shoulderItem = item.name;
                visuals.m_shoulderItemVariant = data.m_variant;
                break;
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.Shield:
                visuals.m_leftItem = item.name;
                visuals.m_leftItemVariant = data.m_variant;
                break;
            default:
                visuals.m_rightItem = item.name;
                break;
        }
    }
}
