/*
 * Holds two small string stores. NamedMap maps names to data with ordinal, case-sensitive keys.
 * ServerSession keeps the fields of a registration reply, and its Get first looks in the Para
 * dictionary and then falls back to scanning DecryptedPlain; GetInt reads through Get, so it uses
 * both paths.
 */
using System.Collections.Generic;

namespace BeldaNor
{
    /// <summary>命名内存只读引用表（块名 + 数据），列出字典用。</summary>
    internal sealed class NamedMap
    {
        private readonly Dictionary<string, string> _map = new(System.StringComparer.Ordinal);

        public int Count => _map.Count;
        public void Clear() => _map.Clear();
        /// <summary>
        /// Adding a name that already exists replaces its data rather than throwing.
        /// </summary>
        public void Add(string name, string data) => _map[name] = data;
        /// <summary>
        /// A missing name yields an empty string, never null.
        /// </summary>
        public string Get(string name) => _map.TryGetValue(name, out string? v) ? v : "";
        public IEnumerable<string> Keys => _map.Keys;
    }

    /// <summary>账号注册响应的解密字段。</summary>
    internal sealed class ServerSession
    {
        public bool Ok;
        public string Message = "";
        public readonly Dictionary<string, string> Para = new(System.StringComparer.OrdinalIgnoreCase);
        public string Get(string name)
        {
            // A Para entry is used only when its value is non-empty; an empty entry drops through
            // to the text scan.
            if (Para.TryGetValue(name, out string? v) && v.Length > 0) return v;
            if (string.IsNullOrEmpty(DecryptedPlain) || string.IsNullOrEmpty(name)) return v ?? "";
            // Commas become tabs and a final tab is appended, so every item ends at a tab.
            string clean = DecryptedPlain.Replace(",", "\t");
            if (!clean.EndsWith("\t")) clean += "\t";
            // For "a=1,bb=2" and name "bb", the match is at 4, the next tab is at 8, the item is
            // "bb=2", and "2" is returned.
            int p = clean.IndexOf(name + "=", System.StringComparison.OrdinalIgnoreCase);
            if (p < 0) p = clean.IndexOf(name, System.StringComparison.OrdinalIgnoreCase);
            if (p < 0) return "";
            int e = clean.IndexOf('\t', p);
            if (e < 0) e = clean.Length;
            string item = clean[p..e];
            string key = name + "=";
            return item.StartsWith(key, System.StringComparison.OrdinalIgnoreCase)
                ? item[key.Length..]
                : item.Replace(key, "", System.StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Text that int.TryParse rejects, including an empty result, gives def.
        /// </summary>
        public int GetInt(string name, int def = 0) => int.TryParse(Get(name), out int v) ? v : def;
        public int RecLen;
        public byte[] RawBody = System.Array.Empty<byte>(); // 服务器的原始应答
        public int MinLen = 16;
        public int PowerLen = 20;
        public string InsertStr = "";
        public string UserInfo = "";
        public string Expired = "";
        public string MKey = "";
        public string LoginKey = "";
        public string DecryptedPlain = "";
    }
}
