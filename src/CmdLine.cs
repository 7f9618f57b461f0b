/*
 * Maps named settings onto a ConvertEngine and its ConvertOptions. LoadRegistry reads each stored
 * setting with a default and then applies wsPara.txt through Apply, so that file overrides the
 * registry. Apply parses a raw command string, keeps every pair in Opt.Extra and hands the map to
 * ApplyMap, which matches keys without regard to case and ignores unknown ones. Both paths end by
 * deriving FormatIndexTxt and TdxNew from FormatIndex. SaveRegistry writes a subset of the
 * settings back.
 */
namespace BeldaNor;

internal static class CmdLine
{
    public static void Apply(ConvertEngine eng, string raw)
    {
        Dictionary<string, string> map = VbCompat.ParseCommand(raw);
        foreach (KeyValuePair<string, string> kv in map)
        {
            // Extra keeps every key with its original case, including keys that ApplyMap does not
            // know.
            eng.Opt.Extra[kv.Key] = kv.Value;
        }

        ApplyMap(eng, map);
    }

    public static void ApplyMap(ConvertEngine eng, Dictionary<string, string> map)
    {
        ConvertOptions o = eng.Opt;
        foreach (KeyValuePair<string, string> kv in map)
        {
            // Keys are lowercased, so "mnuOptOI" and "MNUOPTOI" reach the same case.
            string key = kv.Key.ToLowerInvariant();
            string v = kv.Value;
            switch (key)
            {
                case "mboollogon": o.LogOn = VbCompat.CBool(v); break;
                case "mbooldaycheckedamount": o.DayCheckedAmount = VbCompat.CBool(v); break;
                case "mbooldaycheckedvolume": o.DayCheckedVolume = VbCompat.CBool(v); break;
                case "mbooldaycheckedhigh": o.DayCheckedHigh = VbCompat.CBool(v); break;
                case "mbooldaycheckedlow": o.DayCheckedLow = VbCompat.CBool(v); break;
                case "mbooldaycheckednodaydel": o.DayCheckedNoDayDel = VbCompat.CBool(v); break;
                // A path that is given always ends with a backslash, so callers can append file
                // names directly; an empty one stays empty.
                case "mupdatedatabydaypath": o.UpdateDataByDayPath = v.Length == 0 || v.EndsWith('\\') ? v : v + "\\"; break;
                // cmd selects the run mode in CliRunner: split_download, block_download, or
                // conversion for any other value.
                case "cmd": eng.CommandCmd = v; break;
                case "txtsfile": eng.Src = v; break;
                case "txtdfile": eng.Dst = v; break;
                case "serverurl": ServerAuth.ServerUrl = v; break;
                // Check box keys count only "1" or "-1" as true; any other text, "True" included,
                // gives false.
                case "chksplitdate": o.SplitDate = v == "1" || v == "-1"; break;
                case "optsplit":
                    // Text that is not a number leaves the current SplitMode unchanged, and the
                    // same holds for the format indexes below.
                    if (!int.TryParse(v, out int ps))
                    {
                        break;
                    }

                    o.SplitMode = ps;
                    break;
                case "chkdate": o.DateFilter = v == "1" || v == "-1"; break;
                case "chksplitdate2": o.SplitDateTip = v; break;
                // This also sets NewTdx and NewQl, because TdxNew is derived again from them after
                // the loop.
                case "chktdxnew":
                    o.TdxNew = v == "1" || v == "-1";
                    o.NewTdx = o.TdxNew ? 1 : 0;
                    o.NewQl = o.TdxNew ? 1 : 0;
                    break;
                case "chkmystocks": o.MyStocks = v == "1" || v == "-1"; break;
                case "txtmystocks": o.MyStocksPath = v; break;
                case "chkmultimin": o.MultiMin = v == "1" || v == "-1"; break;
                case "txtmultimin": o.MultiMinText = v; break;
                case "moptfilesize":
                    // A non-numeric or non-positive size keeps the previous value.
                    if (!int.TryParse(v, out int fs) || fs <= 0)
                    {
                        break;
                    }

                    o.OptFileSize = fs;
                    break;
                // These parse straight into the fields, and TryParse writes 0 when parsing fails.
                // Bad text therefore zeroes the value, and a multiplier becomes 0. Floats are
                // parsed with the current culture.
                case "mopttimeadj": int.TryParse(v, out o.TimeAdjSecs); break;
                case "mopttimeadjsave": int.TryParse(v, out o.TimeAdjSaveSecs); break;
                case "moptpriceadj": float.TryParse(v, out o.PriceAdjMul); break;
                case "moptvolumeadj": float.TryParse(v, out o.VolumeAdjMul); break;
                case "moptamountadj": float.TryParse(v, out o.AmountAdjMul); break;
                case "moptinsertsecs": int.TryParse(v, out o.InsertSecs); break;
                case "mnuoptinsert": o.Insert = VbCompat.CBool(v); break;
                case "mnuoptinsertend": o.InsertEnd = VbCompat.CBool(v); break;
                case "mnuopttimeadj": o.TimeAdj = VbCompat.CBool(v); break;
                case "mnuopttimeadjsave": o.TimeAdjSave = VbCompat.CBool(v); break;
                case "mnuoptpriceadj": o.PriceAdj = VbCompat.CBool(v); break;
                case "mnuoptvolumeadj": o.VolumeAdj = VbCompat.CBool(v); break;
                case "mnuoptamountadj": o.AmountAdj = VbCompat.CBool(v); break;
                case "mnuoptoi": o.OI = VbCompat.CBool(v); break;
                case "mnuoptchangecode": o.ChangeCode = VbCompat.CBool(v); break;
                case "mnuopttdx25": o.Tdx25 = VbCompat.CBool(v); break;
                case "mnuoptfiltervol": o.FilterVol = VbCompat.CBool(v); break;
                case "mnuoptfiltertime": o.FilterTime = VbCompat.CBool(v); break;
                case "mnuoptday2week": o.Day2Week = VbCompat.CBool(v); break;
                case "mnuoptday2month": o.Day2Month = VbCompat.CBool(v); break;
                case "mnuoptfilepredeal": o.FilePreDeal = VbCompat.CBool(v); break;
                case "mforecolor": int.TryParse(v, out o.ForeColor); break;
                case "mnewql": int.TryParse(v, out o.NewQl); break;
                case "mnewtdx": int.TryParse(v, out o.NewTdx); break;
                case "mvarcounts":
                    if (!int.TryParse(v, out int vc) || vc <= 0)
                    {
                        break;
                    }

                    o.VarCounts = vc;
                    break;
                case "txtbdate0": o.Date0 = v; break;
                case "txtbdate1": o.Date1 = v; break;
                // A blank code filter becomes "*".
                case "txtcode": o.CodeFilter = string.IsNullOrWhiteSpace(v) ? "*" : v; break;
                // Both the registry names and the short names set the user and password.
                case "m_user_name":
                case "user": eng.UserName = v; break;
                case "m_user_pw":
                case "pass": eng.Password = v; break;
                case "mformatinx":
                    if (!int.TryParse(v, out int inx))
                    {
                        break;
                    }

                    eng.FormatIndex = inx;
                    break;
                case "mformatinxtxt":
                    if (!int.TryParse(v, out int inxx))
                    {
                        break;
                    }

                    eng.FormatIndexTxt = inxx;
                    break;
                case "mnusrcutf8":
                case "srcutf8": o.SrcUtf8 = VbCompat.CBool(v); break;
                case "mnudstutf8":
                case "dstutf8": o.DstUtf8 = VbCompat.CBool(v); break;
            }
        }

        // Formats above 4 map to a text format index of FormatIndex-4, unless a positive one was
        // given; for example, 6 gives 2.
        if (eng.FormatIndex > 4 && eng.FormatIndexTxt <= 0)
        {
            eng.FormatIndexTxt = eng.FormatIndex - 4;
        }

        // Format 2 takes TdxNew from NewQl, and every other format takes it from NewTdx. This runs
        // after the loop, so mNewQL or mNewTDX given in any order still count.
        o.TdxNew = eng.FormatIndex == 2 ? o.NewQl != 0 : o.NewTdx != 0;
    }

