/*
 * Split/issue adjustment of bar prices.
 *
 * Load() takes the split/issue rows (CODE,TDXYMD,SONGGU,PEIGU,PEIGUJIA,HONGLI), keeps the rows of the symbol
 * pattern in the conversion's date range and with non-zero quantities, and Apply() adjusts the four prices of a
 * bar: for a pre-adjusted (前复权) series every row dated after the bar gives
 * O=(O-HONGLI+PEIGU*PEIGUJIA)/(1+PEIGU+SONGGU), otherwise every row up to the bar's date gives
 * O=O*(1+PEIGU+SONGGU)-PEIGU*PEIGUJIA+HONGLI. Rows dated after today are ignored.
 * An error entry for a code/date can delete a row or update its four quantities.
 */
namespace BeldaNor;

/// <summary>
/// Keeps the split/issue rows sorted by "CODE,DATE", so the rows of one symbol are contiguous and
/// Apply can scan only that slice.
/// </summary>
internal sealed class SplitAdjust
{
    private readonly List<PowerRow> _rows = [];
    private string _sym = "";
    private int _p1, _p2, _today;

    public int Count => _rows.Count;

    /// <summary>Loads the split/issue file lines keeping the rows of the symbol pattern, in range and non-zero.</summary>
    public void Load(string text, string serverCode, int spd1, int spd2, int client1, int client2, bool useClient,
                     NamedMap errSplits)
    {
        _rows.Clear();
        _sym = "";
        // Accepts both CRLF and LF line endings. Blank lines and lines with fewer than six fields
        // are skipped.
        foreach (string line in text.Split(["\r\n", "\n"], StringSplitOptions.None))
        {
            if (line.Length == 0)
            {
                continue;
            }

            string[] f = line.Split(',');
            if (f.Length < 6)
            {
                continue;
            }

            // A row is kept when its code matches serverCode either as a single Like pattern or
            // through MatchAnyLike.
            if (!VbCompat.Like(f[0], serverCode) && !VbCompat.MatchAnyLike(f[0], serverCode))
            {
                continue;
            }

            if (!int.TryParse(f[1], out int onDate) || onDate < spd1 || onDate > spd2)
            {
                continue;
            }

            // The client range only narrows the server range. A row has to be inside both ranges.
            if (useClient && (onDate < client1 || onDate > client2))
            {
                continue;
            }

            // This key serves both to look up the error entry and as the sort key, so the code and
            // date text must match the error file exactly.
            string key = f[0] + "," + f[1];
            string err = errSplits.Get(key);
            if (err.Contains("del", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Missing or empty quantity fields become "0". The resize to six fields only matters
            // when the line is shorter than that, and Load rejects such lines earlier.
            for (int i = 2; i <= 5; i++)
            {
                if (f.Length <= i || f[i].Length == 0)
                {
                    Array.Resize(ref f, 6);
                    f[i] = "0";
                }
            }

            // An update entry has the form "...=a,b,c,d" and replaces SONGGU, PEIGU, PEIGUJIA and
            // HONGLI in that order. Missing values become "0".
            if (err.Contains("update", StringComparison.OrdinalIgnoreCase))
            {
                string[] parts = err.Split('=');
                if (parts.Length > 1)
                {
                    string[] u = parts[1].Split(',');
                    Array.Resize(ref u, 4);
                    for (int i = 0; i < 4; i++)
                    {
                        if (string.IsNullOrEmpty(u[i]))
                        {
                            u[i] = "0";
                        }

                        f[i + 2] = u[i];
                    }
                }
            }

            // A quantity that fails to parse is left at 0 and is not rejected.
            float.TryParse(f[2], out float songGu);
            float.TryParse(f[3], out float peiGu);
            float.TryParse(f[4], out float peiGuJia);
            float.TryParse(f[5], out float hongLi);
            // Rows whose four quantities sum to zero have no effect on prices, so they are
            // dropped.
            if (songGu + peiGu + peiGuJia + hongLi == 0)
            {
                continue;
            }

            _rows.Add(new PowerRow
            {
                SymbolDate = key, Date = onDate, SongGu = songGu, PeiGu = peiGu, PeiGuJia = peiGuJia, HongLi = hongLi
            });
        }

        // Ordinal sort on "CODE,DATE" puts one symbol's rows in ascending date order, because the
        // dates are YYYYMMDD strings of equal length.
        _rows.Sort((x, y) => string.CompareOrdinal(x.SymbolDate, y.SymbolDate));
    }

    /// <summary>Adjusts O/H/L/C of a bar in place.</summary>
    public void Apply(string symbol, bool pre, int yyyymmdd, ref float o, ref float h, ref float l, ref float c)
    {
        if (_rows.Count == 0 || string.IsNullOrEmpty(symbol))
        {
            return;
        }

        // Today's date and the symbol's row span are cached until the symbol changes or Load runs
        // again, so bars should arrive grouped by symbol.
        if (_sym != symbol)
        {
            _today = int.Parse(DateTime.Now.ToString("yyyyMMdd"));
            _p1 = FindStart(symbol);
            _p2 = FindEnd(symbol);
            _sym = symbol;
        }

        // A symbol with no rows gives _p1 = -1, and its bars pass through unchanged.
        if (_p1 < 0 || _p2 < _p1)
        {
            return;
        }

        if (pre)
        {
            // Pre-adjustment undoes each later event in turn. Example: with 10 shares bonus per 10
            // held (SongGu=1) and HongLi=0.5, a close of 20.5 becomes (20.5-0.5)/2 = 10.
            for (int i = _p1; i <= _p2; i++)
            {
                PowerRow r = _rows[i];
                if (yyyymmdd >= r.Date || r.Date > _today)
                {
                    continue;
                }

                // A zero divisor would need PeiGu + SongGu = -1, and such a row is skipped rather
                // than dividing.
                float den = 1f + r.PeiGu + r.SongGu;
                if (den == 0)
                {
                    continue;
                }

                o = (o - r.HongLi + (r.PeiGu * r.PeiGuJia)) / den;
                h = (h - r.HongLi + (r.PeiGu * r.PeiGuJia)) / den;
                l = (l - r.HongLi + (r.PeiGu * r.PeiGuJia)) / den;
                c = (c - r.HongLi + (r.PeiGu * r.PeiGuJia)) / den;
            }
        }
        else
        {
            // Post-adjustment applies the inverse formula to events on or before the bar. It walks
            // from the newest row back to the oldest.
            for (int i = _p2; i >= _p1; i--)
            {
                PowerRow r = _rows[i];
                if (yyyymmdd < r.Date || r.Date > _today)
                {
                    continue;
                }

                o = (o * (1f + r.PeiGu + r.SongGu)) - (r.PeiGu * r.PeiGuJia) + r.HongLi;
                h = (h * (1f + r.PeiGu + r.SongGu)) - (r.PeiGu * r.PeiGuJia) + r.HongLi;
                l = (l * (1f + r.PeiGu + r.SongGu)) - (r.PeiGu * r.PeiGuJia) + r.HongLi;
                c = (c * (1f + r.PeiGu + r.SongGu)) - (r.PeiGu * r.PeiGuJia) + r.HongLi;
            }
        }
    }

    private int FindStart(string symbol)
    {
        return _rows.FindIndex(r => r.SymbolDate.StartsWith(symbol + ",", StringComparison.Ordinal));
    }

    private int FindEnd(string symbol)
    {
        return _rows.FindLastIndex(r => r.SymbolDate.StartsWith(symbol + ",", StringComparison.Ordinal));
    }
}
