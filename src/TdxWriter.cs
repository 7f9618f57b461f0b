using System.IO;
using System.Runtime.InteropServices;

namespace BeldaNor;

/// <summary>
/// Appends 32-byte minute records to vipdoc/&lt;market&gt;/&lt;kind&gt;/&lt;code&gt;.lc1 or .lc5,
/// depending on MinFlag.
/// </summary>
internal sealed class TdxWriter : IBarWriter
{
    private readonly ConvertOptions _opt;
    private readonly string _destDir;
    private readonly NamedMap _codeChange;
    private readonly List<VolRate> _vol;
    private readonly int _minFlag;
    private string _symbol = "";
    private float _rate = 100;
    private readonly List<TdxRec> _recs = new();
    private readonly NamedMap _time = new();

    public TdxWriter(ConvertOptions opt, string dest, NamedMap codeChange, List<VolRate> vol, int minFlag)
    {
        _opt = opt;
        _destDir = VbCompat.NormalizeDir(dest);
        _codeChange = codeChange;
        _vol = vol;
        _minFlag = minFlag;
    }

    public void OnSymbol(string symbol, string name)
    {
        FlushSymbol();
        _symbol = symbol;
        _recs.Clear();
        _time.Clear();
        // The volume multiplier is 100 unless the first matching pattern in the list sets another.
        _rate = 100;
        foreach (var vr in _vol)
            if (VbCompat.Like(symbol, vr.Code)) { _rate = vr.Rate; break; }
    }

    public void AddBars(IReadOnlyList<DadBar> bars)
    {
        foreach (var b0 in bars)
        {
            var b = b0;
            if (b.Date <= 0) continue;
            if (_opt.FilterVol && (b.Volume <= 0 || b.Money <= 0)) continue;
            if (_opt.TimeAdjSave) b.Date += _opt.TimeAdjSaveSecs;
            var dt = VbCompat.FromTimeT(b.Date);
            var rec = new TdxRec
            {
                Open = b.Open,
                High = b.High,
                Low = b.Low,
                Close = b.Close,
                Amount = b.Money,
            };
            int mmdd = dt.Month * 100 + dt.Day;
            rec.Date = (short)mmdd;
            if (_opt.TdxNew)
            {
                // In the new date format, year offset times 2048 plus MMDD is packed into a short,
                // wrapping into the negative range. For 2010-03-15 that gives 6*2048+315 = 12603.
                int nd = (dt.Year - 2004) * 2048 + mmdd;
                if (nd >= 32768) nd -= 65536;
                rec.Date = (short)nd;
            }
            rec.Time = (short)(dt.Hour * 60 + dt.Minute);
            var volume = b.Volume * _rate;
            // A scaled volume too large for an int is stored as 0.
            rec.Volume = volume > int.MaxValue ? 0 : (int)volume;

            var keyStr = b.Date.ToString();
            var exist = _time.Get(keyStr);
            if (exist.Length > 0) _recs[int.Parse(exist)] = rec;
            else
            {
                _time.Add(keyStr, _recs.Count.ToString());
                _recs.Add(rec);
            }
        }
    }

    public void Flush() => FlushSymbol();

    private void FlushSymbol()
    {
        if (_symbol.Length == 0 || _recs.Count == 0) return;
        var symbols = new List<string> { _symbol };
        if (_opt.ChangeCode)
        {
            var cc = _codeChange.Get(_symbol);
            if (cc.Length > 0) symbols = cc.Split(',').ToList();
        }

        // All records are serialized once and written to every alias.
        var bytes = MemoryMarshal.AsBytes(CollectionsMarshal.AsSpan(_recs)).ToArray();
        foreach (var sym0 in symbols)
        {
            if (string.IsNullOrEmpty(sym0)) continue;
            var sym = sym0.Length < _symbol.Length ? sym0 + _symbol[sym0.Length..] : sym0;
            // The market folder is the lowercased first two characters, or "sh" when the code is
            // shorter than two characters.
            var mkt = sym.Length >= 2 ? sym[..2].ToLowerInvariant() : "sh";
            var kind = _minFlag == 2 ? "minline" : "fzline";
            var ext = _minFlag == 2 ? ".lc1" : ".lc5";
            var path = Path.Combine(_destDir, "vipdoc", mkt, kind, sym + ext);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            using var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            fs.Seek(0, SeekOrigin.End);
            fs.Write(bytes, 0, bytes.Length);
            var sz = fs.Length;
            // With Tdx25 on, only the newest 921600 bytes, which is 28800 records, are kept.
            // The stream is closed before the file is rewritten.
            if (_opt.Tdx25 && sz > 921600)
            {
                fs.Seek(sz - 921600, SeekOrigin.Begin);
                var keep = new byte[921600];
                fs.ReadExactly(keep);
                fs.Dispose();
                File.WriteAllBytes(path, keep);
            }
        }
    }

    /// <summary>
    /// Pack 1 gives exactly 32 bytes per record, matching the file format. Reserved is never
    /// assigned, so it stays 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct TdxRec
    {
        public short Date;
        public short Time;
        public float Open;
        public float High;
        public float Low;
        public float Close;
        public float Amount;
        public int Volume;
        public int Reserved;
    }
}
