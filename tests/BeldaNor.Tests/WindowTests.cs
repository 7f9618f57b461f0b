/*
 * Drives the real main window: menu clicks, a conversion started on a worker and settings saved on
 * close and restored on the next open. xUnit builds a new instance for each test, so the
 * constructor points XDG_CONFIG_HOME at a fresh temporary folder. Dispose puts back the variable
 * and the thread's synchronization context that were there before.
 */
namespace BeldaNor.Tests;

/// <summary>The main window (run under xvfb-run); its settings go to a temporary config folder.</summary>
public class WindowTests : IDisposable
{
    /// <summary>
    /// Captured at construction, before the constructor changes the variable, so Dispose can
    /// restore it.
    /// </summary>
    private readonly string? oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly SynchronizationContext? oldContext = SynchronizationContext.Current;

    public WindowTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestData.TempDir());

    /// <summary>A form installs the WinForms context on the thread; later tests on it must not post there.</summary>
    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
        SynchronizationContext.SetSynchronizationContext(oldContext);
    }

    [Fact]
    public void Start_converts_the_source_on_a_worker_and_shows_the_result()
    {
        var dir = TestData.TempDir();
        var src = TestData.WriteWdz(dir, "m5.wdz", 1,
            ("SH600000", "浦发银行", [TestData.Bar(TestData.T(2024, 1, 2, 9, 35), 10, 11, 9, 10.5f)]));
        var dst = Path.Combine(dir, "tdx");
        using var frm = new FrmDad();
        frm.Show();
        frm.mnuFormat.DropDownItems[0].PerformClick();
        // Sets the session directly with edition bit 1.
        frm.Eng.Server = TestData.Session(1);
        frm.cboSrc.Text = src;
        frm.cboDst.Text = dst;

        frm.Start();

        // Waits for up to 500×20 ms, about 10 s, until the worker has finished and the status
        // shows 完; DoEvents pumps the message loop so the worker's updates to the window can run.
        for (var i = 0; i < 500 && !(frm.Worker!.IsCompleted && frm.lblStatus.Text.Contains('完')); i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.Contains('完', frm.lblStatus.Text);
        Assert.True(File.Exists(Path.Combine(dst, "vipdoc", "sh", "fzline", "SH600000.lc5")));
        // A finished run adds the source path to the source history.
        Assert.Equal([src], frm.Eng.SrcHistory);
        frm.Close();
    }

    [Theory]
    [InlineData(0, 0, UiText.DstTdx, UiText.TitleTdx, UiText.NewTdx)]
    [InlineData(1, 0, UiText.DstDad, UiText.TitleDad, UiText.NewTdx)]
    [InlineData(2, 0, UiText.DstQl, UiText.TitleQl, UiText.NewQl)]
    [InlineData(3, 0, UiText.DstTxt, UiText.TitleTo + UiText.FmtThs, UiText.NewTdx)]
    [InlineData(6, 2, UiText.DstTxt, null, UiText.NewTdx)]
    public void Format_menu_sets_index_labels_and_title(int index, int txt, string dst, string? title, string newCheck)
    {
        using var frm = new FrmDad();
        frm.mnuFormat.DropDownItems[index].PerformClick();
        // Text-defined formats have no fixed title; the title comes from the definition file at
        // position txt−1, here the second for txt 2.
        title ??= UiText.TitleTo + Path.GetFileNameWithoutExtension(frm.Eng.ExDefFiles()[txt - 1]);
        // Fixed formats keep FormatIndexTxt at 0; the text-defined item sets it to its definition
        // number.
        Assert.Equal((index, txt), (frm.Eng.FormatIndex, frm.Eng.FormatIndexTxt));
        Assert.Equal(dst, frm.lblDst.Text);
        Assert.Equal(title, frm.lblTitle.Text);
        Assert.Equal(newCheck, frm.chkNew.Text);
        Assert.True(((ToolStripMenuItem)frm.mnuFormat.DropDownItems[index]).Checked);
    }

    [Fact]
    public void Settings_the_window_set_come_back_through_UserStore()
    {
        // Closing this first window saves its settings into the temporary config folder, and the
        // second window reads them back.
        using (var frm = new FrmDad())
        {
            frm.Show();
            frm.mnuFormat.DropDownItems[2].PerformClick();
            frm.chkNew.Checked = false;
            frm.cboSrc.Text = "/data/a.wdz";
            frm.chkDate.Checked = true;
            frm.txtDate0.Text = "2024-01-01";
            frm.optSplit[2].Checked = true;
            // The 钱龙 format chosen above, with chkNew cleared, is what puts NewQl at 0.
            frm.mnuOpt.DropDownItems.Cast<ToolStripItem>().First(m => m.Text == UiText.Week).PerformClick();
            frm.Close();
        }

        using var again = new FrmDad();
        again.Show();
        Assert.Equal(2, again.Eng.FormatIndex);
        Assert.Equal(UiText.DstQl, again.lblDst.Text);
        // 钱龙's switch is NewQl; NewTdx keeps its own value.
        Assert.False(again.chkNew.Checked);
        Assert.Equal((0, 1), (again.Eng.Opt.NewQl, again.Eng.Opt.NewTdx));
        Assert.Equal("/data/a.wdz", again.cboSrc.Text);
        Assert.True(again.chkDate.Checked);
        Assert.Equal("2024-01-01", again.txtDate0.Text);
        Assert.True(again.optSplit[2].Checked);
        // The week choice clicked in the first window shows the week label and hides the month
        // label.
        Assert.True(again.lblWeek.Visible);
        Assert.False(again.lblMonth.Visible);
        again.Close();
    }
}
