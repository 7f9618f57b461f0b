/*
 * Gives the net48 build the members the rest of the program calls. It adds a placeholder DPI enum,
 * a zlib reader, a no-op Application.SetHighDpiMode, a MemoryMarshal.Write that takes an in
 * argument, and a string Replace with a StringComparison.
 */
using System.Runtime.CompilerServices;

// What net48 lacks and Polyfill does not give.
namespace System.Windows.Forms
{
    internal enum HighDpiMode { DpiUnaware }
}

namespace System.IO.Compression
{
    /// <summary>Reads a zlib stream: its 2-byte header, then raw deflate (the checksum is not read).</summary>
    internal sealed class ZLibStream(Stream s, CompressionMode mode) : DeflateStream(SkipHeader(s), mode)
    {
        private static Stream SkipHeader(Stream s)
        {
            s.ReadByte();
            s.ReadByte();
            return s;
        }
    }
}

internal static class Compat
{
    extension(Application)
    {
        // Does nothing; it only lets the same startup call compile on net48.
        public static void SetHighDpiMode(HighDpiMode mode) { }
    }

    extension(System.Runtime.InteropServices.MemoryMarshal)
    {
        // Unsafe.AsRef turns the in reference into the ref that net48's MemoryMarshal.Write needs,
        // without copying the value.
        public static void Write<T>(Span<byte> dest, in T value) where T : struct =>
            System.Runtime.InteropServices.MemoryMarshal.Write(dest, ref Unsafe.AsRef(in value));
    }

    public static string Replace(this string s, string a, string b, StringComparison cmp)
    {
        var sb = new System.Text.StringBuilder();
        int p = 0, i;
        // Each match copies the text before it plus b, then resumes after the match; for example
        // "aXbxc" with "x"→"-" and OrdinalIgnoreCase gives "a-b-c".
        while ((i = s.IndexOf(a, p, cmp)) >= 0)
        {
            sb.Append(s, p, i - p).Append(b);
            p = i + a.Length;
        }
        return sb.Append(s, p, s.Length - p).ToString();
    }
}
