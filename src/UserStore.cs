/*
 * Loads and saves the GUI settings of a ConvertEngine as indented JSON under the user's
 * application-data folder. If that file is missing, unreadable or deserializes to null, it falls
 * back to values read one by one through VbCompat.GetSetting. LoadGui picks the source and hands a
 * GuiSettings to Apply, which copies it into the engine and eng.Opt. SaveGui runs the mirror path:
 * Capture builds a snapshot, then Save writes it. AddHistory keeps the recent-path lists
 * deduplicated, newest first and capped at six.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BeldaNor;

/// <summary>
/// 将 GUI 设置保存到 %AppData%\meldezo.net\beldaNor\settings.json（优先）；
/// 若不存在则兼容读取旧版 VB 设置。
/// </summary>
internal static class UserStore
{
    /// <summary>
    /// Recomputed on every access; resolves to a per-user roaming application-data folder.
    /// </summary>
    public static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "meldezo.net", "beldaNor", "settings.json");

    /// <summary>
    /// Three outcomes: a readable file gives the JSON values, while a JSON literal null or any read
    /// or parse exception falls back to the legacy settings. A missing file also falls back, and
    /// then writes the result. A corrupt file is not overwritten here, so it stays until SaveGui
    /// runs.
    /// </summary>
    public static void LoadGui(ConvertEngine eng)
    {
        GuiSettings gui;
        if (File.Exists(FilePath))
        {
            try
            {
                var json = File.ReadAllText(FilePath);
                gui = JsonSerializer.Deserialize<GuiSettings>(json, JsonOpt) ?? FromVbRegistry();
            }
            catch
            {
                gui = FromVbRegistry();
            }
        }
        else
        {
            gui = FromVbRegistry();
            // Writing the legacy values at once means later launches take the JSON branch instead
            // of reading the legacy settings again.
            Save(gui);
        }
        // Apply runs whichever source was used, so the engine is always populated before LoadGui
        // returns.
        Apply(eng, gui);
    }

    public static void SaveGui(ConvertEngine eng) => Save(Capture(eng));

    /// <summary>
    /// Trims the item and ignores null or blank input. It removes every case-insensitive match and
    /// puts the new spelling at the front, keeping at most six entries. Example: ["b","A"] plus " a
    /// " first drops "A", then gives ["a","b"].
    /// </summary>
    public static void AddHistory(List<string> list, string item)
    {
        item = (item ?? "").Trim();
        if (item.Length == 0) return;
        // Iterating backwards lets RemoveAt run without skipping the element that shifts into the
        // removed slot.
        for (var i = list.Count - 1; i >= 0; i--)
            if (string.Equals(list[i], item, StringComparison.OrdinalIgnoreCase))
                list.RemoveAt(i);
        list.Insert(0, item);
        while (list.Count > 6) list.RemoveAt(list.Count - 1);
    }

    /// <summary>
    /// Creates the folder if needed before writing. Every exception is swallowed, so a failed write
    /// is silent and the next LoadGui simply finds the old file or none.
    /// </summary>
    private static void Save(GuiSettings s)
    {
        try
        {
            var dir = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(s, JsonOpt), TextEnc.Utf8);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reads each field with a default that applies only when the setting is absent. Checkbox
    /// fields are true only for exactly "1" or "-1", so "True" reads as false there, while menu
    /// options go through CBool and accept "True". Fields not assigned here, such as SrcUtf8,
    /// DstUtf8 and FormatIndexTxt, keep whatever GuiSettings initializes them to.
    /// </summary>
    private static GuiSettings FromVbRegistry()
    {
        string G(string name, string def) => VbCompat.GetSetting(name, def);
        var s = new GuiSettings
        {
            Src = G("Src", @"C:\Temp"),
            Dst = G("Desc", @"C:\new_gdzq_v6\"),
            UserName = G("M_USER_NAME", "meldezo.net"),
            Password = G("M_USER_PW", "1111"),
            CodeFilter = G("txtCode", "*"),
            SplitDate = G("chkSplitDate", "0") is "1" or "-1",
            SplitDateTip = G("chkSplitDate2", ""),
            DateFilter = G("chkDate", "0") is "1" or "-1",
            TdxNew = G("chkTDXNew", "0") is "1" or "-1",
            MyStocks = G("chkMyStocks", "0") is "1" or "-1",
            MyStocksPath = G("txtMyStocks", Path.Combine(AppPaths.Find(), "Blocks")),
            MultiMin = G("chkMultiMin", "0") is "1" or "-1",
            MultiMinText = G("txtMultiMin", "15"),
            Insert = VbCompat.CBool(G("mnuOptInsert", "True")),
            InsertEnd = VbCompat.CBool(G("mnuOptInsertEnd", "True")),
            TimeAdj = VbCompat.CBool(G("mnuOptTimeAdj", "False")),
            TimeAdjSave = VbCompat.CBool(G("mnuOptTimeAdjSave", "False")),
            PriceAdj = VbCompat.CBool(G("mnuOptPriceAdj", "False")),
            VolumeAdj = VbCompat.CBool(G("mnuOptVolumeAdj", "False")),
            AmountAdj = VbCompat.CBool(G("mnuOptAmountAdj", "False")),
            OI = VbCompat.CBool(G("mnuOptOI", "False")),
            ChangeCode = VbCompat.CBool(G("mnuOptChangeCode", "False")),
            Tdx25 = VbCompat.CBool(G("mnuOptTDX25", "False")),
            FilterVol = VbCompat.CBool(G("mnuOptFilterVol", "False")),
            FilterTime = VbCompat.CBool(G("mnuOptFilterTime", "True")),
            Day2Week = VbCompat.CBool(G("mnuOptDay2Week", "False")),
            Day2Month = VbCompat.CBool(G("mnuOptDay2Month", "False")),
            FilePreDeal = VbCompat.CBool(G("mnuOptFilePreDeal", "False")),
            Date0 = G("txtBDate0", "2000-01-01"),
            Date1 = G("txtBDate1", "2012-12-31")
        };
        // A failed TryParse leaves the out value at 0. For format, split and time fields that 0 is
        // used as is; the price, volume and amount multipliers also become 0 rather than 1.
        int.TryParse(G("mFormatInx", "0"), out var fi); s.FormatIndex = fi;
        int.TryParse(G("optSplit", "0"), out var split); s.SplitMode = split;
        // Non-positive sizes are replaced so later splitting never sees a zero or negative size;
        // the same guard applies to InsertSecs and VarCounts below.
        int.TryParse(G("mOptFileSize", "4096000"), out var fs); s.OptFileSize = fs <= 0 ? 4096000 : fs;
        int.TryParse(G("mOptTimeAdj", "0"), out var ta); s.TimeAdjSecs = ta;
        int.TryParse(G("mOptTimeAdjSave", "0"), out var tas); s.TimeAdjSaveSecs = tas;
        float.TryParse(G("mOptPriceAdj", "1"), out var pa); s.PriceAdjMul = pa;
        float.TryParse(G("mOptVolumeAdj", "1"), out var va); s.VolumeAdjMul = va;
        float.TryParse(G("mOptAmountAdj", "1"), out var aa); s.AmountAdjMul = aa;
        int.TryParse(G("mOptInsertSecs", "300"), out var is2); s.InsertSecs = is2 <= 0 ? 300 : is2;
        int.TryParse(G("mNewQL", "1"), out var nql); s.NewQl = nql;
        int.TryParse(G("mNewTDX", "1"), out var ntdx); s.NewTdx = ntdx;
        int.TryParse(G("mVarCounts", "20"), out var vc); s.VarCounts = vc <= 0 ? 20 : vc;
        int.TryParse(G("mForeColor", "12615680"), out var fc); s.ForeColor = fc;
        // Covers a stored empty string, which GetSetting returns instead of the default.
        if (string.IsNullOrEmpty(s.MyStocksPath))
            s.MyStocksPath = Path.Combine(AppPaths.Find(), "Blocks");

        // Reads up to ten indexed legacy slots and skips empty ones. Duplicates are not removed
        // here, unlike AddHistory; only the first six survive the trims below.
        for (var i = 0; i < 10; i++)
        {
            var src = G("cboSFile" + i, "");
            var dst = G("cboDFile" + i, "");
            if (src.Length > 0) s.SrcHistory.Add(src);
            if (dst.Length > 0) s.DstHistory.Add(dst);
        }
        while (s.SrcHistory.Count > 6) s.SrcHistory.RemoveAt(s.SrcHistory.Count - 1);
        while (s.DstHistory.Count > 6) s.DstHistory.RemoveAt(s.DstHistory.Count - 1);
        return s;
    }

    /// <summary>
    /// Copies every setting into the engine. Histories are cleared and refilled in place, so any
    /// existing reference to eng.SrcHistory or eng.DstHistory sees the new entries. Defaults are
    /// enforced again because a hand-edited JSON file can carry null, blank or non-positive values
    /// that FromVbRegistry would never produce.
    /// </summary>
    private static void Apply(ConvertEngine eng, GuiSettings s)
    {
        eng.Src = s.Src;
        eng.Dst = s.Dst;
        eng.UserName = s.UserName;
        eng.Password = s.Password;
        eng.FormatIndex = s.FormatIndex;
        eng.FormatIndexTxt = s.FormatIndexTxt;
        eng.SrcHistory.Clear();
        eng.SrcHistory.AddRange(s.SrcHistory);
        eng.DstHistory.Clear();
        eng.DstHistory.AddRange(s.DstHistory);

        var o = eng.Opt;
        o.CodeFilter = string.IsNullOrWhiteSpace(s.CodeFilter) ? "*" : s.CodeFilter;
        o.SplitDate = s.SplitDate;
        o.SplitDateTip = s.SplitDateTip ?? "";
        o.SplitMode = s.SplitMode;
        o.DateFilter = s.DateFilter;
        o.TdxNew = s.TdxNew;
        o.MyStocks = s.MyStocks;
        o.MyStocksPath = s.MyStocksPath ?? "";
        o.MultiMin = s.MultiMin;
        o.MultiMinText = s.MultiMinText ?? "15";
        o.OptFileSize = s.OptFileSize <= 0 ? 4096000 : s.OptFileSize;
        o.TimeAdjSecs = s.TimeAdjSecs;
        o.TimeAdjSaveSecs = s.TimeAdjSaveSecs;
        o.PriceAdjMul = s.PriceAdjMul;
        o.VolumeAdjMul = s.VolumeAdjMul;
        o.AmountAdjMul = s.AmountAdjMul;
        o.InsertSecs = s.InsertSecs <= 0 ? 300 : s.InsertSecs;
        o.Insert = s.Insert;
        o.InsertEnd = s.InsertEnd;
        o.TimeAdj = s.TimeAdj;
        o.TimeAdjSave = s.TimeAdjSave;
        o.PriceAdj = s.PriceAdj;
        o.VolumeAdj = s.VolumeAdj;
        o.AmountAdj = s.AmountAdj;
        o.OI = s.OI;
        o.ChangeCode = s.ChangeCode;
        o.Tdx25 = s.Tdx25;
        o.FilterVol = s.FilterVol;
        o.FilterTime = s.FilterTime;
        o.Day2Week = s.Day2Week;
        o.Day2Month = s.Day2Month;
        o.FilePreDeal = s.FilePreDeal;
        o.NewQl = s.NewQl;
        o.NewTdx = s.NewTdx;
        o.VarCounts = s.VarCounts <= 0 ? 20 : s.VarCounts;
        o.ForeColor = s.ForeColor;
        o.Date0 = s.Date0;
        o.Date1 = s.Date1;
        o.SrcUtf8 = s.SrcUtf8;
        o.DstUtf8 = s.DstUtf8;
        // Derives the text-format index when it was not stored. Example: FormatIndex 7 with
        // FormatIndexTxt 0 gives 3.
        if (eng.FormatIndex > 4 && eng.FormatIndexTxt <= 0)
            eng.FormatIndexTxt = eng.FormatIndex - 4;

        // This overwrites the TdxNew copied above. FormatIndex 2 takes the flag from NewQl and
        // every other format from NewTdx. Example: FormatIndex 2 with NewQl 1 yields true whatever
        // s.TdxNew held.
        o.TdxNew = eng.FormatIndex == 2 ? o.NewQl != 0 : o.NewTdx != 0;
    }

    /// <summary>
    /// Mirror of Apply without its defaults, so raw engine values are stored and only corrected on
    /// the next load. ToList copies the histories, so later edits to the engine's lists do not
    /// change the snapshot.
    /// </summary>
    private static GuiSettings Capture(ConvertEngine eng)
    {
        var o = eng.Opt;
        return new GuiSettings
        {
            Src = eng.Src,
            Dst = eng.Dst,
            SrcHistory = eng.SrcHistory.ToList(),
            DstHistory = eng.DstHistory.ToList(),
            UserName = eng.UserName,
            Password = eng.Password,
            FormatIndex = eng.FormatIndex,
            FormatIndexTxt = eng.FormatIndexTxt,
            CodeFilter = o.CodeFilter,
            SplitDate = o.SplitDate,
            SplitDateTip = o.SplitDateTip,
            SplitMode = o.SplitMode,
            DateFilter = o.DateFilter,
            TdxNew = o.TdxNew,
            MyStocks = o.MyStocks,
            MyStocksPath = o.MyStocksPath,
            MultiMin = o.MultiMin,
            MultiMinText = o.MultiMinText,
            OptFileSize = o.OptFileSize,
            TimeAdjSecs = o.TimeAdjSecs,
            TimeAdjSaveSecs = o.TimeAdjSaveSecs,
            PriceAdjMul = o.PriceAdjMul,
            VolumeAdjMul = o.VolumeAdjMul,
            AmountAdjMul = o.AmountAdjMul,
            InsertSecs = o.InsertSecs,
            Insert = o.Insert,
            InsertEnd = o.InsertEnd,
            TimeAdj = o.TimeAdj,
            TimeAdjSave = o.TimeAdjSave,
            PriceAdj = o.PriceAdj,
            VolumeAdj = o.VolumeAdj,
            AmountAdj = o.AmountAdj,
            OI = o.OI,
            ChangeCode = o.ChangeCode,
            Tdx25 = o.Tdx25,
            FilterVol = o.FilterVol,
            FilterTime = o.FilterTime,
            Day2Week = o.Day2Week,
            Day2Month = o.Day2Month,
            FilePreDeal = o.FilePreDeal,
            NewQl = o.NewQl,
            NewTdx = o.NewTdx,
            VarCounts = o.VarCounts,
            ForeColor = o.ForeColor,
            Date0 = o.Date0,
            Date1 = o.Date1,
            SrcUtf8 = o.SrcUtf8,
            DstUtf8 = o.DstUtf8
        };
    }

    /// <summary>
    /// Indented output, and null properties are omitted when writing. No naming policy is set, so
    /// JSON keys are the C# property names and are matched case-sensitively on read.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpt = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}
