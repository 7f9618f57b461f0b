/*
 * Runs the converter end to end with option strings of key=value pairs and checks the text rows or
 * bytes that come back. The tests cover value adjustments, correction and filter files, split
 * adjustment modes, gap filling inside market sessions, bar merging, pre-merging of several source
 * files and code renaming. Side files such as wsErrData.txt or wsSplits.txt are written into the
 * folder from Eng.Root before each run. Text rows are split on commas, so field 2 is the time, 6
 * the close and 7 the volume.
 */
using System.Text;

namespace BeldaNor.Tests;

public class OptionTests
{
    /// <summary>
    /// Builds a flat bar with open, high, low and close all equal to c, volume v, and money left at
    /// TestData.Bar's default of 1000.
    /// </summary>
    private static DadBar B(int t, float c, float v = 100) => TestData.Bar(t, c, c, c, c, v);

    [Fact]
    public void Read_adjustments_change_the_bars()
    {
        var root = Eng.Root();
        // Encoding the name back with GBK gives the UTF-8 bytes of 浦发, so with SrcUtf8=1 the
        // output row must read 浦发 again.
        var name = Gbk.Enc.GetString(Encoding.UTF8.GetBytes("浦发"));
        string Row(string cmd) => Eng.Text(root, 0, "SrcUtf8=1,mnuOptTimeAdj=1,mOptTimeAdj=3600,mnuOptPriceAdj=1,mOptPriceAdj=10,mnuOptVolumeAdj=1,mOptVolumeAdj=2," + cmd,
            0, ("SH600000", name, [TestData.Bar(Eng.D(2), 10, 11, 9, 10.5f, 100, 1000, 7)]))[0];

        // Traced: 3600 seconds moves 00:00 to 01:00, a price factor of 10 turns 10/11/9/10.5 into
        // 100/110/90/105, volume 100×2=200, and money 1000×3=3000.
        Assert.Equal("SH600000,浦发,2024-01-02 01:00,100.00,110.00,90.00,105.00,200,3000", Row("mnuOptAmountAdj=1,mOptAmountAdj=3"));
        // With mnuOptOI on, the last field is the open interest 7 where the money figure stood.
        Assert.EndsWith(",200,7", Row("mnuOptOI=1"));
    }

    [Fact]
    public void Corrections_and_filters_pick_the_bars()
    {
        var root = Eng.Root();
        // Lines starting with # are skipped; the del row drops the 01-02 bar, and the other row
        // replaces the 01-03 prices with 20/21/19/20.5.
        File.WriteAllText(Path.Combine(root, "wsErrData.txt"), "# x\nSH600000,20240102,del\nSH600000,20240103,20,21,19,20.5\n");
        var mine = Path.Combine(root, "mine.txt");
        File.WriteAllText(mine, "SH600000\nSZ000001\n");
        DadBar[] bars = [B(Eng.D(2), 10), B(Eng.D(3), 10), B(Eng.D(4), 10), B(Eng.D(5), 10)];
        // SH* drops SZ000001, the txtMyStocks list drops SH600001, the date range drops 01-05 and
        // the correction file deletes 01-02, so only SH600000's 01-03 and 01-04 rows are left.
        Assert.Equal(
            ["SH600000,A,2024-01-03 00:00,20.00,21.00,19.00,20.50,100,1000", "SH600000,A,2024-01-04 00:00,10.00,10.00,10.00,10.00,100,1000"],
            Eng.Text(root, 0, $"txtCode=SH*,chkMyStocks=1,txtMyStocks={mine},chkDate=1,txtBDate0=2024-01-02,txtBDate1=2024-01-04", 0,
                ("SH600000", "A", bars), ("SH600001", "B", bars), ("SZ000001", "C", bars)));
    }

