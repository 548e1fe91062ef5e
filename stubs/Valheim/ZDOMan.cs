// Stand-in for the game: ZDOMan, every ZDO that this peer knows.
using System.Collections.Generic;
using UnityEngine;

public class ZDOMan
{
    public static readonly ZDOMan instance = new ZDOMan();

    public Dictionary<long, ZDO> m_objects = new Dictionary<long, ZDO>();
    private long m_nextId;

    /// <summary>
    /// A new ZDO owned by this peer; its id starts from the peer's id, so peers do not collide.
    /// </summary>
    public ZDO CreateNewZDO(int prefabHash, Vector3 position)
    {
        long owner = ZNet.instance.GetUID();
        ZDO zdo = new ZDO { m_uid = unchecked(owner + ++m_nextId), m_owner = owner, m_prefab = prefabHash, m_position = position };
        m_objects[zdo.m_uid] = zdo;
        return zdo;
    }

    /// <summary>
    /// Sends each ZDO that this peer owns and that changed since it was last sent to the peer.
    /// </summary>
    internal void SendZDOs(ZNetPeer peer)
    {
        foreach (ZDO zdo in m_objects.Values)
        {
            if (zdo.m_owner != ZNet.instance.GetUID() ||
                (peer.m_sentRevisions.TryGetValue(zdo.m_uid, out int sent) && sent == zdo.m_revision))
            {
                continue;
            }

            ZPackage message = new ZPackage();
            message.Write("zdo");
            message.Write(zdo.m_uid);
            message.Write(zdo.m_owner);
            message.Write(zdo.m_prefab);
            message.Write(zdo.m_position.x);
            message.Write(zdo.m_position.y);
            message.Write(zdo.m_position.z);
            message.Write(zdo.m_strings.Count);
            foreach (KeyValuePair<string, string> value in zdo.m_strings)
            {
                message.Write(value.Key);
                message.Write(value.Value);
            }

            peer.Send(message);
            peer.m_sentRevisions[zdo.m_uid] = zdo.m_revision;
        }
    }

    /// <summary>
    /// Takes a ZDO from its owner; one this peer did not know yet gets its object.
    /// </summary>
    internal void RPC_ZDOData(ZPackage message)
    {
        long uid = message.ReadLong();
        bool known = m_objects.TryGetValue(uid, out ZDO zdo);
        if (!known)
        {
            zdo = new ZDO { m_uid = uid };
            m_objects[uid] = zdo;
        }

        zdo.m_owner = message.ReadLong();
        zdo.m_prefab = message.ReadInt();
        zdo.m_position = new Vector3(message.ReadSingle(), message.ReadSingle(), message.ReadSingle());
        for (int count = message.ReadInt(); count > 0; count--)
        {
            zdo.m_strings[message.ReadString()] = message.ReadString();
        }

        if (!known)
        {
            ZNetScene.instance.CreateObject(zdo);
        }
    }
}
