/*
 * Tests the conversion engine end to end. Eng copies the shipped side files into a fresh folder,
 * writes a .wdz input, applies a command string, sets a test session with the given edition flags
 * and converts the files it scanned. The tests then read the output bytes at fixed offsets, or the
 * output text, and check counts, dates, prices, refusal messages and abort behaviour. Every test
 * calls Root for a folder of its own.
 */
namespace BeldaNor.Tests;

/// <summary>Runs the engine as the command mode joins it (CmdLine.Apply, ScanWdz, ConvertSelected), with a test session.</summary>
internal static class Eng
{
    /// <summary>A fresh program folder holding the shipped wsMarkets.txt and exDef/.</summary>
    public static string Root()
    {
        var dir = TestData.TempDir();
        File.Copy(Path.Combine(AppPaths.Root, "wsMarkets.txt"), Path.Combine(dir, "wsMarkets.txt"));
        Directory.CreateDirectory(Path.Combine(dir, "exDef"));
        foreach (var f in Directory.GetFiles(Path.Combine(AppPaths.Root, "exDef")))
            File.Copy(f, Path.Combine(dir, "exDef", Path.GetFileName(f)));
        return dir;
    }

    /// <summary>
    /// Every call writes the same name a.wdz under root/in, so a second call in one root replaces
    /// the first; minFlag is 0 for the daily inputs and 1 for the minute ones.
    /// </summary>
    public static string Wdz(string root, int minFlag, params (string, string, DadBar[])[] syms) =>
        TestData.WriteWdz(Path.Combine(root, "in"), "a.wdz", minFlag, syms);

    /// <summary>
    /// Apply runs before the session is set, and setup runs after the scan, so a setup can replace
    /// or clear the session or add files the scan did not find, as the refusal test does.
    /// </summary>
    public static string Run(string root, int stt, string cmd, Action<ConvertEngine>? setup = null)
    {
        var eng = new ConvertEngine(root);
        eng.LoadSidecars();
        CmdLine.Apply(eng, cmd);
        eng.Server = TestData.Session(stt);
        eng.SelectedFiles.AddRange(ConvertEngine.ScanWdz(eng.Src));
        setup?.Invoke(eng);
        return eng.ConvertSelected();
    }

    /// <summary>Converts one .wdz of the given symbols to the plain text definition; returns its rows without the title.</summary>
    public static string[] Text(string root, int stt, string cmd, int minFlag, params (string, string, DadBar[])[] syms)
    {
        var txt = Path.Combine(root, Guid.NewGuid() + ".txt");
        // stt | 2 adds the flag that text output needs, which the refusal test takes away with 13;
        // cmd comes last, so its keys win over the ones given here, as "mFormatInx=0" does later.
        Assert.Equal(UiText.ConvertDone, Run(root, stt | 2, $"txtSFile={Wdz(root, minFlag, syms)},txtDFile={txt},mFormatInx=6,{cmd}"));
        // Empty pieces are dropped before the first row, the title, is skipped.
        return Gbk.ReadFile(txt).Split(["\r\n"], StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
    }

    public static byte[] Dad(string root, string src, string cmd, Action<ConvertEngine>? setup = null)
    {
        var dad = Path.Combine(root, Guid.NewGuid() + ".dad");
        Assert.Equal(UiText.ConvertDone, Run(root, 0, $"txtSFile={src},txtDFile={dad},mFormatInx=1,{cmd}", setup));
        return File.ReadAllBytes(dad);
    }

    public static int D(int day, int h = 0, int mi = 0) => TestData.T(2024, 1, day, h, mi);
}

public class ConvertTests
{
    /// <summary>
    /// Daily bars fall on 2 and 3 January and minute bars at 09:35 and 09:40 on 2 January; Two
    /// gives SH600000 both bars and SZ000001 only the first. Bar takes time, open, high, low and
    /// close, as the text rows show.
    /// </summary>
    private static readonly (string, string, DadBar[])[] Daily = Two(Eng.D(2), Eng.D(3)), Minute = Two(Eng.D(2, 9, 35), Eng.D(2, 9, 40));

