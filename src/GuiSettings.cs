/*
 * Holds the interface settings as a flat set of public read-write properties of simple types, so a
 * serializer can create an empty instance and set each one by name. Text and lists start empty
 * rather than null, numbers start at zero and flags at false.
 */
namespace BeldaNor;

/// <summary>界面设置，UserStore 以 JSON 保存。</summary>
internal sealed class GuiSettings
{
    public string Src { get; set; } = "";
    public string Dst { get; set; } = "";
    /// <summary>
    /// The history lists start empty, so code that adds to them needs no null check when a saved
    /// file leaves them out.
    /// </summary>
    public List<string> SrcHistory { get; set; } = new();
    public List<string> DstHistory { get; set; } = new();
    public string UserName { get; set; } = "";
    public string Password { get; set; } = "";
    public int FormatIndex { get; set; }
    public int FormatIndexTxt { get; set; }
    /// <summary>
    /// The code filter defaults to "*" and the minute text below to "15"; these are the only
    /// strings that don't start empty.
    /// </summary>
    public string CodeFilter { get; set; } = "*";
    public bool SplitDate { get; set; }
    public string SplitDateTip { get; set; } = "";
    public int SplitMode { get; set; }
    public bool DateFilter { get; set; }
    public bool TdxNew { get; set; }
    public bool MyStocks { get; set; }
    public string MyStocksPath { get; set; } = "";
    public bool MultiMin { get; set; }
    public string MultiMinText { get; set; } = "15";
    public int OptFileSize { get; set; }
    public int TimeAdjSecs { get; set; }
    public int TimeAdjSaveSecs { get; set; }
    /// <summary>
    /// The three multipliers start at 0, not 1, and their PriceAdj, VolumeAdj and AmountAdj
    /// switches are separate flags that also start false.
    /// </summary>
    public float PriceAdjMul { get; set; }
    public float VolumeAdjMul { get; set; }
    public float AmountAdjMul { get; set; }
    public int InsertSecs { get; set; }
    public bool Insert { get; set; }
    public bool InsertEnd { get; set; }
    public bool TimeAdj { get; set; }
    public bool TimeAdjSave { get; set; }
    public bool PriceAdj { get; set; }
    public bool VolumeAdj { get; set; }
    public bool AmountAdj { get; set; }
    public bool OI { get; set; }
    public bool ChangeCode { get; set; }
    public bool Tdx25 { get; set; }
    public bool FilterVol { get; set; }
    public bool FilterTime { get; set; }
    public bool Day2Week { get; set; }
    public bool Day2Month { get; set; }
    public bool FilePreDeal { get; set; }
    public int NewQl { get; set; }
    public int NewTdx { get; set; }
    public int VarCounts { get; set; }
    public int ForeColor { get; set; }
    public string Date0 { get; set; } = "";
    public string Date1 { get; set; } = "";
    public bool SrcUtf8 { get; set; }
    public bool DstUtf8 { get; set; }
}
