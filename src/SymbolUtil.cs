namespace BeldaNor;

internal static class SymbolUtil
{
    /// <summary>
    /// Cuts the code at the first NUL, maps the part after the two-letter market to its current
    /// code, and pads 6-character HK codes with a zero to 7 characters.
    /// </summary>
    public static string Normalize(string symbol)
    {
        symbol = (symbol ?? "").Trim();
        var n = symbol.IndexOf('\0');
        if (n >= 0) symbol = symbol[..n];
        // Codes of two characters or fewer are returned as they are, apart from the trim and cut.
        if (symbol.Length > 2)
            symbol = symbol[..2] + GetNewFxjCode(symbol[..2], symbol[2..]);
        if (symbol.Length == 6 && symbol.StartsWith("HK", StringComparison.OrdinalIgnoreCase)
            && int.TryParse(symbol[2..], out _))
            symbol = "HK0" + symbol[2..];
        return symbol;
    }

    public static string GetNewFxjCode(string market, string code)
    {
        code = code.Trim();
        market = market.ToUpperInvariant();
        // Only 4-character SZ codes are remapped. Numeric ones pass through a few fixed cases and
        // then PrefixSz; letter codes use the index table.
        if (market == "SZ" && code.Length == 4)
        {
            if (int.TryParse(code, out _))
            {
                code = code switch
                {
                    "0696" => "001696",
                    "0896" => "001896",
                    "1990" => "131990",
                    _ => PrefixSz(code),
                };
            }
            else
            {
                code = code.ToUpperInvariant() switch
                {
                    "2A01" => "399001",
                    "2A02" => "399002",
                    "2A03" => "399003",
                    "2B03" => "399190",
                    "2B04" => "399200",
                    "2B06" => "399106",
                    "2B07" => "399305",
                    "2C02" => "399107",
                    "2C03" => "399108",
                    _ => code,
                };
            }
        }
        else if (market == "SH" && !int.TryParse(code, out _))
        {
            code = code.ToUpperInvariant() switch
            {
                "1A0001" => "000001",
                "1A0002" => "000002",
                "1A0003" => "000003",
                "1B0001" => "000004",
                "1B0002" => "000005",
                "1B0004" => "000006",
                "1B0005" => "000007",
                "1A0015" or "1B0015" => "000015",
                "1A0016" or "1B0016" => "000016",
                "1B0006" => "000008",
                "1B0007" => "000010",
                "1B0008" => "000011",
                "1B0009" => "000012",
                "1B0010" => "000013",
                "1C0002" => "000015",
                "1C0003" => "000016",
                "1C0004" => "000017",
                _ => code,
            };
        }
        return code;
    }

    /// <summary>
    /// Widens a 4-digit SZ code by its first digit: "3456" becomes "030456" and "1623" becomes
    /// "101623". An unmatched digit leaves the code unchanged.
    /// </summary>
    private static string PrefixSz(string vCode) => vCode[0] switch
    {
        '0' => "00" + vCode,
        '3' => "030" + vCode[1..],
        '7' => "070" + vCode[1..],
        '8' => "080" + vCode[1..],
        '9' => "090" + vCode[1..],
        '5' => "12" + vCode,
        '2' => "200" + vCode[1..],
        '1' or '4' => vCode[..2] switch
        {
            "16" or "17" or "19" => "10" + vCode,
            "10" => "11" + vCode,
            "40" or "45" => "17" + vCode,
            "46" or "47" => "18" + vCode,
            _ => vCode,
        },
        _ => vCode,
    };

    /// <summary>
    /// Cuts at NUL and drops one trailing newline; an empty result falls back to the symbol.
    /// </summary>
    public static string CleanName(string name, string symbol)
    {
        name = (name ?? "").Trim();
        var n = name.IndexOf('\0');
        if (n >= 0) name = name[..n];
        if (name.EndsWith('\n')) name = name[..^1];
        if (name.Length == 0) name = symbol;
        return name;
    }
}