    private static (string, string, DadBar[])[] Two(int t1, int t2) =>
    [
        ("SH600000", "浦发银行", [TestData.Bar(t1, 10, 11, 9, 10.5f), TestData.Bar(t2, 10.5f, 12, 10, 11)]),
        ("SZ000001", "平安银行", [TestData.Bar(t1, 8, 9, 7, 8.5f)])
    ];

    [Fact]
    public void Daily_data_converts_to_dad_with_the_free_edition()
    {
        var root = Eng.Root();
        var b = Eng.Dad(root, Path.GetDirectoryName(Eng.Wdz(root, 0, Daily)), "");
        // The int at offset 8 counts symbols: two here, and one in the abort test.
        Assert.Equal(2, BitConverter.ToInt32(b, 8));
        // Code and name sit in 8-byte fields at 20 and 36; the four-character name is exactly 8
        // GBK bytes.
        Assert.Equal("SH600000浦发银行", Gbk.FromBytes(b.AsSpan(20, 8)) + Gbk.FromBytes(b.AsSpan(36, 8)));
        // The last record read is SH600000 on 3 January, whose close is 11.
        Assert.Equal((Eng.D(3), 11f), (BitConverter.ToInt32(b, 80), BitConverter.ToSingle(b, 96)));
    }

    [Fact]
    public void Minute_data_converts_to_tdx_qianlong_and_ths()
    {
        var root = Eng.Root();
        var src = Eng.Wdz(root, 1, Minute);
        string Out(int fmt)
        {
            var o = Path.Combine(root, "o" + fmt);
            Directory.CreateDirectory(o);
            // With mnuOptInsertEnd=0 each file holds only the source bars, which the 64- and
            // 80-byte lengths below check.
            Assert.Equal(UiText.ConvertDone, Eng.Run(root, 1, $"txtSFile={src},txtDFile={o},mFormatInx={fmt},mnuOptInsertEnd=0"));
            return o;
        }

        var tdx = File.ReadAllBytes(Path.Combine(Out(0), "vipdoc", "sh", "fzline", "SH600000.lc5"));
        Assert.Equal(64, tdx.Length);
        // 64 bytes are two 32-byte records; offsets 34, 48 and 56 fall in the second, giving
        // minute 9*60+40 = 580, close 11 and the int 10000.
        Assert.Equal((9 * 60 + 40, 11f, 10000), (BitConverter.ToInt16(tdx, 34), BitConverter.ToSingle(tdx, 48), BitConverter.ToInt32(tdx, 56)));
        var ql = File.ReadAllBytes(Path.Combine(Out(2), "QLDATA", "history", "SHASE", "nmn", "600000.nmn"));
        // 80 bytes are two 40-byte records; the int at 56 is the second close, 11, times 1000.
        Assert.Equal((80, 11000), (ql.Length, BitConverter.ToInt32(ql, 56)));
        // The old 钱龙 date: year - 1990, then MMddHHmm, past the int range.
        Assert.Equal(UiText.ConvertDone, Eng.Run(root, 1, $"txtSFile={src},txtDFile={root}/old,mFormatInx=2,mNewQL=0,mnuOptInsertEnd=0"));
        // Offset 40 starts the second record: 2024 - 1990 = 34, then 01, 02, 09, 40 give
        // 3401020940, above 2147483647, so it's read unsigned.
        Assert.Equal(3401020940u, BitConverter.ToUInt32(File.ReadAllBytes(Path.Combine(root, "old", "QLDATA", "history", "SHASE", "nmn", "600000.nmn")), 40));
        Assert.Equal("2024-01-02,09:35,10.00,11.00,9.00,10.50,100,1000\r\n2024-01-02,09:40,10.50,12.00,10.00,11.00,100,1000\r\n",
            Gbk.ReadFile(Path.Combine(Out(3), "SH600000.txt")));
    }

