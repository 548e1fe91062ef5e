// Stand-in for the game: ZNetView, which ties a networked object to its ZDO.
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    /// <summary>
    /// Set while ZNetScene.CreateObject instantiates, so Awake makes no ZDO: the scene attaches the
    /// existing one afterwards.
    /// </summary>
    internal static bool m_useInitZDO;

    internal ZDO m_zdo;

    private void Awake()
    {
        if (m_useInitZDO)
        {
            return;
        }

        m_zdo = ZDOMan.instance.CreateNewZDO(ZNetScene.instance.GetPrefabHash(gameObject), transform.position);
        ZNetScene.instance.m_instances[m_zdo] = this;
    }

    public bool IsValid()
    {
        return m_zdo != null;
    }

    public ZDO GetZDO()
    {
        return m_zdo;
    }

    public bool IsOwner()
    {
        return m_zdo != null && m_zdo.m_owner == ZNet.instance.GetUID();
    }
}
