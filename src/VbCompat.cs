/*
 * Static helpers reproducing VB runtime behaviour. They cover Unix-second conversion,
 * string-to-boolean parsing, Like wildcard matching by translation to an anchored regex, number
 * and date picture formatting, path tidying, setting access forwarded to AppPaths, and parsing of
 * comma-separated Tag=value commands. VbMd5 computes an MD5-style digest: Pad extends the input to
 * whole 64-byte blocks, and HashHexUpper runs four 16-step rounds per block through FF, GG, HH and
 * II with Rot. ToHex then turns the four state words into one uppercase hex string. None of the
 * helpers keep mutable state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldaNor;

/// <summary>
/// 复现 VB 自带函数行为（日期、Like 匹配、格式化、设置读写）。
/// </summary>
internal static class VbCompat
{
    /// <summary>
    /// Unspecified kind means subtraction in ToTimeT ignores time zones, treating wall-clock time
    /// as if it were UTC.
    /// </summary>
    public static readonly DateTime Epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);

    /// <summary>
    /// Floors rather than truncates, so times before the epoch round down. Example: 1969-12-31
    /// 23:59:59.5 is -0.5 seconds and gives -1, and 1970-01-01 00:00:01.5 gives 1.
    /// </summary>
    public static int ToTimeT(DateTime dt) => (int)Math.Floor((dt - Epoch).TotalSeconds);

    public static DateTime FromTimeT(int timeT) => Epoch.AddSeconds(timeT);

    /// <summary>
    /// Blank input is false. "True", "1" and "-1" are true, "False" and "0" are false, and any
    /// other integer is true when nonzero. Example: "2" is true; "yes" fails to parse and is false.
    /// </summary>
    public static bool CBool(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return false;
        s = s.Trim();
        if (s.Equals("True", StringComparison.OrdinalIgnoreCase) || s == "-1" || s == "1") return true;
        if (s.Equals("False", StringComparison.OrdinalIgnoreCase) || s == "0") return false;
        return int.TryParse(s, out var n) && n != 0;
    }

    /// <summary>
    /// The lone "*" short-circuits before regex work and matches even null text. An empty pattern
    /// matches only null or empty text, and null text is otherwise treated as "".
    /// </summary>
    public static bool Like(string text, string pattern)
    {
        if (pattern == "*") return true;
        if (string.IsNullOrEmpty(pattern)) return string.IsNullOrEmpty(text);
        var re = LikeToRegex(pattern);
        return Regex.IsMatch(text ?? "", re, RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// Unlike Like, an empty pattern list matches nothing. Empty segments are skipped. Example:
    /// "600519" against "000*;600*" fails the first part and matches the second.
    /// </summary>
    public static bool MatchAnyLike(string text, string patterns)
    {
        if (string.IsNullOrEmpty(patterns)) return false;
        if (!patterns.Contains(';')) return Like(text, patterns);
        foreach (var part in patterns.Split(';'))
            if (part.Length > 0 && Like(text, part)) return true;
        return false;
    }

    /// <summary>
    /// Builds an anchored regex. "*" becomes ".*", "?" becomes ".", "#" becomes a digit class, and
    /// other characters are escaped. Example: "SH#*" becomes "^SH[0-9].*$".
    /// </summary>
    private static string LikeToRegex(string pattern)
    {
        var sb = new StringBuilder("^");
        for (var i = 0; i < pattern.Length; i++)
        {
            var c = pattern[i];
            switch (c)
            {
                case '*':
                    sb.Append(".*");
                    break;
                case '?':
                    sb.Append('.');
                    break;
                case '#':
                    sb.Append("[0-9]");
                    break;
                // An unclosed bracket is matched as a literal "[". Otherwise the whole bracket set
                // is emitted as one character class and i jumps to the closing bracket, so its
                // contents are not processed again.
                case '[':
                    var close = pattern.IndexOf(']', i + 1);
                    if (close < 0)
                    {
                        sb.Append("\\[");
                        break;
                    }

                    var set = pattern.Substring(i + 1, close - i - 1);
                    // A leading "!" negates the set; its remaining characters are escaped, while a
                    // plain set is copied unchanged so ranges like "a-z" keep working.
                    if (set.StartsWith('!'))
                        sb.Append("[^").Append(Regex.Escape(set[1..])).Append(']');
                    else
                        sb.Append('[').Append(set).Append(']');
                    i = close;
                    break;
                default:
                    sb.Append(Regex.Escape(c.ToString()));
                    break;
            }
        }

        sb.Append('$');
        return sb.ToString();
    }

    /// <summary>
    /// Uses .NET custom numeric format strings with invariant culture. A picture that makes
    /// ToString throw falls back to the plain invariant number instead of failing the caller.
    /// </summary>
    public static string VbFormatNumber(double value, string picture)
    {
        if (string.IsNullOrEmpty(picture)) return value.ToString(CultureInfo.InvariantCulture);
        try
        {
            return value.ToString(picture, CultureInfo.InvariantCulture);
        }
        catch
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Walks the picture in runs of the same letter, compared case-insensitively, and maps each run
    /// to a date part. Any other run is copied literally. Example: "yyyy-mm-dd hh:mm" yields year,
    /// month, day, then hour and minute.
    /// </summary>
    public static string VbFormatDate(DateTime dt, string picture)
    {
        if (string.IsNullOrEmpty(picture))
            return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        var sb = new StringBuilder();
        for (var i = 0; i < picture.Length;)
        {
            var ch = char.ToUpperInvariant(picture[i]);
            var run = 1;
            while (i + run < picture.Length && char.ToUpperInvariant(picture[i + run]) == ch) run++;
            switch (ch)
            {
                case 'Y':
                    // Four or more Y's give a four-digit year; one to three give two digits.
                    sb.Append(run >= 4 ? dt.ToString("yyyy") : dt.ToString("yy"));
                    break;
                case 'D':
                    sb.Append(run >= 2 ? dt.ToString("dd") : dt.Day.ToString(CultureInfo.InvariantCulture));
                    break;
                case 'H':
                    sb.Append(run >= 2 ? dt.ToString("HH") : dt.Hour.ToString(CultureInfo.InvariantCulture));
                    break;
                case 'S':
                    sb.Append(run >= 2 ? dt.ToString("ss") : dt.Second.ToString(CultureInfo.InvariantCulture));
                    break;
                // "M" means minute only if an H comes before it, directly or across spaces and
                // colons. Example: in "hh:mm" the scan passes ":" and finds "h", so it is minutes.
                // In "yyyy-mm" the "-" stops the scan, so it is the month.
                case 'M':
                    var isMinute = i > 0 && char.ToUpperInvariant(picture[i - 1]) == 'H';
                    if (!isMinute)
                    {
                        for (var j = i - 1; j >= 0; j--)
                        {
                            var prev = char.ToUpperInvariant(picture[j]);
                            if (prev == 'H') { isMinute = true; break; }
                            if (prev != ' ' && prev != ':') break;
                        }
                    }

                    if (isMinute)
                        sb.Append(run >= 2 ? dt.ToString("mm") : dt.Minute.ToString(CultureInfo.InvariantCulture));
                    else
                        sb.Append(run >= 2 ? dt.ToString("MM") : dt.Month.ToString(CultureInfo.InvariantCulture));
                    break;
                default:
                    sb.Append(picture.AsSpan(i, run));
                    break;
            }

            // The cursor advances by the whole run, so each run is emitted once.
            i += run;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Converts forward slashes and guarantees one trailing backslash; null or empty comes back
    /// unchanged. Example: "C:/data" becomes "C:\data\".
    /// </summary>
    public static string NormalizeDir(string path)
    {
        if (string.IsNullOrEmpty(path)) return path;
        path = path.Replace('/', '\\');
        if (!path.EndsWith('\\')) path += '\\';
        return path;
    }

    /// <summary>
    /// Returns the part up to and including the last backslash, or "" when there is none. Forward
    /// slashes are not recognized, so "a/b.txt" gives "".
    /// </summary>
    public static string FileDir(string file)
    {
        var slash = file.LastIndexOf('\\');
        return slash < 0 ? "" : file.Substring(0, slash + 1);
    }

    /// <summary>
    /// Both setting helpers forward to AppPaths, so UserStore's legacy read goes through the same
    /// storage.
    /// </summary>
    public static string GetSetting(string name, string def) =>
        AppPaths.GetSetting(name, def);

    public static void SaveSetting(string name, string value) =>
        AppPaths.SaveSetting(name, value);

    /// <summary>
    /// Joins the arguments with single spaces, so the original quoting is not kept: one argument "a
    /// b" and two arguments "a" and "b" give the same string.
    /// </summary>
    public static string GetVbCommand()
    {
        // Command$ 从第 2 个命令行参数起
        var args = Environment.GetCommandLineArgs();
        if (args.Length < 2) return "";
        return string.Join(" ", args.Skip(1));
    }

    /// <summary>
    /// This overload supplies a case-insensitive dictionary, so "Src" and "SRC" refer to the same
    /// key.
    /// </summary>
    public static Dictionary<string, string> ParseCommand(string raw)
    {
        var dest = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        ParseCommand(raw, dest);
        return dest;
    }

    /// <summary>
    /// 按逗号分隔解析 Tag1=v1,Tag2=v2，写入 <paramref name="dest"/>。
    /// </summary>
    public static void ParseCommand(string raw, Dictionary<string, string> dest)
    {
        if (string.IsNullOrWhiteSpace(raw)) return;
        // Line breaks of any style are treated like commas, so multi-line input parses the same as
        // one line.
        raw = raw.Replace("\r\n", ",").Replace("\r", ",").Replace("\n", ",");
        foreach (var part in raw.Split(','))
        {
            var kv = part.Trim();
            if (kv.Length == 0) continue;
            var eq = kv.IndexOf('=');
            // An entry with no "=" or a leading "=" is stored whole as a key with an empty value.
            // Otherwise only the first "=" splits, and later duplicates overwrite earlier ones.
            // Example: "A=1, K=a=b ,C" gives A:"1", K:"a=b", C:"".
            if (eq <= 0) { dest[kv] = ""; continue; }
            dest[kv[..eq].Trim()] = kv[(eq + 1)..].Trim();
        }
    }

    /// <summary>
    /// With CurrentCulture, the "/" in the format becomes the culture's date separator, so the
    /// output differs between locales.
    /// </summary>
    public static string VbShortDate() => DateTime.Now.ToString("yyyy/M/d", CultureInfo.CurrentCulture);
}

/// <summary>MD5 风格校验（输出大写十六进制）。</summary>
internal static class VbMd5
{
    /// <summary>
    /// Each 64-byte block is read as sixteen 32-bit words. The four state words are saved before
    /// the 64 steps and added back afterwards, chaining the blocks. Uint arithmetic wraps modulo
    /// 2^32. The result is always 32 uppercase hex characters.
    /// </summary>
    public static string HashHexUpper(byte[] input)
    {
        uint a = 0x67452301, b = 0xEFCDAB89, c = 0x98BADCFE, d = 0x10325476;
        var msg = Pad(input);
        for (var offset = 0; offset < msg.Length; offset += 64)
        {
            var x = new uint[16];
            for (var j = 0; j < 16; j++)
                x[j] = BitConverter.ToUInt32(msg, offset + j * 4);

            var aa = a;
            var bb = b;
            var cc = c;
            var dd = d;
            FF(ref a, b, c, d, x[0], 7, 0xD76AA478);
            FF(ref d, a, b, c, x[1], 12, 0xE8C7B756);
            FF(ref c, d, a, b, x[2], 17, 0x242070DB);
            FF(ref b, c, d, a, x[3], 22, 0xC1BDCEEE);
            FF(ref a, b, c, d, x[4], 7, 0xF57C0FAF);
            FF(ref d, a, b, c, x[5], 12, 0x4787C62A);
            FF(ref c, d, a, b, x[6], 17, 0xA8304613);
            FF(ref b, c, d, a, x[7], 22, 0xFD469501);
            FF(ref a, b, c, d, x[8], 7, 0x698098D8);
            FF(ref d, a, b, c, x[9], 12, 0x8B44F7AF);
            FF(ref c, d, a, b, x[10], 17, 0xFFFF5BB1);
            FF(ref b, c, d, a, x[11], 22, 0x895CD7BE);
            FF(ref a, b, c, d, x[12], 7, 0x6B901122);
            FF(ref d, a, b, c, x[13], 12, 0xFD987193);
            FF(ref c, d, a, b, x[14], 17, 0xA679438E);
            FF(ref b, c, d, a, x[15], 22, 0x49B40821);
            GG(ref a, b, c, d, x[1], 5, 0xF61E2562);
            GG(ref d, a, b, c, x[6], 9, 0xC040B340);
            GG(ref c, d, a, b, x[11], 14, 0x265E5A51);
            GG(ref b, c, d, a, x[0], 20, 0xE9B6C7AA);
            GG(ref a, b, c, d, x[5], 5, 0xD62F105D);
            GG(ref d, a, b, c, x[10], 9, 0x02441453);
            GG(ref c, d, a, b, x[15], 14, 0xD8A1E681);
            GG(ref b, c, d, a, x[4], 20, 0xE7D3FBC8);
            GG(ref a, b, c, d, x[9], 5, 0x21E1CDE6);
            GG(ref d, a, b, c, x[14], 9, 0xC33707D6);
            GG(ref c, d, a, b, x[3], 14, 0xF4D50D87);
            GG(ref b, c, d, a, x[8], 20, 0x455A14ED);
            GG(ref a, b, c, d, x[13], 5, 0xA9E3E905);
            GG(ref d, a, b, c, x[2], 9, 0xFCEFA3F8);
            GG(ref c, d, a, b, x[7], 14, 0x676F02D9);
            GG(ref b, c, d, a, x[12], 20, 0x8D2A4C8A);
            HH(ref a, b, c, d, x[5], 4, 0xFFFA3942);
            HH(ref d, a, b, c, x[8], 11, 0x8771F681);
            HH(ref c, d, a, b, x[11], 16, 0x6D9D6122);
            HH(ref b, c, d, a, x[14], 23, 0xFDE5380C);
            HH(ref a, b, c, d, x[1], 4, 0xA4BEEA44);
            HH(ref d, a, b, c, x[4], 11, 0x4BDECFA9);
            HH(ref c, d, a, b, x[7], 16, 0xF6BB4B60);
            HH(ref b, c, d, a, x[10], 23, 0xBEBFBC70);
            HH(ref a, b, c, d, x[13], 4, 0x289B7EC6);
            HH(ref d, a, b, c, x[0], 11, 0xEAA127FA);
            HH(ref c, d, a, b, x[3], 16, 0xD4EF3085);
            HH(ref b, c, d, a, x[6], 23, 0x04881D05);
            HH(ref a, b, c, d, x[9], 4, 0xD9D4D039);
            HH(ref d, a, b, c, x[12], 11, 0xE6DB99E5);
            HH(ref c, d, a, b, x[15], 16, 0x1FA27CF8);
            HH(ref b, c, d, a, x[2], 23, 0xC4AC5665);
            II(ref a, b, c, d, x[0], 6, 0xF4292244);
            II(ref d, a, b, c, x[7], 10, 0x432AFF97);
            II(ref c, d, a, b, x[14], 15, 0xAB9423A7);
            II(ref b, c, d, a, x[5], 21, 0xFC93A039);
            II(ref a, b, c, d, x[12], 6, 0x655B59C3);
            II(ref d, a, b, c, x[3], 10, 0x8F0CCC92);
            II(ref c, d, a, b, x[10], 15, 0xFFEFF47D);
            II(ref b, c, d, a, x[1], 21, 0x85845DD1);
            II(ref a, b, c, d, x[8], 6, 0x6FA87E4F);
            II(ref d, a, b, c, x[15], 10, 0xFE2CE6E0);
            II(ref c, d, a, b, x[6], 15, 0xA3014314);
            II(ref b, c, d, a, x[13], 21, 0x4E0811A1);
            II(ref a, b, c, d, x[4], 6, 0xF7537E82);
            II(ref d, a, b, c, x[11], 10, 0xBD3AF235);
            II(ref c, d, a, b, x[2], 15, 0x2AD7D2BB);
            II(ref b, c, d, a, x[9], 21, 0xEB86D391);
            a += aa;
            b += bb;
            c += cc;
            d += dd;
        }

        return ToHex(a) + ToHex(b) + ToHex(c) + ToHex(d);
    }

    /// <summary>
    /// Pads so the length before the final 8 bytes is 56 modulo 64. The first padding byte is 0x80,
    /// and the bit length goes last. Example: 3 bytes gives pad 53 and 64 bytes; 56 bytes gives pad
    /// 64 and 128 bytes; 0 bytes gives 64. Pad is never zero, so buf[len] is always inside the
    /// padding.
    /// </summary>
    private static byte[] Pad(byte[] input)
    {
        var len = input.Length;
        var mod = len % 64;
        var pad = mod < 56 ? 56 - mod : 120 - mod;
        var buf = new byte[len + pad + 8];
        Buffer.BlockCopy(input, 0, buf, 0, len);
        buf[len] = 0x80;
        Buffer.BlockCopy(BitConverter.GetBytes((ulong)len * 8UL), 0, buf, buf.Length - 8, 8);
        return buf;
    }

    /// <summary>
    /// The mixing function takes bits of c where b is set and bits of d where b is clear. The
    /// result is rotated and then b is added.
    /// </summary>
    private static void FF(ref uint a, uint b, uint c, uint d, uint x, int s, uint ac)
    {
        a = b + Rot(a + ((b & c) | (~b & d)) + x + ac, s);
    }

    /// <summary>
    /// The mixing function takes b where d is set and c where d is clear.
    /// </summary>
    private static void GG(ref uint a, uint b, uint c, uint d, uint x, int s, uint ac)
    {
        a = b + Rot(a + ((b & d) | (c & ~d)) + x + ac, s);
    }

    /// <summary>
    /// The mixing function is the bitwise parity of the three words.
    /// </summary>
    private static void HH(ref uint a, uint b, uint c, uint d, uint x, int s, uint ac)
    {
        a = b + Rot(a + (b ^ c ^ d) + x + ac, s);
    }

    /// <summary>
    /// The mixing function is c XOR (b OR NOT d).
    /// </summary>
    private static void II(ref uint a, uint b, uint c, uint d, uint x, int s, uint ac)
    {
        a = b + Rot(a + (c ^ (b | ~d)) + x + ac, s);
    }

    /// <summary>
    /// Left rotation. The shift counts used here are 4 to 23, so both shifts stay inside 1 to 31.
    /// </summary>
    private static uint Rot(uint v, int s) => (v << s) | (v >> (32 - s));

    /// <summary>
    /// Each word contributes eight hex characters in BitConverter's byte order, not as its numeric
    /// value written most-significant first.
    /// </summary>
    private static string ToHex(uint v) => Convert.ToHexString(BitConverter.GetBytes(v));
}
