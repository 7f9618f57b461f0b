using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace BeldaNor;

/// <summary>
/// Converts the selected .wdz files into the format FormatIndex picks, applying the options in read
/// order. The window and the command mode share it.
/// </summary>
internal sealed class ConvertEngine
{
    public ConvertEngine(string appRoot) { AppRoot = appRoot; }

    public string AppRoot { get; }
    public readonly ConvertOptions Opt = new();
    public string Src = "";
    public string Dst = "";
    public string UserName = "";
    public string Password = "";
    public string Status = "";
    public string CommandCmd = "";
    public ServerSession? Server;
    public int FormatIndex;
    public int FormatIndexTxt;
    public readonly List<string> SelectedFiles = new();
    public readonly List<string> SrcHistory = new();
    public readonly List<string> DstHistory = new();
    /// <summary>Split rows of the last download, kept even when saving them failed.</summary>
    public string SplitsText = "";

    // Side files next to the program.
    public string MarketsPath => Path.Combine(AppRoot, "wsMarkets.txt");
    public string ExDefDir => Path.Combine(AppRoot, "exDef");
    public string CodesPath => Path.Combine(AppRoot, "wsCodes.txt");
    public string SplitsPath => Path.Combine(AppRoot, "wsSplits.txt");
    public string BlocksDir => Path.Combine(AppRoot, "Blocks");
    public string ErrDataPath => Path.Combine(AppRoot, "wsErrData.txt");
    public string ErrSplitsPath => Path.Combine(AppRoot, "wsErrSplits.txt");
    public string VolPath => Path.Combine(AppRoot, "wsVol.txt");

    private readonly MarketTimes _markets = new();
    private readonly NamedMap _codeChange = new();
    private readonly List<VolRate> _volRates = [];
    private readonly NamedMap _errData = new();
    private readonly NamedMap _errSplits = new();
    private Action<string> _note = _ => { };
    private volatile bool _abort;

    // State of one run.
    private int _stt, _minFlag, _unknown, _d0, _d1;
    private string _curSrc = "";
    private IBarWriter? _writer;
    private SplitAdjust? _split;
    private HashSet<string>? _mine;
    private MinAggregator _minAgg;
    private WeekMonthAggregator _wmAgg;

    private delegate bool FeedFn(ref DadBar b);

    /// <summary>The text definitions in exDef/, sorted by name; FormatIndexTxt n is the n-th (1-based).</summary>
    public List<string> ExDefFiles() => Directory.GetFiles(ExDefDir, "*.txt").OrderBy(f => f, StringComparer.Ordinal).ToList();

    /// <summary>Reads the market sessions, code table, volume table, data and split corrections.</summary>
    public void LoadSidecars()
    {
        _markets.Load(MarketsPath);
        _codeChange.Clear();
        foreach (var (k, v) in SideRows(CodesPath, 1)) _codeChange.Add(k, v);
        _volRates.Clear();
        foreach (var (k, v) in SideRows(VolPath, 1))
            _volRates.Add(new VolRate { Code = k, Rate = float.Parse(v, CultureInfo.InvariantCulture) });
        _errData.Clear();
        foreach (var (k, v) in SideRows(ErrDataPath, 2)) _errData.Add(k, v);
        _errSplits.Clear();
        foreach (var (k, v) in SideRows(ErrSplitsPath, 2)) _errSplits.Add(k, v);
    }

    /// <summary>Lines of a side file (GBK) that are not blank and do not start with #; none when it is missing.</summary>
    internal static IEnumerable<string> SideLines(string path) => File.Exists(path)
        ? Gbk.ReadFile(path).Split(["\r\n", "\n"], StringSplitOptions.None).Where(l => !string.IsNullOrWhiteSpace(l) && !l.StartsWith("#"))
        : [];

    /// <summary>Side lines as (first keyFields comma fields, the rest).</summary>
    private static IEnumerable<(string key, string val)> SideRows(string path, int keyFields) =>
        from l in SideLines(path)
        let f = l.Split([','], keyFields + 1)
        where f.Length > keyFields
        select (string.Join(",", f.Take(keyFields).Select(s => s.Trim())), f[keyFields].Trim());

