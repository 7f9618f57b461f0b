/*
 * Builds a text output format from one exDef definition file. Each Key=Value line sets one
 * template string that the text writer uses for the file name, headers, rows, tail and number
 * formats. Template.Expand fills the @…@ placeholders in those strings.
 */
namespace BeldaNor;

/// <summary>A text format definition from exDef/*.txt: <c>Key=Value</c> lines, values with \r \n \t escapes.</summary>
internal sealed class ExDefFile
{
    public string OutFileName = "";
    public string Title = "";
    public string StockTitle = "";
    public string RowData = "";
    /// <summary>
    /// Stays CRLF when the definition has no DelimiterRow line.
    /// </summary>
    public string DelimiterRow = "\r\n";
    public string Tail = "";
    public string TimeFormat = "";
    public string PriceAccuracy = "";
    public string VolumeAccuracy = "";
    public string AmountAccuracy = "";

    public static ExDefFile Load(string path)
    {
        var d = new ExDefFile();
        foreach (var line in ConvertEngine.SideLines(path))
        {
            // Lines with no '=' or a leading '=' have no key and are skipped.
            var eq = line.IndexOf('=');
            if (eq <= 0) continue;
            // Only the key is trimmed; the value keeps its spaces, and a literal "\t" in it
            // becomes a tab.
            var v = line[(eq + 1)..].Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t");
            // Keys match in any case; unknown keys are ignored, and a repeated key keeps its last
            // value.
            switch (line[..eq].Trim().ToLowerInvariant())
            {
                case "outfilename": d.OutFileName = v; break;
                case "title": d.Title = v; break;
                case "stocktitle": d.StockTitle = v; break;
                case "rowdata": d.RowData = v; break;
                case "delimiterrow": d.DelimiterRow = v; break;
                case "tail": d.Tail = v; break;
                case "timeformat": d.TimeFormat = v; break;
                case "priceaccuracy": d.PriceAccuracy = v; break;
                case "volumeaccuracy": d.VolumeAccuracy = v; break;
                case "amountaccuracy": d.AmountAccuracy = v; break;
            }
        }
        return d;
    }
}

internal static class Template
{
    /// <summary>Replaces @symbol@, @name@, @desFile@ (the destination) and @srcFile@ (the source file), any case.</summary>
    public static string Expand(string text, string symbol, string name, string des, string src, int varCounts) =>
        text.Replace("@symbol@", symbol, StringComparison.OrdinalIgnoreCase)
            .Replace("@name@", name, StringComparison.OrdinalIgnoreCase)
            .Replace("@desFile@", des, StringComparison.OrdinalIgnoreCase)
            .Replace("@srcFile@", src, StringComparison.OrdinalIgnoreCase);
}
