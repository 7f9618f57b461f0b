/*
 * Converts bars into fixed 40-byte records and appends them to one .nmn file per symbol under
 * QLDATA/history. OnSymbol writes out the pending symbol before it resets, and Flush writes the
 * last one. AddBars converts each bar as it arrives. It encodes the shifted time in one of two
 * packed formats, scales prices by 1000 and divides money by 100. Records are matched on the
 * shifted timestamp, and a later record replaces an earlier one in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace BeldaNor;

/// <summary>
/// 将 DAT 5/1/minute 数据转换为钱龙 (Qianlong) 5分钟 .nmn 文件。
/// </summary>
sealed class QianlongWriter : IBarWriter
{
    private readonly ConvertOptions _opt;
    private readonly string _destDir;
    private readonly NamedMap _codeChange;
    private string _symbol = "";
    private readonly List<QlRec> _recs = new();
    private readonly NamedMap _time = new();

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct QlRec
    {
        public int Date, Open, High, Low, Close, Amount, Volume;
        public long Reserved1;
        public long Reserved2;
        public int Reserved3;
    }

    public QianlongWriter(ConvertOptions opt, string dest, NamedMap codeChange)
    {
        _opt = opt;
        _destDir = VbCompat.NormalizeDir(dest);
        _codeChange = codeChange;
    }

    public void OnSymbol(string symbol, string name)
    {
        FlushSymbol();
        _symbol = symbol;
        _recs.Clear();
        _time.Clear();
    }

    public void AddBars(IReadOnlyList<DadBar> bars)
    {
        foreach (var b in bars)
        {
            if (b.Date <= 0) continue;
            if (_opt.FilterVol && (b.Volume <= 0 || b.Money <= 0)) continue;
            var date = b.Date;
            if (_opt.TimeAdjSave) date += _opt.TimeAdjSaveSecs;
            var dt = VbCompat.FromTimeT(date);
            // Prices are stored in thousandths, truncated toward zero, so 10.5 becomes 10500.
            var rec = new QlRec
            {
                Open = (int)(b.Open * 1000f),
                High = (int)(b.High * 1000f),
                Low = (int)(b.Low * 1000f),
                Close = (int)(b.Close * 1000f)
            };
            var timeStr = dt.ToString("yyyyMMddHHmm");
            if (_opt.TdxNew)
            {
                // Packs year and month into the upper 16 bits and day, hour and minute into the
                // lower bits. For 2024-03-05 09:35 this gives (2024*16+3)*65536 + 5*2048 + 9*64 +
                // 35 = 2122525283. From year 2048 on, the first product no longer fits in an int.
                var v = dt.Year * 16 + dt.Month;
                v *= 65536;
                v += dt.Day * 2048 + dt.Hour * 64 + dt.Minute;
                rec.Date = v;
            }
            else
            {
                var year = (dt.Year - 1990).ToString();
                // Joins the year offset from 1990 with MMddHHmm, so 2024-03-05 09:35 becomes 34
                // followed by 03050935, which is 3403050935: past the int range, so its 32 bits are
                // stored as they are (an unsigned value).
                rec.Date = (int)long.Parse(year + timeStr[4..]);
            }
            var am = b.Money / 100f;
            // Amount is money in hundreds. A value above int.MaxValue is written as 0 instead of
            // being cast, and volume is handled the same way.
            rec.Amount = am > int.MaxValue ? 0 : (int)am;
            rec.Volume = b.Volume > int.MaxValue ? 0 : (int)b.Volume;

            // The key is the shifted time, so the duplicate check sees times as they will be
            // saved.
            var key = date.ToString();
            var cur = _time.Get(key);
            if (cur.Length > 0)
            {
                _recs[int.Parse(cur)] = rec;
            }
            else
            {
                _time.Add(key, _recs.Count.ToString());
                _recs.Add(rec);
            }
        }
    }

    public void Flush() => FlushSymbol();

    private void FlushSymbol()
    {
        if (_symbol.Length == 0 || _recs.Count == 0) return;

        // Each record takes a 40-byte slot. The newly allocated array supplies the zero fill.
        var bytes = new byte[_recs.Count * 40];
        for (var i = 0; i < _recs.Count; i++)
        {
            var r = _recs[i];
            var o = i * 40;
            BitConverter.GetBytes(r.Date).CopyTo(bytes, o);
            BitConverter.GetBytes(r.Open).CopyTo(bytes, o + 4);
            BitConverter.GetBytes(r.High).CopyTo(bytes, o + 8);
            BitConverter.GetBytes(r.Low).CopyTo(bytes, o + 12);
            BitConverter.GetBytes(r.Close).CopyTo(bytes, o + 16);
            BitConverter.GetBytes(r.Amount).CopyTo(bytes, o + 20);
            BitConverter.GetBytes(r.Volume).CopyTo(bytes, o + 24);
            // Reserved1..Reserved3 stay zero
        }

        // The first two letters of the symbol choose the market folder. Any other prefix leaves
        // the symbol unwritten, and its records are discarded at the next OnSymbol.
        var prefix = _symbol[..2].ToUpperInvariant();
        var sub = prefix switch
        {
            "SH" => "SHASE",
            "SZ" => "SZNSE",
            "HK" => "HKSE",
            _ => ""
        };
        if (sub.Length == 0) return;

        var dir = Path.Combine(_destDir, "QLDATA", "history", sub, "nmn");
        // The file name is the symbol without its prefix, so SH600000 goes to
        // QLDATA/history/SHASE/nmn/600000.nmn under the destination folder.
        var nm = _symbol[2..] + ".nmn";
        var path = Path.Combine(dir, nm);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Append mode places the records after any already in the file. No header is written, and
        // timestamps saved by earlier runs are not checked.
        using var fs = new FileStream(path, FileMode.Append, FileAccess.Write);
        fs.Write(bytes);
    }
}
