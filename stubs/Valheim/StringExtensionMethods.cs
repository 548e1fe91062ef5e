// Stand-in for the game: the stable string hash that names prefabs, items and ZDO keys.
public static class StringExtensionMethods
{
    /// <summary>
    /// The same 32-bit value on every run and every peer, unlike string.GetHashCode (FNV-1a).
    /// </summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char character in str)
            {
                hash = (hash ^ character) * 16777619;
            }

            return (int)hash;
        }
    }
}