    public void SetNote(Action<string> note) => _note = note;

    /// <summary>Asks a running ConvertSelected to stop; it ends with UiText.UserAbort.</summary>
    public void Abort() => _abort = true;

    public static List<string> ScanWdz(string path)
    {
        if (File.Exists(path)) return path.EndsWith(".wdz", StringComparison.OrdinalIgnoreCase) ? [path] : [];
        return Directory.Exists(path) ? Directory.GetFiles(path, "*.wdz").OrderBy(f => f, StringComparer.Ordinal).ToList() : [];
    }

    /// <summary>Converts SelectedFiles into Dst; returns UiText.ConvertDone, or the message that stopped it. A file the writer cannot save throws.</summary>
    public string ConvertSelected()
    {
        _abort = false;
        if (Server is not { Ok: true } || string.CompareOrdinal(Server.Expired, DateTime.Now.ToString("yyyyMMdd")) < 0)
            return UiText.NeedLogin;
        _stt = Server.GetInt("stt");
        if (FormatIndex >= 5 && (_stt & 2) == 0) return UiText.NoTxtPerm;
        if (Opt.SplitMode != 0 && (_stt & 4) == 0) return UiText.NeedSplitEdition;
        if ((Opt.MultiMin || Opt.Day2Week || Opt.Day2Month) && (_stt & 8) == 0) return UiText.NeedEnhance;

        _split = null;
        if (Opt.SplitMode != 0)
        {
            _split = new SplitAdjust();
            var rows = SplitsText.Length > 0 ? SplitsText : File.Exists(SplitsPath) ? Gbk.ReadFile(SplitsPath) : "";
            // Period mode (3) limits the rows to SplitDateTip's yyyymmdd-yyyymmdd.
            var tip = (Opt.SplitDateTip + "-").Split('-');
            int.TryParse(tip[0], out var c1);
            int.TryParse(tip[1], out var c2);
            _split.Load(rows, Server.Get("scs"), Server.GetInt("sdd1"), Server.GetInt("sdy"), c1, c2, Opt.SplitMode == 3, _errSplits);
        }
        _mine = Opt.MyStocks
            ? new HashSet<string>(SideLines(Opt.MyStocksPath).Select(l => l.Trim()), StringComparer.OrdinalIgnoreCase)
            : null;
        if (Opt.DateFilter)
        {
            _d0 = VbCompat.ToTimeT(DateTime.Parse(Opt.Date0, CultureInfo.InvariantCulture));
            _d1 = VbCompat.ToTimeT(DateTime.Parse(Opt.Date1, CultureInfo.InvariantCulture)) + 86400;
        }
        _minAgg = new MinAggregator(Opt, _markets);
        _wmAgg = new WeekMonthAggregator(Opt);
        _writer = null;

        // FilePreDeal gathers every file's bars first, so each symbol is written once, in time order.
        var pre = Opt.FilePreDeal ? new Dictionary<string, (string name, List<DadBar> bars)>() : null;
        var err = "";
        for (var i = 0; i < SelectedFiles.Count && err.Length == 0; i++)
        {
            _note((pre != null ? UiText.PreFileHead : UiText.ProcFileHead) + (i + 1) + UiText.FileTail);
            if (pre == null)
            {
                _writer?.Flush();
                _writer = null;
            }
            err = ReadWdz(SelectedFiles[i], pre == null ? Emit : (s, n, b) =>
            {
                if (!pre.TryGetValue(s, out var e)) pre[s] = e = (n, []);
                e.bars.AddRange(b);
            });
        }
        if (pre != null && err.Length == 0)
        {
            foreach (var kv in pre)
            {
                if (_abort)
                {
                    err = UiText.UserAbort;
                    break;
                }
                Emit(kv.Key, kv.Value.name, kv.Value.bars.OrderBy(b => b.Date).ToList());
            }
        }
        _writer?.Flush();
        return err.Length > 0 ? err : UiText.ConvertDone;
    }

    private bool Want(string sym) => VbCompat.MatchAnyLike(sym, Opt.CodeFilter) && (_mine == null || _mine.Contains(sym));

