// Stand-in for the game's network objects. A ZDO holds a character's shared values; one ZDO can be seen
// through several ZNetViews, one on each machine, and only one of them owns it.
using System.Collections.Generic;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo;
    public bool m_owner;

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_owner;
}

public class ZDO
{
    private readonly Dictionary<int, string> _strings = new Dictionary<int, string>();

    public bool GetString(int hash, out string value) => _strings.TryGetValue(hash, out value);
    public void Set(int hash, string value) => _strings[hash] = value;
}

public static class StringExtensionMethods
{
    // The same on every machine and run, unlike string.GetHashCode: FNV-1a over the characters.
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            var hash = (int)2166136261;
            foreach (var character in text) hash = (hash ^ character) * 16777619;
            return hash;
        }
    }
}
