namespace BeldaNor;

/// <summary>数据块与登录应答共用的密钥和异或。</summary>
internal static class CryptoUtil
{
    /// <summary>The ASCII bytes of the upper-case MD5 hex of GBK "sky,total,origLen".</summary>
    public static byte[] WdzBlockKey(string sky, int total, int origLen) =>
        System.Text.Encoding.ASCII.GetBytes(VbMd5.HashHexUpper(Gbk.Enc.GetBytes(sky + "," + total + "," + origLen)));

    public static void XorInPlace(byte[] data, byte[] key)
    {
        for (var i = 0; i < data.Length; i++)
            data[i] ^= key[i % key.Length];
    }
}