    /// <summary>Reads one .wdz file and hands each wanted symbol's bars, in file order, to sink; returns "" or the error.</summary>
    private string ReadWdz(string file, Action<string, string, List<DadBar>> sink)
    {
        if (_abort) return UiText.UserAbort;
        if (!File.Exists(file)) return UiText.SrcFileMissing;
        _note(UiText.Reading + Path.GetFileName(file) + UiText.OfData);
        _curSrc = file;
        var data = File.ReadAllBytes(file);
        var count = WdzFile.ReadTailInt(data);
        if (count <= 0) return UiText.WdzCorrupt;
        var dec = new WddDecoder();
        string sym = "", name = "";
        var bars = new List<DadBar>();
        for (int k = 0, pos = 1; k < count; k++)
        {
            var blk = WdzFile.GetBlock(data, pos);
            if (blk.Payload.Length == 0 || blk.NextPos - 1 > data.Length - 4) return UiText.WdzCorrupt;
            pos = blk.NextPos;
            var plain = WdzCrypto.DecryptAndUnzip(blk.Payload, blk.OrigLen, Server!.Get("sky"));
            // A wrong key may still unzip to bytes; the decoder then finds no magic number.
            var dad = plain == null ? [] : dec.Decode(plain, k == 0, data.Length, Want);
            if (dad.Length == 0) return UiText.DecryptFail;
            var p = 0;
            if (k == 0)
            {
                if (dec.MinFlag > 0 && (_stt & 1) == 0) return UiText.NoMinPerm;
                if (dec.MinFlag == 0 && FormatIndex is 0 or 2 or 3) return UiText.DailyNoTdx;
                _minFlag = dec.MinFlag;
                _unknown = dec.Unknown;
                p = 16;
            }
            for (; p + 32 <= dad.Length; p += 32)
            {
                if (BitConverter.ToInt32(dad, p) != -1)
                {
                    bars.Add(MemoryMarshal.Read<DadBar>(dad.AsSpan(p)));
                    continue;
                }
                // A symbol record; an empty one ends the block, and a symbol may go on in the next block.
                var s = SymbolUtil.Normalize(Gbk.FromBytes(dad.AsSpan(p + 4, 12)));
                if (s.Length == 0 || s == sym) continue;
                var err = Pass();
                if (err.Length > 0) return err;
                sym = s;
                name = SymbolUtil.CleanName((Opt.SrcUtf8 ? Encoding.UTF8 : Gbk.Enc).GetString(dad, p + 20, 12), s);
                bars = [];
            }
        }
        return Pass();

        string Pass()
        {
            if (sym.Length == 0 || !Want(sym)) return "";
            if (_abort) return UiText.UserAbort;
            sink(sym, name, bars);
            return "";
        }
    }

