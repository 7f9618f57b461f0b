namespace BeldaNor;

// SKELETON: the API the other parts use; the conversion issue fills it.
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

    // Side files next to the program (DESIGN.md "Side files").
    public string MarketsPath => Path.Combine(AppRoot, "wsMarkets.txt");
    public string ExDefDir => Path.Combine(AppRoot, "exDef");
    public string CodesPath => Path.Combine(AppRoot, "wsCodes.txt");
    public string SplitsPath => Path.Combine(AppRoot, "wsSplits.txt");
    public string BlocksDir => Path.Combine(AppRoot, "Blocks");
    public string ErrDataPath => Path.Combine(AppRoot, "wsErrData.txt");
    public string ErrSplitsPath => Path.Combine(AppRoot, "wsErrSplits.txt");
    public string VolPath => Path.Combine(AppRoot, "wsVol.txt");

    /// <summary>The text definitions in exDef/, sorted by name; FormatIndexTxt n is the n-th (1-based).</summary>
    public List<string> ExDefFiles() => throw new NotImplementedException();

    public void LoadSidecars() => throw new NotImplementedException();

    public void SetNote(Action<string> note) => throw new NotImplementedException();

    /// <summary>Asks a running ConvertSelected to stop; it ends with UiText.UserAbort.</summary>
    public void Abort() => throw new NotImplementedException();

    public static List<string> ScanWdz(string path) => throw new NotImplementedException();

    public string ConvertSelected() => throw new NotImplementedException();
}
