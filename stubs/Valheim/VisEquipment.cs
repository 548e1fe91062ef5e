// Stand-in for the game: VisEquipment, which shows a character's body, gear, hair and beard.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    public class PlayerModel
    {
        public Mesh m_mesh;
        public Material m_baseMaterial;
    }

    public SkinnedMeshRenderer m_bodyModel;
    public PlayerModel[] m_models = new PlayerModel[0];
    public Transform m_helmet;
    public float m_npcHairChance = 0.5f;
    public float m_npcBeardChance = 0.5f;
    public bool m_isPlayer;

    /// <summary>
    /// The items to show, by prefab name (empty for none), set by the character's loadout.
    /// </summary>
    public string m_helmetItem = "";
    public string m_chestItem = "";
    public string m_legItem = "";
    public string m_shoulderItem = "";
    public int m_shoulderItemVariant;
    public string m_rightItem = "";
    public string m_leftItem = "";
    public int m_leftItemVariant;

    private int m_hairItem;
    private int m_beardItem;
    private bool m_helmetHideHair;
    private bool m_helmetHideBeard;
    [SerializeField] private Vector3 m_hairColor = Vector3.one;
    private GameObject m_helmetItemInstance;

    private int m_currentHelmetItemHash;
    private int m_currentChestItemHash;
    private int m_currentLegItemHash;
    private int m_currentShoulderItemHash;
    private int m_currentShoulderItemVariant;
    private int m_currentRightItemHash;
    private int m_currentLeftItemHash;
    private int m_currentLeftItemVariant;
    private int m_currentHairItemHash;
    private int m_currentBeardItemHash;

    private void Start()
    {
        if (!m_isPlayer)
        {
            SetupNpcHair();
            SetupNpcBeard();
        }
    }

    private void Update()
    {
        UpdateVisuals();
    }

    public void SetHairItem(string name)
    {
        m_hairItem = Hash(name);
    }

    public void SetBeardItem(string name)
    {
        m_beardItem = Hash(name);
    }

    /// <summary>
    /// Hair and beard are meshes tinted with this colour; the stand-in keeps only the colour.
    /// </summary>
    public void SetHairColor(Vector3 color)
    {
        m_hairColor = color;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetupNpcHair()
    {
        if (UnityEngine.Random.value < m_npcHairChance)
        {
            m_hairItem = GetRandomAccessory("Hair");
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetupNpcBeard()
    {
        if (UnityEngine.Random.value < m_npcBeardChance)
        {
            m_beardItem = GetRandomAccessory("Beard");
        }
    }

    private static int GetRandomAccessory(string prefix)
    {
        GameObject[] items = ObjectDB.instance.m_items.FindAll(item =>
            item.name.StartsWith(prefix, StringComparison.Ordinal) && item.name != prefix + "None").ToArray();
        return items.Length == 0 ? 0 : Hash(items[UnityEngine.Random.Range(0, items.Length)].name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateVisuals()
    {
        SetHelmetEquipped(Hash(m_helmetItem));
        SetChestEquipped(Hash(m_chestItem));
        SetLegEquipped(Hash(m_legItem));
        SetShoulderEquipped(Hash(m_shoulderItem), m_shoulderItemVariant, 0);
        SetRightHandEquipped(Hash(m_rightItem));
        SetLeftHandEquipped(Hash(m_leftItem), m_leftItemVariant);
        SetHairEquipped(GetHairItem(m_helmetHideHair, m_hairItem, ItemDrop.ItemData.AccessoryType.Hair));
        SetBeardEquipped(GetHairItem(m_helmetHideBeard, m_beardItem, ItemDrop.ItemData.AccessoryType.Beard));
    }

    /// <summary>
    /// The hair or beard to show: none while the helmet hides it.
    /// </summary>
    private int GetHairItem(bool hide, int hash, ItemDrop.ItemData.AccessoryType type)
    {
        return hide ? 0 : hash;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetHelmetEquipped(int hash)
    {
        if (m_currentHelmetItemHash == hash)
        {
            return false;
        }

        if (m_helmetItemInstance != null)
        {
            Destroy(m_helmetItemInstance);
            m_helmetItemInstance = null;
        }

        m_currentHelmetItemHash = hash;
        m_helmetHideHair = false;
        m_helmetHideBeard = false;
        GameObject prefab = hash == 0 ? null : ObjectDB.instance.GetItemPrefab(hash);
        if (prefab != null)
        {
            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            m_helmetHideHair = shared.m_helmetHideHair;
            m_helmetHideBeard = shared.m_helmetHideBeard;
            m_helmetItemInstance = AttachItem(prefab, m_helmet);
        }

        return true;
    }

    /// <summary>
    /// Puts the prefab's "attach" child on the joint, at the pose of its "equipoffset" child if it
    /// has one, or its skinned "attach_skin" child under the character, bound to the body's bones by
    /// name.
    /// </summary>
    private GameObject AttachItem(GameObject prefab, Transform joint)
    {
        Transform attach = prefab.transform.Find("attach");
        if (attach != null)
        {
            GameObject rigid = Instantiate(attach.gameObject, joint);
            Transform offset = prefab.transform.Find("equipoffset");
            rigid.transform.localPosition = offset != null ? offset.localPosition : Vector3.zero;
            rigid.transform.localRotation = offset != null ? offset.localRotation : Quaternion.identity;
            return rigid;
        }

        Transform attachSkin = prefab.transform.Find("attach_skin");
        if (attachSkin == null)
        {
            return null;
        }

        GameObject skinned = Instantiate(attachSkin.gameObject, transform);
        Transform[] bodyBones = m_bodyModel.bones;
        foreach (SkinnedMeshRenderer renderer in skinned.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            Transform[] bones = renderer.bones;
            for (int index = 0; index < bones.Length; index++)
            {
                bones[index] = Array.Find(bodyBones, bone => bone.name == bones[index].name);
            }

            renderer.bones = bones;
            renderer.rootBone = m_bodyModel.rootBone;
        }

        return skinned;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetChestEquipped(int hash)
    {
        // Unlike the game, which also shows the chest piece on the body, this and the leg, cape,
        // hand, hair and beard setters below only record the new hash and report whether it
        // changed.
        return Change(ref m_currentChestItemHash, hash);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetLegEquipped(int hash)
    {
        return Change(ref m_currentLegItemHash, hash);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetShoulderEquipped(int hash, int variant, int quality)
    {
        return Change(ref m_currentShoulderItemHash, hash) | Change(ref m_currentShoulderItemVariant, variant);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetRightHandEquipped(int hash)
    {
        return Change(ref m_currentRightItemHash, hash);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetLeftHandEquipped(int hash, int variant)
    {
        return Change(ref m_currentLeftItemHash, hash) | Change(ref m_currentLeftItemVariant, variant);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetHairEquipped(int hash)
    {
        return Change(ref m_currentHairItemHash, hash);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetBeardEquipped(int hash)
    {
        return Change(ref m_currentBeardItemHash, hash);
    }

    private static bool Change(ref int current, int value)
    {
        bool changed = current != value;
        current = value;
        return changed;
    }

    private static int Hash(string name)
    {
        return string.IsNullOrEmpty(name) ? 0 : name.GetStableHashCode();
    }

    /// <summary>
    /// Stand-in only: the shown gear as the start prints it, from "helmet" to "hairColor".
    /// </summary>
    internal string GetLooks()
    {
        string attachment = "none";
        Vector3 offset = Vector3.zero;
        if (m_helmetItemInstance != null && m_helmetItemInstance.transform.parent == m_helmet)
        {
            attachment = "rigid";
            offset = m_helmetItemInstance.transform.position - m_helmet.position;
        }
        else if (m_helmetItemInstance != null)
        {
            // A first bone that is not a body bone is a proxy placed off the bone it hangs from.
            attachment = "skinned";
            Transform bone = m_helmetItemInstance.GetComponentInChildren<SkinnedMeshRenderer>()?.bones[0];
            if (bone != null && Array.IndexOf(m_bodyModel.bones, bone) < 0)
            {
                offset = bone.position - bone.parent.position;
            }
        }

        return $"helmet={ItemName(m_currentHelmetItemHash)}; helmetAttach={attachment}; helmetOffset={offset}; " +
            $"chest={ItemName(m_currentChestItemHash)}; legs={ItemName(m_currentLegItemHash)}; " +
            $"cape={ItemName(m_currentShoulderItemHash)}; capeVariant={m_currentShoulderItemVariant}; " +
            $"right={ItemName(m_currentRightItemHash)}; left={ItemName(m_currentLeftItemHash)}; " +
            $"leftVariant={m_currentLeftItemVariant}; hair={ItemName(m_currentHairItemHash)}; " +
            $"beard={ItemName(m_currentBeardItemHash)}; hairColor={m_hairColor}";
    }

    private static string ItemName(int hash)
    {
        return hash == 0 ? "none" : ObjectDB.instance.GetItemPrefab(hash)?.name ?? hash.ToString();
    }
}