    /// <summary>Applies the options to one symbol's bars and hands them to the writer.</summary>
    private void Emit(string sym, string name, List<DadBar> raw)
    {
        _note(UiText.Processing + sym + UiText.OfData);
        var o = Opt;
        var list = new List<DadBar>(raw.Count);
        foreach (var b0 in raw)
        {
            var b = b0;
            if (o.TimeAdj) b.Date += o.TimeAdjSecs;
            if (o.PriceAdj)
            {
                b.Open *= o.PriceAdjMul;
                b.High *= o.PriceAdjMul;
                b.Low *= o.PriceAdjMul;
                b.Close *= o.PriceAdjMul;
            }
            if (o.VolumeAdj) b.Volume *= o.VolumeAdjMul;
            if (o.AmountAdj) b.Money *= o.AmountAdjMul;
            if (o.OI) b.Money = b.OI;
            var dt = VbCompat.FromTimeT(b.Date);
            // Data corrections: "SYMBOL,yyyyMMdd[HHmm]" (HHmm for minute data) -> del, or open,high,low,close,volume,amount.
            var fix = _errData.Count == 0 ? "" : _errData.Get(sym + "," + dt.ToString(_minFlag == 0 ? "yyyyMMdd" : "yyyyMMddHHmm"));
            if (fix.Equals("del", StringComparison.OrdinalIgnoreCase)) continue;
            if (fix.Length > 0)
            {
                var f = fix.Split(',');
                float[] v = [b.Open, b.High, b.Low, b.Close, b.Volume, b.Money];
                for (var i = 0; i < v.Length && i < f.Length; i++) v[i] = float.Parse(f[i], CultureInfo.InvariantCulture);
                (b.Open, b.High, b.Low, b.Close, b.Volume, b.Money) = (v[0], v[1], v[2], v[3], v[4], v[5]);
            }
            if (o.DateFilter && (b.Date < _d0 || b.Date >= _d1)) continue;
            _split?.Apply(sym, o.SplitMode != 2, dt.Year * 10000 + dt.Month * 100 + dt.Day, ref b.Open, ref b.High, ref b.Low, ref b.Close);
            list.Add(b);
        }
        if (_minFlag > 0 && (o.Insert || o.InsertEnd) && o.InsertSecs > 0) list = Fill(sym, list);
        if (_minFlag > 0 && o.MultiMin)
        {
            int.TryParse(o.MultiMinText, out var mins);
            list = Compose(list, (ref DadBar b) => _minAgg.Feed(ref b, mins * 60, sym, false));
        }
        if (o.Day2Week || o.Day2Month) list = Compose(list, (ref DadBar b) => _wmAgg.Feed(ref b, o.Day2Week, false));
        _writer ??= MakeWriter();
        _writer.OnSymbol(sym, name);
        _writer.AddBars(list);
    }

    /// <summary>
    /// Fills missing minute bars every InsertSecs inside the sessions at the previous close with no volume:
    /// Insert between bars of a day, InsertEnd after the day's last bar up to the last close.
    /// </summary>
    private List<DadBar> Fill(string sym, List<DadBar> bars)
    {
        var res = new List<DadBar>();
        for (var i = 0; i < bars.Count; i++)
        {
            var b = bars[i];
            res.Add(b);
            var day = b.Date - b.Date % 86400;
            _markets.GetOpenClose(sym, b.Date);
            int[] open = _markets.Open, close = _markets.Close;
            var end = i + 1 < bars.Count && bars[i + 1].Date - day < 86400
                ? (Opt.Insert ? bars[i + 1].Date : 0)
                : (Opt.InsertEnd ? day + close.LastOrDefault() + 1 : 0);
            var fill = new DadBar { Open = b.Close, High = b.Close, Low = b.Close, Close = b.Close, Money = Opt.OI ? b.Money : 0, OI = b.OI };
            for (fill.Date = b.Date + Opt.InsertSecs; fill.Date < end; fill.Date += Opt.InsertSecs)
            {
                var tod = fill.Date - day;
                for (var j = 0; j < open.Length; j++)
                {
                    if (tod > open[j] && tod <= close[j])
                    {
                        res.Add(fill);
                        break;
                    }
                }
            }
        }
        return res;
    }

    /// <summary>Runs bars through an aggregator's Feed: true starts a period, false merged (same Date) or skipped.</summary>
    private static List<DadBar> Compose(List<DadBar> bars, FeedFn feed)
    {
        var reset = new DadBar { Date = -1 };
        feed(ref reset);
        var res = new List<DadBar>();
        foreach (var b0 in bars)
        {
            var b = b0;
            if (feed(ref b)) res.Add(b);
            else if (res.Count > 0 && res[res.Count - 1].Date == b.Date) res[res.Count - 1] = b;
        }
        return res;
    }

    private IBarWriter MakeWriter() => FormatIndex switch
    {
        0 => new TdxWriter(Opt, Dst, _codeChange, _volRates, _minFlag),
        1 => new DadFileWriter(Opt, Dst, _codeChange, _unknown, _minFlag),
        2 => new QianlongWriter(Opt, Dst, _codeChange),
        3 => new TxtBarWriter(ExDefFile.Load(Path.Combine(ExDefDir, "同花顺.txt")), Opt, Dst, _curSrc, _codeChange),
        _ => new TxtBarWriter(ExDefFile.Load(ExDefFiles()[FormatIndexTxt - 1]), Opt, Dst, _curSrc, _codeChange),
    };
}
