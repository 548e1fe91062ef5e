// Stand-in for the game: ZNetScene, the networked prefabs by name hash and their live instances.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();
    private Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs)
        {
            m_namedPrefabs[GetPrefabHash(prefab)] = prefab;
        }
    }

    public GameObject GetPrefab(string name)
    {
        return GetPrefab(name.GetStableHashCode());
    }

    public GameObject GetPrefab(int hash)
    {
        return m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;
    }

    /// <summary>
    /// The name hash of a prefab, or of an instance of it ("(Clone)" left out).
    /// </summary>
    public int GetPrefabHash(GameObject prefab)
    {
        string name = prefab.name;
        if (name.EndsWith("(Clone)"))
        {
            name = name.Substring(0, name.Length - "(Clone)".Length);
        }

        return name.GetStableHashCode();
    }

    /// <summary>
    /// Instantiates the ZDO's prefab for a ZDO made elsewhere; the objects' Awake runs before the
    /// ZDO is attached.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.m_prefab);
        if (prefab == null)
        {
            return null;
        }

        GameObject created;
        ZNetView.m_useInitZDO = true;
        try
        {
            created = Instantiate(prefab, zdo.m_position, Quaternion.identity);
        }
        finally
        {
            ZNetView.m_useInitZDO = false;
        }

        ZNetView view = created.GetComponent<ZNetView>();
        view.m_zdo = zdo;
        m_instances[zdo] = view;
        return created;
    }
}