    [Fact]
    public void Daily_data_converts_to_a_text_definition()
    {
        var root = Eng.Root();
        Assert.Equal(["SH600000,浦发银行,2024-01-02 00:00,10.00,11.00,9.00,10.50,100,1000",
                      "SH600000,浦发银行,2024-01-03 00:00,10.50,12.00,10.00,11.00,100,1000",
                      "SZ000001,平安银行,2024-01-02 00:00,8.00,9.00,7.00,8.50,100,1000"], Eng.Text(root, 0, "", 0, Daily));
    }

    [Fact]
    public void Refusals_and_broken_files_give_their_messages()
    {
        var root = Eng.Root();
        var dir = Path.Combine(root, "in");
        var daily = TestData.WriteWdz(dir, "d.wdz", 0, Daily);
        var minute = TestData.WriteWdz(dir, "m.wdz", 1, Minute);
        var wrong = Path.Combine(dir, "k.wdz");
        // A .wdz written under another key can't be decrypted and gives DecryptFail.
        File.WriteAllBytes(wrong, TestData.Wdz("WRONG", TestData.Chunk(true, 0, Daily)));
        var cut = Path.Combine(dir, "c.wdz");
        // The first 60 bytes of a good file are too short to read and give WdzCorrupt.
        File.WriteAllBytes(cut, File.ReadAllBytes(daily).Take(60).ToArray());
        string Run(string f, int stt, string opt = "", Action<ConvertEngine>? setup = null) =>
            Eng.Run(root, stt, $"txtSFile={f},txtDFile={root}/o.dad,mFormatInx=1,{opt}", setup);

        // 15 sets all four flag bits; each refusal below clears one: 14 lacks 1 (minute data), 13
        // lacks 2 (text), 11 lacks 4 (split option) and 7 lacks 8 (multi-minute and day-to-month).
        Assert.Equal(UiText.DecryptFail, Run(wrong, 15));
        Assert.Equal(UiText.WdzCorrupt, Run(cut, 15));
        Assert.Equal(UiText.NoMinPerm, Run(minute, 14));
        Assert.Equal(UiText.DailyNoTdx, Run(daily, 15, "mFormatInx=0"));
        Assert.Equal(UiText.NoTxtPerm, Run(daily, 13, "mFormatInx=5"));
        Assert.Equal(UiText.NeedSplitEdition, Run(daily, 11, "optSplit=2"));
        Assert.Equal(UiText.NeedEnhance, Run(daily, 7, "chkMultiMin=1"));
        Assert.Equal(UiText.NeedEnhance, Run(daily, 7, "mnuOptDay2Month=1"));
        // With no source named, the only selected file is one that does not exist.
        Assert.Equal(UiText.SrcFileMissing, Run("", 15, "", e => e.SelectedFiles.Add(Path.Combine(dir, "none.wdz"))));
        Assert.Equal(UiText.NeedLogin, Run(daily, 15, "", e => e.Server = null));
        // A session whose expiry date has passed is refused like no session at all.
        Assert.Equal(UiText.NeedLogin, Run(daily, 15, "", e => e.Server!.Expired = "20200101"));
        // A destination under a plain file can't be written: the error reaches the caller.
        var file = Path.Combine(root, "file");
        File.WriteAllText(file, "");
        // Both the .dad path and the Qianlong folder need a directory where a plain file stands.
        Assert.ThrowsAny<IOException>(() => Run(daily, 15, $"txtDFile={file}/o.dad"));
        Assert.ThrowsAny<IOException>(() => Run(minute, 15, $"txtDFile={file},mFormatInx=2"));
    }

    [Fact]
    public void Abort_stops_between_symbols()
    {
        var root = Eng.Root();
        var dad = Path.Combine(root, "o.dad");
        // Abort is called on the first progress note, yet the run still ends with UserAbort rather
        // than an exception.
        Assert.Equal(UiText.UserAbort, Eng.Run(root, 0, $"txtSFile={Eng.Wdz(root, 0, Daily)},txtDFile={dad},mFormatInx=1",
            e => e.SetNote(s => { if (s.StartsWith(UiText.Processing)) e.Abort(); })));
        // The .dad is still written, holding only the first symbol, so the check falls between
        // symbols.
        Assert.Equal(1, BitConverter.ToInt32(File.ReadAllBytes(dad), 8));
    }
}
