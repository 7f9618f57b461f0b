/*
 * Decompresses data that has an 8-byte header followed by a compressed body. The header's second
 * four bytes give the expected length. Zlib-wrapped data is tried first, then raw deflate, and
 * null means both failed.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace BeldaNor;

/// <summary>
/// 兼容 VB 程序使用的 ZLibWrapper 解压（8 字节帧头，偏移 4 处为原始长度，其后为 zlib 负载）。
/// .NET System.IO.Compression.ZLibStream = zlib; DeflateStream = raw。
/// </summary>
static class ZlibUtil
{
    public static byte[]? Uncompress(byte[] src, int origLen)
    {
        // Rejects lengths of zero or less, or above 2,048,000,000. Otherwise origLen is only the
        // initial buffer capacity, and the output length is never compared with it.
        if (origLen <= 0 || origLen > 2_048_000_000) return null;
        try
        {
            using var ms = new MemoryStream(src, writable: false);
            using var z = new ZLibStream(ms, CompressionMode.Decompress);
            using var outMs = new MemoryStream(origLen);
            z.CopyTo(outMs);
            return outMs.ToArray();
        }
        catch
        {
            // 某些样本可能是 deflate raw
            return TryUncompressLoose(src, origLen);
        }
    }

    private static byte[]? TryUncompressLoose(byte[] src, int origLen)
    {
        try
        {
            using var ms = new MemoryStream(src, writable: false);
            using var z = new DeflateStream(ms, CompressionMode.Decompress);
            using var outMs = new MemoryStream(origLen);
            z.CopyTo(outMs);
            return outMs.ToArray();
        }
        catch { return null; }
    }

    /// <summary>
    /// 前 8 字节为帧头（偏移 4 处为原始长度），后面为 zlib。
    /// </summary>
    public static byte[]? UncompressFramed(byte[] framed)
    {
        // At least one byte must follow the 8-byte header. The header's first four bytes are never
        // read.
        if (framed.Length < 9) return null;
        var origLen = BitConverter.ToInt32(framed, 4);
        var body = new byte[framed.Length - 8];
        Buffer.BlockCopy(framed, 8, body, 0, body.Length);
        return Uncompress(body, origLen);
    }
}
