using System.IO.Compression;
using System.Text;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeldaNor.Tests;

/// <summary>Builds small .wdz files by the format's rules, and sessions with the rights a test sets.</summary>
internal static class TestData
{
    public const string Sky = "TESTSKY";

    static TestData() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    /// <summary>Seconds since 1970 of a local time taken as UTC.</summary>
    public static int T(int y, int mo, int d, int h = 0, int mi = 0) => VbCompat.ToTimeT(new DateTime(y, mo, d, h, mi, 0));

    public static DadBar Bar(int date, float o, float h, float l, float c, float v = 100, float m = 1000, float oi = 0) =>
        new() { Date = date, Open = o, High = h, Low = l, Close = c, Volume = v, Money = m, OI = oi };

    /// <summary>One WDD chunk: 36-byte header on the first, then per symbol its record of full-width bars.</summary>
    public static byte[] Chunk(bool first, int minFlag, params (string sym, string name, DadBar[] bars)[] symbols)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        if (first)
        {
            w.Write(-1315); w.Write(0); w.Write(0); w.Write(minFlag);
            w.Write(0); w.Write(100); w.Write(1000); w.Write(10000); w.Write(7);
        }
        foreach (var (sym, name, bars) in symbols)
        {
            w.Write(Gbk.ToBytes(sym, 12));
            w.Write(Gbk.ToBytes(name, 12));
            w.Write(0);
            w.Write(bars.Length * 33);
            foreach (var b in bars)
            {
                w.Write((byte)0);
                w.Write(b.Date); w.Write(b.Low); w.Write(b.Open); w.Write(b.High); w.Write(b.Close);
                w.Write(b.Volume); w.Write(b.Money); w.Write(b.OI);
            }
        }
        return ms.ToArray();
    }

    public static byte[] Zlib(byte[] data)
    {
        var ms = new MemoryStream();
        ms.WriteByte(0x78); ms.WriteByte(0x9C);
        using (var z = new DeflateStream(ms, CompressionMode.Compress, true)) z.Write(data, 0, data.Length);
        uint a = 1, b = 0;
        foreach (var x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
        var sum = (b << 16) | a;
        ms.Write([(byte)(sum >> 24), (byte)(sum >> 16), (byte)(sum >> 8), (byte)sum], 0, 4);
        return ms.ToArray();
    }

    /// <summary>A .wdz file: per chunk [len][origLen][payload], the payload zlib XOR the block key; the tail is the block count.</summary>
    public static byte[] Wdz(string sky, params byte[][] chunks)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        foreach (var c in chunks)
        {
            var p = Zlib(c);
            CryptoUtil.XorInPlace(p, CryptoUtil.WdzBlockKey(sky, p.Length + 4, c.Length));
            w.Write(p.Length + 4); w.Write(c.Length); w.Write(p);
        }
        w.Write(chunks.Length);
        return ms.ToArray();
    }

    /// <summary>Writes a one-chunk .wdz with the given symbols and returns its path.</summary>
    public static string WriteWdz(string dir, string file, int minFlag, params (string sym, string name, DadBar[] bars)[] symbols)
    {
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, file);
        File.WriteAllBytes(path, Wdz(Sky, Chunk(true, minFlag, symbols)));
        return path;
    }

    /// <summary>A logged-in session with edition bits <paramref name="stt"/>, built by the test itself.</summary>
    public static ServerSession Session(int stt, string more = "") => new()
    {
        Ok = true,
        Expired = "20991231",
        DecryptedPlain = "sky=" + Sky + ",stt=" + stt + ",scs=*,sdd1=19900101,sdy=20991231,exp=20991231" + more
    };

    public static string TempDir()
    {
        var d = Path.Combine(Path.GetTempPath(), "beldaNorTest", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }
}
