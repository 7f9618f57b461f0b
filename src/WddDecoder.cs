using System.Runtime.InteropServices;

namespace BeldaNor;

/// <summary>
/// Expands one decoded archive chunk into a stream of 32-byte symbol headers and 32-byte bars,
/// closed by a -1 marker and 28 zero bytes.
/// </summary>
internal sealed class WddDecoder
{
    public int MinFlag { get; private set; }
    public int Unknown { get; private set; }
    public int Version { get; private set; }

    /// <summary>
    /// Divisors for packed prices; a header value of zero keeps these defaults, so a rate is never
    /// zero when it is divided by.
    /// </summary>
    private int _rate1 = 100, _rate2 = 1000, _rate3 = 10000;

    /// <summary>
    /// Only the first chunk carries the 36-byte header and gets the output preamble; later chunks
    /// start their records at offset 0 and reuse the rates already read.
    /// </summary>
    public byte[] Decode(byte[] src, bool first, int fileLen, Func<string, bool> wantSymbol)
    {
        var ms = new MemoryStream(Math.Max(src.Length * 2, 4096));
        if (first)
        {
            WriteInt(ms, 872159628);
            WriteInt(ms, 8575);
            WriteInt(ms, 0);
        }

        int i;
        if (first)
        {
            // A first chunk shorter than its header yields just the 12-byte preamble; a wrong
            // magic number yields an empty array.
            if (src.Length < 36) return ms.ToArray();
            if (BitConverter.ToInt32(src, 0) != -1315) return Array.Empty<byte>();
            Version = BitConverter.ToInt32(src, 4);
            Unknown = BitConverter.ToInt32(src, 32);
            MinFlag = BitConverter.ToInt32(src, 12);
            _rate1 = BitConverter.ToInt32(src, 20);
            _rate2 = BitConverter.ToInt32(src, 24);
            _rate3 = BitConverter.ToInt32(src, 28);
            if (_rate1 == 0) _rate1 = 100;
            if (_rate2 == 0) _rate2 = 1000;
            if (_rate3 == 0) _rate3 = 10000;
            // The preamble's second int is patched with the header value at offset 32, and MinFlag
            // is appended, so the header written out is 16 bytes.
            var head = ms.ToArray();
            BitConverter.GetBytes(Unknown).CopyTo(head, 4);
            ms.SetLength(0);
            ms.Write(head, 0, head.Length);
            WriteInt(ms, MinFlag);
            i = 36;
        }
        else i = 0;

        int date = 0;
        while (i + 32 <= src.Length)
        {
            // With version 256 and a file under 1,024,000 bytes, every symbol is kept and
            // wantSymbol is never called.
            if (!(Version == 256 && fileLen < 1024000))
            {
                var sym = ReadSymbol(src, i);
                if (!wantSymbol(sym))
                {
                    // A skipped record is 12 bytes of symbol, 16 more header bytes, a 4-byte
                    // length, then that many bar bytes.
                    i += 28;
                    if (i + 4 > src.Length) break;
                    var n0 = BitConverter.ToInt32(src, i);
                    i += 4 + n0;
                    continue;
                }
            }

            var hdr = new byte[32];
            BitConverter.GetBytes(-1).CopyTo(hdr, 0);
            Buffer.BlockCopy(src, i, hdr, 4, 12);
            i += 12;
            // The output header stores a fixed tag when the byte after the symbol is nonzero, and
            // 0 when it is zero.
            BitConverter.GetBytes(src[i] == 0 ? 0 : -1513895782).CopyTo(hdr, 16);
            Buffer.BlockCopy(src, i, hdr, 20, 12);
            i += 16;
            if (i + 4 > src.Length) break;
            var num = BitConverter.ToInt32(src, i);
            i += 4;
            // A record whose bar data runs past the end of the buffer stops decoding without
            // writing its header.
            if (i + num > src.Length) break;
            ms.Write(hdr, 0, 32);
            var j = i + num;
            while (i < j)
            {
                if (i >= src.Length) break;
                var flags = src[i++];
                var v = new DadBar();
                // A clear top bit means a full 4-byte date follows. A set bit means one byte of
                // minutes added to the previous date, so a byte of 5 adds 300 seconds.
                if ((flags & 0x80) == 0)
                {
                    if (i + 4 > j) break;
                    date = BitConverter.ToInt32(src, i);
                    i += 4;
                }
                else
                {
                    if (i >= j) break;
                    date += src[i] * 60;
                    i++;
                }
                v.Date = date;
                // Bits 0x60 pick plain floats or a rate. With rate 100 and a 16-bit low of 1234,
                // Low is 12.34, and an open offset of 6 makes Open 12.40.
                var k = flags & 0x60;
                int low = 0;
                if (k == 0)
                {
                    if (i + 16 > j) break;
                    v.Low = BitConverter.ToSingle(src, i);
                    i += 4;
                    v.Open = BitConverter.ToSingle(src, i);
                    i += 4;
                    v.High = BitConverter.ToSingle(src, i);
                    i += 4;
                    v.Close = BitConverter.ToSingle(src, i);
                    i += 4;
                }
                else
                {
                    int rate = k switch { 0x20 => _rate1, 0x40 => _rate2, _ => _rate3 };
                    if ((flags & 1) == 1)
                    {
                        if (i + 2 > j) break;
                        low = BitConverter.ToUInt16(src, i);
                        i += 2;
                        v.Low = low / (float)rate;
                    }
                    else
                    {
                        if (i + 4 > j) break;
                        v.Low = BitConverter.ToSingle(src, i);
                        i += 4;
                        // low is kept as an integer so the byte offsets and the packed money below
                        // are based on the same scale; it is rounded, as float error may leave it just
                        // below the integer.
                        low = (int)Math.Round(v.Low * rate);
                    }
                    if (i + 3 > j) break;
                    v.Open = (low + src[i]) / (float)rate; i++;
                    v.High = (low + src[i]) / (float)rate; i++;
                    v.Close = (low + src[i]) / (float)rate; i++;
                }

                // A value of 0x18 reads no volume bytes, so Volume stays at its default.
                switch (flags & 0x18)
                {
                    case 0:
                        // When the data runs short, the bar read so far is still written and the
                        // record ends at the next loop check.
                        if (i + 4 > j) goto next;
                        v.Volume = BitConverter.ToSingle(src, i);
                        i += 4;
                        break;
                    case 8:
                        if (i >= j) goto next;
                        v.Volume = src[i]; i++;
                        break;
                    case 16:
                        if (i + 2 > j) goto next;
                        v.Volume = src[i] + src[i + 1] * 256;
                        i += 2;
                        break;
                }

                if ((flags & 4) == 0)
                {
                    if (i + 4 > j) goto next;
                    v.Money = BitConverter.ToSingle(src, i);
                    i += 4;
                }
                else
                {
                    if (i + 2 > j) goto next;
                    var m = src[i] + src[i + 1] * 256;
                    i += 2;
                    // Packed money is the integer low times volume, plus a 16-bit remainder.
                    v.Money = low * v.Volume + m;
                }

                // If rate1 is 100, the packed open-interest flag means zero. Otherwise it means a
                // 16-bit value, which is skipped if fewer than 2 bytes are left.
                if (_rate1 == 100)
                {
                    if ((flags & 2) == 0)
                    {
                        if (i + 4 <= j) { v.OI = BitConverter.ToSingle(src, i); i += 4; }
                    }
                    else v.OI = 0;
                }
                else if ((flags & 2) == 0)
                {
                    if (i + 4 <= j) { v.OI = BitConverter.ToSingle(src, i); i += 4; }
                }
                else if (i + 2 <= j)
                {
                    var oi = src[i] + src[i + 1] * 256;
                    i += 2;
                    v.OI = oi;
                }

            next:
                WriteBar(ms, v);
            }
        }

        WriteInt(ms, -1);
        ms.Write(new byte[28], 0, 28);
        return ms.ToArray();
    }

    /// <summary>
    /// Returns an empty string when fewer than 12 bytes are left.
    /// </summary>
    private static string ReadSymbol(byte[] data, int i)
    {
        if (i + 12 > data.Length) return "";
        return SymbolUtil.Normalize(Gbk.FromBytes(data.AsSpan(i, 12)));
    }

    private static void WriteInt(MemoryStream ms, int v) => ms.Write(BitConverter.GetBytes(v));

    private static void WriteBar(MemoryStream ms, DadBar bar)
    {
        var buf = new byte[32];
        MemoryMarshal.Write(buf, in bar);
        ms.Write(buf, 0, buf.Length);
    }
}
