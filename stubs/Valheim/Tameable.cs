// Stand-in for the game: Tameable, the tame side of a creature and its name.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Tameable : MonoBehaviour
{
    private Character m_character;
    private ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverName()
    {
        return GetName();
    }

    /// <summary>
    /// The name given to the tamed creature, kept in its ZDO, else the creature's own name.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetName()
    {
        string tamedName = m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_tamedName, "") : "";
        return tamedName.Length > 0 ? tamedName : m_character.m_name;
    }
}
