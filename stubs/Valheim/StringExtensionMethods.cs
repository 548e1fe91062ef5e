// Stand-in for the game: the stable string hash that names prefabs, items and ZDO keys.
public static class StringExtensionMethods
{
    /// <summary>
    /// The same 32-bit value on every run and every peer, unlike string.GetHashCode.
    /// </summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash1 = 5381;
            int hash2 = hash1;
            for (int i = 0; i < str.Length; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                if (i == str.Length - 1)
                {
                    break;
                }

                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }

            return hash1 + hash2 * 1566083941;
        }
    }
}