    public static void LoadRegistry(ConvertEngine eng)
    {
        // G reads one named setting and returns the fallback given with it.
        string G(string n, string f) => VbCompat.GetSetting(n, f);
        eng.Src = G("Src", @"C:\Temp");
        eng.Dst = G("Desc", @"C:\new_gdzq_v6\");
        eng.UserName = G("M_USER_NAME", "meldezo.net");
        eng.Password = G("M_USER_PW", "1111");
        // When parsing fails, TryParse leaves 0 in the field, and the same holds for every
        // TryParse below.
        int.TryParse(G("mFormatInx", "0"), out eng.FormatIndex);
        eng.Opt.CodeFilter = G("txtCode", "*");
        eng.Opt.SplitDate = G("chkSplitDate", "0") == "1" || G("chkSplitDate", "0") == "-1";
        eng.Opt.SplitDateTip = G("chkSplitDate2", "");
        int.TryParse(G("optSplit", "0"), out eng.Opt.SplitMode);
        eng.Opt.DateFilter = G("chkDate", "0") == "1" || G("chkDate", "0") == "-1";
        eng.Opt.TdxNew = G("chkTDXNew", "0") == "1" || G("chkTDXNew", "0") == "-1";
        eng.Opt.MyStocks = G("chkMyStocks", "0") == "1" || G("chkMyStocks", "0") == "-1";
        // The list path defaults to Blocks under the program root, and an empty stored value is
        // reset to it as well.
        eng.Opt.MyStocksPath = G("txtMyStocks", Path.Combine(AppPaths.Find(), "Blocks"));
        if (string.IsNullOrEmpty(eng.Opt.MyStocksPath))
        {
            eng.Opt.MyStocksPath = Path.Combine(AppPaths.Find(), "Blocks");
        }

        eng.Opt.MultiMin = G("chkMultiMin", "0") == "1" || G("chkMultiMin", "0") == "-1";
        eng.Opt.MultiMinText = G("txtMultiMin", "15");
        // A stored size that does not parse, or is not positive, falls back to 4096000; VarCounts
        // does the same with 20.
        int.TryParse(G("mOptFileSize", "4096000"), out eng.Opt.OptFileSize);
        if (eng.Opt.OptFileSize <= 0)
        {
            eng.Opt.OptFileSize = 4096000;
        }

        int.TryParse(G("mOptTimeAdj", "0"), out eng.Opt.TimeAdjSecs);
        int.TryParse(G("mOptTimeAdjSave", "0"), out eng.Opt.TimeAdjSaveSecs);
        // The multipliers default to 1, but stored text that does not parse gives 0.
        float.TryParse(G("mOptPriceAdj", "1"), out eng.Opt.PriceAdjMul);
        float.TryParse(G("mOptVolumeAdj", "1"), out eng.Opt.VolumeAdjMul);
        float.TryParse(G("mOptAmountAdj", "1"), out eng.Opt.AmountAdjMul);
        int.TryParse(G("mOptInsertSecs", "300"), out eng.Opt.InsertSecs);
        eng.Opt.Insert = VbCompat.CBool(G("mnuOptInsert", "True"));
        eng.Opt.InsertEnd = VbCompat.CBool(G("mnuOptInsertEnd", "True"));
        eng.Opt.TimeAdj = VbCompat.CBool(G("mnuOptTimeAdj", "False"));
        eng.Opt.TimeAdjSave = VbCompat.CBool(G("mnuOptTimeAdjSave", "False"));
        eng.Opt.PriceAdj = VbCompat.CBool(G("mnuOptPriceAdj", "False"));
        eng.Opt.VolumeAdj = VbCompat.CBool(G("mnuOptVolumeAdj", "False"));
        eng.Opt.AmountAdj = VbCompat.CBool(G("mnuOptAmountAdj", "False"));
        eng.Opt.OI = VbCompat.CBool(G("mnuOptOI", "False"));
        eng.Opt.ChangeCode = VbCompat.CBool(G("mnuOptChangeCode", "False"));
        eng.Opt.Tdx25 = VbCompat.CBool(G("mnuOptTDX25", "False"));
        eng.Opt.FilterVol = VbCompat.CBool(G("mnuOptFilterVol", "False"));
        eng.Opt.FilterTime = VbCompat.CBool(G("mnuOptFilterTime", "True"));
        eng.Opt.Day2Week = VbCompat.CBool(G("mnuOptDay2Week", "False"));
        eng.Opt.Day2Month = VbCompat.CBool(G("mnuOptDay2Month", "False"));
        eng.Opt.FilePreDeal = VbCompat.CBool(G("mnuOptFilePreDeal", "False"));
        int.TryParse(G("mNewQL", "1"), out eng.Opt.NewQl);
        int.TryParse(G("mNewTDX", "1"), out eng.Opt.NewTdx);
        int.TryParse(G("mVarCounts", "20"), out eng.Opt.VarCounts);
        if (eng.Opt.VarCounts <= 0)
        {
            eng.Opt.VarCounts = 20;
        }

        int.TryParse(G("mForeColor", "12615680"), out eng.Opt.ForeColor);
        eng.Opt.Date0 = G("txtBDate0", "2000-01-01");
        eng.Opt.Date1 = G("txtBDate1", "2012-12-31");
        // Unlike ApplyMap, this always overwrites FormatIndexTxt for formats above 4.
        if (eng.FormatIndex > 4)
        {
            eng.FormatIndexTxt = eng.FormatIndex - 4;
        }

        // The chkTDXNew value read above is replaced here by the one derived from the format.
        eng.Opt.TdxNew = eng.FormatIndex == 2 ? eng.Opt.NewQl != 0 : eng.Opt.NewTdx != 0;

        // Parameters in wsPara.txt next to the program override the stored settings.
        string para = Path.Combine(AppPaths.Find(), "wsPara.txt");
        if (File.Exists(para))
        {
            // The file is read as GBK and goes through Apply, so its keys also end up in
            // Opt.Extra.
            Apply(eng, Gbk.ReadFile(para));
        }
    }

    /// <summary>
    /// Writes only the fields below. The mnuOpt and mOpt values, chkSplitDate2, mVarCounts and
    /// mForeColor keep whatever the registry already holds.
    /// </summary>
    public static void SaveRegistry(ConvertEngine eng)
    {
        void S(string n, string v) => VbCompat.SaveSetting(n, v);
        S("Src", eng.Src);
        S("Desc", eng.Dst);
        S("mFormatInx", eng.FormatIndex.ToString());
        S("txtCode", eng.Opt.CodeFilter);
        S("M_USER_NAME", eng.UserName);
        S("M_USER_PW", eng.Password);
        S("optSplit", eng.Opt.SplitMode.ToString());
        S("chkDate", eng.Opt.DateFilter ? "1" : "0");
        // TdxNew is stored as chkTDXNew, but LoadRegistry derives it again from the format.
        S("chkTDXNew", eng.Opt.TdxNew ? "1" : "0");
        S("chkSplitDate", eng.Opt.SplitDate ? "1" : "0");
        S("chkMyStocks", eng.Opt.MyStocks ? "1" : "0");
        S("txtMyStocks", eng.Opt.MyStocksPath);
        S("chkMultiMin", eng.Opt.MultiMin ? "1" : "0");
        S("txtMultiMin", eng.Opt.MultiMinText);
        S("txtBDate0", eng.Opt.Date0);
        S("txtBDate1", eng.Opt.Date1);
        S("mNewQL", eng.Opt.NewQl.ToString());
        S("mNewTDX", eng.Opt.NewTdx.ToString());
    }
}