    /// <summary>
    /// Split 1 per share with 0.5 cash on 01-03; mode 1 gives (20.5−0.5)/(1+1)=10 on 01-02, mode 2
    /// gives 10×2+0.5=20.5 on 01-03, mode 3 with this period leaves both closes alone, and the
    /// wsErrSplits update to cash 1 only gives 20.5−1=19.5.
    /// </summary>
    [Theory]
    [InlineData(1, "", "", "10.00 10.00")]
    [InlineData(2, "", "", "20.50 20.50")]
    [InlineData(3, "20240101-20240102", "", "20.50 10.00")]
    [InlineData(1, "", "SH600000,20240103,update=0,0,0,1", "19.50 10.00")]
    public void Split_modes_adjust_prices(int mode, string period, string errSplit, string closes)
    {
        var root = Eng.Root();
        File.WriteAllText(Path.Combine(root, "wsSplits.txt"), UiText.SplitsHeader + "SH600000,20240103,1,0,0,0.5\r\n", Gbk.Enc);
        File.WriteAllText(Path.Combine(root, "wsErrSplits.txt"), errSplit);
        // Each bar is flat, so field 6, the close, is enough to show the adjustment.
        var rows = Eng.Text(root, 4, $"optSplit={mode},chkSplitDate2={period}", 0, ("SH600000", "A", [B(Eng.D(2), 20.5f), B(Eng.D(3), 10)]));
        Assert.Equal(closes, string.Join(" ", rows.Select(r => r.Split(',')[6])));
    }

    [Fact]
    public void Reloaded_split_rows_adjust_the_same_symbol_by_its_own_rows()
    {
        var split = new SplitAdjust();
        float o = 20, h = 20, l = 20, c = 20;
        split.Load("SH600000,20240103,1,0,0,0", "*", 19900101, 20991231, 0, 0, false, new NamedMap());
        // A 20 bar dated before the 01-03 split of 1 per share halves to 10.
        split.Apply("SH600000", true, 20240102, ref o, ref h, ref l, ref c);
        // The reload also carries another symbol's row with a factor of 3.
        split.Load("SH500000,20240103,3,0,0,0\nSH600000,20240103,1,0,0,0", "*", 19900101, 20991231, 0, 0, false, new NamedMap());
        split.Apply("SH600000", true, 20240102, ref o, ref h, ref l, ref c);
        // 10/2=5 only if the reload replaced the first rows and SH600000 used its own 1; a kept
        // row or a borrowed 3 gives 2.5.
        Assert.Equal(5f, c);
    }

    [Fact]
    public void Insert_fills_missing_minute_bars_inside_the_sessions()
    {
        var root = Eng.Root();
        // Defines two SH sessions, 09:30-09:45 and 10:00-10:15, with a gap between them that
        // filling must skip.
        File.AppendAllText(Path.Combine(root, "wsMarkets.txt"), "SH*,20240101,09:30-09:45,10:00-10:15\n");
        string Times(string cmd) => string.Join(" ", Eng.Text(root, 1, cmd, 1,
            ("SH600000", "A", [B(Eng.D(2, 9, 35), 10.5f), B(Eng.D(2, 10, 5), 11)])).Select(r => r.Split(',')[2][11..]));

        // With end filling off, 09:40 and 09:45 fill the gap inside the first session, but nothing
        // comes after the last bar at 10:05.
        Assert.Equal("09:35 09:40 09:45 10:05", Times("mnuOptInsertEnd=0"));
        Assert.Equal("09:35 09:40 09:45 10:05 10:10 10:15", Times("mnuOptInsertEnd=1"));
        // With mid-gap filling off, the end of the session is still filled after 10:05.
        Assert.Equal("09:35 10:05 10:10 10:15", Times("mnuOptInsert=0"));
        // A filled bar copies the previous close 10.5 into all four prices, with zero volume and
        // money.
        Assert.Equal("SH600000,A,2024-01-02 09:40,10.50,10.50,10.50,10.50,0,0",
            Eng.Text(root, 1, "", 1, ("SH600000", "A", [B(Eng.D(2, 9, 35), 10.5f), B(Eng.D(2, 9, 45), 11)]))[1]);
    }

