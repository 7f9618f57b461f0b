namespace BeldaNor;

/// <summary>Trading sessions from wsMarkets.txt: <c>PATTERN,YYYYMMDD,HH:MM-HH:MM[,...]</c>.</summary>
internal sealed class MarketTimes
{
    public int[] Open = [];
    public int[] Close = [];
    private readonly List<(string pattern, int date, int[] open, int[] close)> _lines = [];
    private string _sym = "";
    private int _day = -1;

    public void Load(string path)
    {
        _lines.Clear();
        _day = -1;
        foreach (var line in ConvertEngine.SideLines(path))
        {
            var f = line.Split(',');
            // Lines whose date does not parse (the header comment) are skipped.
            if (f.Length < 3 || !int.TryParse(f[1], out var date)) continue;
            var open = new int[f.Length - 2];
            var close = new int[f.Length - 2];
            for (var i = 2; i < f.Length; i++)
            {
                var oc = f[i].Split('-');
                open[i - 2] = Secs(oc[0]);
                close[i - 2] = Secs(oc[1]);
            }
            _lines.Add((f[0].Trim(), date, open, close));
        }
    }

    /// <summary>Sets Open and Close (seconds of day) for the symbol on the day of <paramref name="date"/> (seconds);
    /// the latest matching line dated on or before that day wins.</summary>
    public void GetOpenClose(string symbol, int date)
    {
        var dt = VbCompat.FromTimeT(date);
        var day = dt.Year * 10000 + dt.Month * 100 + dt.Day;
        if (day == _day && symbol == _sym) return;
        _sym = symbol;
        _day = day;
        Open = [];
        Close = [];
        var best = 0;
        foreach (var l in _lines)
        {
            if (l.date > day || l.date < best || !VbCompat.MatchAnyLike(symbol, l.pattern)) continue;
            best = l.date;
            Open = l.open;
            Close = l.close;
        }
    }

    private static int Secs(string hhmm)
    {
        var p = hhmm.Trim().Split(':');
        return int.Parse(p[0]) * 3600 + int.Parse(p[1]) * 60;
    }
}
