namespace BeldaNor;

// SKELETON: the conversion issue fills it.
internal sealed class ExDefFile
{
    public string OutFileName = "";
    public string Title = "";
    public string StockTitle = "";
    public string RowData = "";
    public string DelimiterRow = "\r\n";
    public string Tail = "";
    public string TimeFormat = "";
    public string PriceAccuracy = "";
    public string VolumeAccuracy = "";
    public string AmountAccuracy = "";
}

internal static class Template
{
    public static string Expand(string text, string symbol, string name, string des, string src, int varCounts) =>
        throw new NotImplementedException();
}
