/*
 * Converts text to and from code page 936 bytes, fixed-width zero-padded fields and whole files,
 * and picks UTF-8 without a byte-order mark or that code page for text output.
 */
using System.Text;

namespace BeldaNor;

/// <summary>GBK（代码页 936）读写。</summary>
internal static class Gbk
{
    public static readonly Encoding Enc = CodePagesEncodingProvider.Instance.GetEncoding(936) ?? Encoding.GetEncoding(936);

    public static string FromBytes(ReadOnlySpan<byte> bytes) => Enc.GetString(bytes.ToArray());

    /// <summary>Fixed length: cut, or padded with zeros.</summary>
    public static byte[] ToBytes(string s, int len)
    {
        var buf = new byte[len];
        var b = Enc.GetBytes(s ?? "");
        // A string longer than len bytes is cut there, possibly inside a two-byte character; a
        // null string gives all zeros.
        Buffer.BlockCopy(b, 0, buf, 0, Math.Min(len, b.Length));
        return buf;
    }

    public static string ReadFile(string path) => File.ReadAllText(path, Enc);
}

/// <summary>文本输出编码：UTF-8（无 BOM）或 GBK。</summary>
internal static class TextEnc
{
    public static readonly Encoding Utf8 = new UTF8Encoding(false);

    public static Encoding Output(bool utf8) => utf8 ? Utf8 : Gbk.Enc;
}
