// Stand-in for the game: ZDO, the networked data of one object, and ZDOVars, its well-known keys.
using System.Collections.Generic;
using UnityEngine;

public class ZDO
{
    public long m_uid;
    public long m_owner;
    public int m_prefab;
    public Vector3 m_position;
    public Dictionary<string, string> m_strings = new Dictionary<string, string>();

    /// <summary>
    /// Grows with every change, so a peer can tell which ZDOs it must send again.
    /// </summary>
    public int m_revision;

    public string GetString(string key, string defaultValue)
    {
        return m_strings.TryGetValue(key, out string value) ? value : defaultValue;
    }

    public void Set(string key, string value)
    {
        m_strings[key] = value;
        m_revision++;
    }
}

public static class ZDOVars
{
    public static readonly string s_tamedName = "TamedName";
}
