namespace BeldaNor;

internal static class WdzCrypto
{
    /// <summary>
    /// Returns null for a length of 0 or less or over about 2 GB. The key depends on the packed
    /// length plus 4 and on the original length. The input is cloned, so the caller's buffer is not
    /// changed.
    /// </summary>
    public static byte[]? DecryptAndUnzip(byte[] packed, int origLen, string sky)
    {
        if (origLen <= 0 || origLen > 2_048_000_000) return null;
        var work = (byte[])packed.Clone();
        var total = work.Length + 4;
        var key = CryptoUtil.WdzBlockKey(sky, total, origLen);
        CryptoUtil.XorInPlace(work, key);
        return ZlibUtil.Uncompress(work, origLen);
    }
}

internal readonly struct WdzBlock
{
    public readonly int NextPos;
    public readonly int OrigLen;
    public readonly byte[] Payload;

    public WdzBlock(int next, int orig, byte[] payload)
    {
        NextPos = next;
        OrigLen = orig;
        Payload = payload;
    }
}

internal static class WdzFile
{
    /// <summary>
    /// pos1 is 1-based. Each block is a 4-byte length, then a 4-byte original size, then length
    /// minus 4 payload bytes, so the next block is at pos1 + len + 4.
    /// </summary>
    public static WdzBlock GetBlock(byte[] file, int pos1)
    {
        var pos = pos1 - 1;
        if (pos < 0 || pos + 8 > file.Length)
            return new WdzBlock(pos1, 0, Array.Empty<byte>());
        var len = BitConverter.ToInt32(file, pos);
        var orig = BitConverter.ToInt32(file, pos + 4);
        var payLen = len - 4;
        // A block that is cut short still reports the next position and original size, but its
        // payload is empty.
        if (payLen < 0 || payLen > file.Length - pos - 8)
            return new WdzBlock(pos1 + len + 4, orig, Array.Empty<byte>());
        var p = new byte[payLen];
        Buffer.BlockCopy(file, pos + 8, p, 0, payLen);
        return new WdzBlock(pos1 + len + 4, orig, p);
    }

    public static int ReadTailInt(byte[] file)
    {
        if (file.Length < 4) return 0;
        return BitConverter.ToInt32(file, file.Length - 4);
    }
}