    [Fact]
    public void MultiMin_and_week_month_compose_bars()
    {
        var root = Eng.Root();
        // The 15-minute bar ending at 09:45 takes the first open 10, high 12, low 9, last close
        // 11.2 and summed volume 300; the 09:50 bar starts the 10:00 bucket.
        Assert.Equal(
            ["SH600000,A,2024-01-02 09:45,10.00,12.00,9.00,11.20,300,3000", "SH600000,A,2024-01-02 10:00,11.00,11.00,11.00,11.00,100,1000"],
            Eng.Text(root, 9, "chkMultiMin=1,txtMultiMin=15,mnuOptInsertEnd=0", 1, ("SH600000", "A",
            [
                TestData.Bar(Eng.D(2, 9, 35), 10, 11, 9, 10.5f), TestData.Bar(Eng.D(2, 9, 40), 10.5f, 12, 10, 11),
                TestData.Bar(Eng.D(2, 9, 45), 11, 11.5f, 10.5f, 11.2f), B(Eng.D(2, 9, 50), 11)
            ])));

        // The second symbol's bar shares the first one's last week: the reset keeps it apart.
        string Days(string cmd) => string.Join(" ", Eng.Text(root, 8, cmd, 0,
                ("SH600000", "A", [B(Eng.D(2), 10), B(Eng.D(3), 10), B(Eng.D(8), 10)]), ("SZ000001", "B", [B(Eng.D(9), 10, 5)]))
            .Select(r => r.Split(',')[0][..2] + r.Split(',')[2][8..10] + "/" + r.Split(',')[7]));
        // SH's bars on 01-02 and 01-03 merge into a week dated 05 with volume 200, and 01-08 into
        // one dated 12; SZ's 01-09 bar stays separate with volume 5.
        Assert.Equal("SH05/200 SH12/100 SZ12/5", Days("mnuOptDay2Week=1"));
        Assert.Equal("SH31/300 SZ31/5", Days("mnuOptDay2Month=1"));
    }

    [Fact]
    public void FilePreDeal_writes_each_symbol_once_in_time_order()
    {
        var root = Eng.Root();
        var dir = Path.Combine(root, "in");
        // a.wdz holds the later day and b.wdz the earlier one, so the order of the files and the
        // order in time disagree.
        TestData.WriteWdz(dir, "a.wdz", 0, ("SH600000", "A", [B(Eng.D(4), 10)]));
        TestData.WriteWdz(dir, "b.wdz", 0, ("SH600000", "A", [B(Eng.D(2), 10)]));
        var notes = new List<string>();
        // Without pre-dealing, the int at byte 8 counts 2, one for each file's copy of SH600000.
        Assert.Equal(2, BitConverter.ToInt32(Eng.Dad(root, dir, "mnuOptFilePreDeal=0"), 8));
        var b = Eng.Dad(root, dir, "mnuOptFilePreDeal=1", e => e.SetNote(notes.Add));
        // With pre-dealing, the count is 1 and the dates at bytes 48 and 80, 32 bytes apart, run
        // 01-02 then 01-04.
        Assert.Equal((1, Eng.D(2), Eng.D(4)), (BitConverter.ToInt32(b, 8), BitConverter.ToInt32(b, 48), BitConverter.ToInt32(b, 80)));
        Assert.Contains(UiText.PreFileHead + "2" + UiText.FileTail, notes);
    }

    [Fact]
    public void ChangeCode_and_volume_table_reach_tdx()
    {
        var root = Eng.Root();
        // Maps SH600000 to SH600009 for mnuOptChangeCode.
        File.WriteAllText(Path.Combine(root, "wsCodes.txt"), "SH600000,SH600009\n");
        File.WriteAllText(Path.Combine(root, "wsVol.txt"), "SH*,1\n");
        var src = Eng.Wdz(root, 1, ("SH600000", "A", [B(Eng.D(2, 9, 35), 10)]));
        Assert.Equal(UiText.ConvertDone, Eng.Run(root, 1, $"txtSFile={src},txtDFile={root},mFormatInx=0,mnuOptChangeCode=1,mnuOptInsertEnd=0"));
        Assert.False(File.Exists(Path.Combine(root, "vipdoc", "sh", "fzline", "SH600000.lc5")));
        // The 5-minute file exists only under the new code, and its int at byte 24 is 100, the
        // bar's volume.
        Assert.Equal(100, BitConverter.ToInt32(File.ReadAllBytes(Path.Combine(root, "vipdoc", "sh", "fzline", "SH600009.lc5")), 24));
    }
}
