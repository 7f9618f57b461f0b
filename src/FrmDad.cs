/*
 * The main window, built entirely in code at fixed pixel positions. It loads the settings into its
 * ConvertEngine and shows them in the controls (Push), then copies edits back (Pull) before a run
 * and on closing. Start runs ConvertSelected on a pool task; notes and the result return to the UI
 * thread through BeginInvoke. Option switches live in the Options menu and write straight into
 * Eng.Opt. Format menu positions equal FormatIndex values.
 */
using System.Diagnostics;
using System.Drawing;

namespace BeldaNor;

/// <summary>主窗口（微软雅黑字体）：源、目标、格式和选项，转换与下载。</summary>
internal sealed class FrmDad : Form
{
    /// <summary>The vendor's address: the host part of UiText.NoteTdx.</summary>
    private static readonly string Address = UiText.NoteTdx[..UiText.NoteTdx.IndexOf("-->", StringComparison.Ordinal)];

    /// <summary>
    /// AppPaths.Find gives the root that all side files and exDef definitions are read from.
    /// </summary>
    internal readonly ConvertEngine Eng = new(AppPaths.Find());
    /// <summary>The running or last conversion; its result is the engine's messages.</summary>
    internal Task<string>? Worker;

    private readonly List<string> fmtNames = new() { UiText.FmtTdx, UiText.FmtDad, UiText.FmtQl, UiText.FmtThs, "" };
    private readonly ToolTip tip = new();
    internal readonly ToolStripMenuItem mnuFormat = new(UiText.MnuFormat);
    internal readonly ToolStripMenuItem mnuOpt = new(UiText.MnuOpt);
    internal readonly ComboBox cboSrc = new(), cboDst = new();
    internal readonly Label lblDst = new() { AutoSize = true };
    internal readonly Label lblTitle = new() { AutoSize = true, Font = new Font(UiText.FontName, 12F, FontStyle.Bold) };
    internal readonly Label lblStatus = new();
    private readonly Label lblNoteTdx = new() { Text = UiText.NoteTdx, AutoSize = true };
    private readonly Label lblPre = new() { Text = UiText.HintPreDeal, AutoSize = true };
    internal readonly Label lblWeek = new() { Text = UiText.HintWeek, AutoSize = true };
    internal readonly Label lblMonth = new() { Text = UiText.HintMonth, AutoSize = true };
    internal readonly CheckBox chkNew = new() { AutoSize = true };
    private readonly CheckBox chkMulti = new() { Text = UiText.ComposeAs, AutoSize = true };
    internal readonly CheckBox chkDate = new() { Text = UiText.DateFilter, AutoSize = true };
    private readonly CheckBox chkMy = new() { Text = UiText.MyStocks, AutoSize = true };
    internal readonly TextBox txtDate0 = new();
    private readonly TextBox txtMulti = new(), txtDate1 = new(), txtMy = new();
    private readonly TextBox txtFilter = new() { Text = "*" };
    /// <summary>
    /// An array index equals the SplitMode it selects: 0 raw, 1 pre-adjust, 2 post-adjust, 3
    /// period.
    /// </summary>
    internal readonly RadioButton[] optSplit =
    {
        new() { Text = UiText.RawData, AutoSize = true }, new() { Text = UiText.PreAdj, AutoSize = true },
        new() { Text = UiText.PostAdj, AutoSize = true }, new() { Text = UiText.PeriodAdj, AutoSize = true }
    };
    /// <summary>
    /// Whether pnlList is visible decides, in Start, whether the checked scan results or a fresh
    /// scan of the source are converted.
    /// </summary>
    private readonly Panel pnlMain = new(), pnlList = new() { Visible = false };
    private readonly CheckedListBox lstFiles = new() { CheckOnClick = true };
    private readonly Button btnStart, btnBreak;

    public FrmDad()
    {
        Text = UiText.AppTitle;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(624, 436);
        Font = new Font(UiText.FontName, 9F);
        AutoScaleMode = AutoScaleMode.None;

        // Settings as the command mode takes them: the stored ones first, then wsPara.txt.
        Eng.LoadSidecars();
        UserStore.LoadGui(Eng);
        var para = Path.Combine(Eng.AppRoot, "wsPara.txt");
        if (File.Exists(para)) CmdLine.Apply(Eng, Gbk.ReadFile(para));
        Eng.SetNote(Note);
        var o = Eng.Opt;

        // Menus. The format items sit at their FormatIndex; index 4 is the separator.
        fmtNames.AddRange(Eng.ExDefFiles().Select(Path.GetFileNameWithoutExtension));
        for (var i = 0; i < fmtNames.Count; i++)
        {
            // A copy per pass, so each menu click passes its own index and not the loop's final
            // value.
            var n = i;
            mnuFormat.DropDownItems.Add(i == 4 ? new ToolStripSeparator() : Item(fmtNames[i], () => SetFormat(n)));
        }
        // Exit comes after the format items, so SetFormat's check loop, bounded by fmtNames.Count,
        // never reaches it.
        mnuFormat.DropDownItems.Add(Item(UiText.ExitE, Close));

        var mnuUser = new ToolStripMenuItem(UiText.MnuUser);
        mnuUser.DropDownItems.AddRange(new ToolStripItem[]
        {
            Item(UiText.Login, () => Login(true)), Item(UiText.MnuUserInfo, UserInfo), Item(UiText.MnuBuy, Visit)
        });

        mnuOpt.DropDownItems.AddRange(new ToolStripItem[]
        {
            Sw(UiText.Insert, () => o.Insert, v => o.Insert = v),
            Sw(UiText.InsertEnd, () => o.InsertEnd, v => o.InsertEnd = v),
            Sw(UiText.FilterVol, () => o.FilterVol, v => o.FilterVol = v),
            Sw(UiText.FilterTime, () => o.FilterTime, v => o.FilterTime = v),
            Sw(UiText.ChangeCode, () => o.ChangeCode, v => o.ChangeCode = v),
            Sw(UiText.TimeAdj, () => o.TimeAdj, v => o.TimeAdj = v,
                () => { if (int.TryParse(Ask(UiText.TimeAdj, UiText.TimeAdjPrompt, o.TimeAdjSecs), out var n)) o.TimeAdjSecs = n; }),
            Sw(UiText.TimeSave, () => o.TimeAdjSave, v => o.TimeAdjSave = v,
                () => { if (int.TryParse(Ask(UiText.TimeSave, UiText.TimeSavePrompt, o.TimeAdjSaveSecs), out var n)) o.TimeAdjSaveSecs = n; }),
            Sw(UiText.PriceAdj, () => o.PriceAdj, v => o.PriceAdj = v,
                () => { if (float.TryParse(Ask(UiText.PriceAdj, UiText.PricePrompt, o.PriceAdjMul), out var n)) o.PriceAdjMul = n; }),
            Sw(UiText.VolAdj, () => o.VolumeAdj, v => o.VolumeAdj = v,
                () => { if (float.TryParse(Ask(UiText.VolAdj, UiText.VolPrompt, o.VolumeAdjMul), out var n)) o.VolumeAdjMul = n; }),
            Sw(UiText.AmtAdj, () => o.AmountAdj, v => o.AmountAdj = v,
                () => { if (float.TryParse(Ask(UiText.AmtAdj, UiText.AmtPrompt, o.AmountAdjMul), out var n)) o.AmountAdjMul = n; }),
            Sw(UiText.OI, () => o.OI, v => o.OI = v),
            Sw(UiText.Tdx25, () => o.Tdx25, v => o.Tdx25 = v),
            Sw(UiText.Week, () => o.Day2Week, v => o.Day2Week = v),
            Sw(UiText.Month, () => o.Day2Month, v => o.Day2Month = v),
            Sw(UiText.PreDeal, () => o.FilePreDeal, v => o.FilePreDeal = v),
            Sw(UiText.SrcUtf8, () => o.SrcUtf8, v => o.SrcUtf8 = v),
            Sw(UiText.DstUtf8, () => o.DstUtf8, v => o.DstUtf8 = v)
        });

        var mnuFiles = new ToolStripMenuItem(UiText.MnuFiles);
        mnuFiles.DropDownItems.AddRange(new ToolStripItem[]
        {
            Item(UiText.OpenExDef, () =>
            {
                // Only the text formats taken from exDef have a definition file to open.
                if (Eng.FormatIndex > 4) Open(Eng.ExDefFiles()[Eng.FormatIndexTxt - 1]);
                else Msg(UiText.OpenExDefHint);
            }),
            Item(UiText.OpenCodes, () => Open(Eng.CodesPath)),
            Item(UiText.OpenSplits, () => Open(Eng.SplitsPath)),
            Item(UiText.OpenMy, () => Open(txtMy.Text)),
            Item(UiText.OpenErrData, () => Open(Eng.ErrDataPath)),
            Item(UiText.OpenErrSplits, () => Open(Eng.ErrSplitsPath)),
            Item(UiText.OpenVol, () => Open(Eng.VolPath)),
            Item(UiText.OpenMarkets, () => Open(Eng.MarketsPath))
        });

        var mnuDown = new ToolStripMenuItem(UiText.MnuDown);
        mnuDown.DropDownItems.AddRange(new ToolStripItem[]
        {
            Item(UiText.DownSplits, DownSplits), Item(UiText.DownBlocks, DownBlocks), Item(UiText.OnlineUpdate, Visit)
        });

        var mnuHelp = new ToolStripMenuItem("?");
        mnuHelp.DropDownItems.AddRange(new ToolStripItem[]
        {
            Item(UiText.ViewHelp, Visit), Item(UiText.BuySoft, Visit),
            Item(UiText.About, () => Msg(UiText.AboutBody + Program.VerNumber))
        });

        var menu = new MenuStrip();
        menu.Items.AddRange(new ToolStripItem[] { mnuFormat, mnuUser, mnuOpt, mnuFiles, mnuDown, mnuHelp });
        MainMenuStrip = menu;

        // ① source and ② destination.
        Add(this, new Label { Text = UiText.SrcLabel, AutoSize = true }, 12, 28);
        var lnkHelp = Add(this, new LinkLabel { Text = UiText.HelpHere, AutoSize = true }, 540, 28);
        lnkHelp.LinkClicked += (_, _) => Visit();
        Add(this, cboSrc, 12, 46, 410);
        Btn(this, "...", 426, 45, 32, BrowseSrc, UiText.BrowseSrcTip);
        Btn(this, "×", 462, 45, 32, (_, _) =>
        {
            // Removes the typed source from history and leaves the box empty.
            Eng.SrcHistory.Remove(cboSrc.Text);
            Fill(cboSrc, Eng.SrcHistory, "");
        }, UiText.DelItemTip);
        Btn(this, UiText.Scan, 498, 45, 80, (_, _) => Scan());
        Add(this, lblDst, 12, 76);
        Add(this, cboDst, 12, 94, 410);
        Btn(this, "...", 426, 93, 32, BrowseDst, UiText.BrowseDstTip);

        // The options panel; Scan swaps it for the file list, Back swaps it back.
        Add(this, pnlMain, 12, 126, 600, 222);
        Add(this, pnlList, 12, 126, 600, 222);

        Add(pnlMain, chkNew, 0, 2);
        // Writes TdxNew and the flag for the current format: NewQl for 钱龙, NewTdx for all others.
        // SetFormat setting Checked also fires this handler, which writes the same value back.
        chkNew.CheckedChanged += (_, _) =>
        {
            o.TdxNew = chkNew.Checked;
            if (Eng.FormatIndex == 2) o.NewQl = chkNew.Checked ? 1 : 0;
            else o.NewTdx = chkNew.Checked ? 1 : 0;
        };
        // The path is built from cboDst.Text at click time, not from Eng.Dst.
        Btn(pnlMain, UiText.DelTdxMin, 120, 0, 180, (_, _) =>
            DelData(UiText.DelTdxAsk, Path.Combine(cboDst.Text, "vipdoc"), ".lc1", ".lc5"));
        Btn(pnlMain, UiText.DelQlMin, 306, 0, 230, (_, _) =>
            DelData(UiText.DelQlAsk, Path.Combine(cboDst.Text, "QLDATA", "history"), ".nmn"));

        var fraSplit = Add(pnlMain, new GroupBox { Text = UiText.FraSplit }, 0, 34, 600, 64);
        // Buttons in one GroupBox are mutually exclusive, so at most one SplitMode is checked.
        for (var i = 0; i < 4; i++) Add(fraSplit, optSplit[i], 12 + i * 96, 28);
        // Asks on every click, even when already checked. A null from the prompt leaves
        // SplitDateTip empty.
        optSplit[3].Click += (_, _) => o.SplitDateTip = Ask(UiText.PeriodAdj, UiText.SplitDatePrompt, o.SplitDateTip);
        Btn(fraSplit, UiText.DownSplits, 456, 24, 136, (_, _) => DownSplits());

        Add(pnlMain, chkMulti, 0, 108);
        Add(pnlMain, txtMulti, 80, 106, 50);
        Add(pnlMain, new Label { Text = UiText.MinuteData, AutoSize = true }, 136, 110);
        Add(pnlMain, chkDate, 0, 138);
        Add(pnlMain, txtDate0, 220, 136, 100);
        Add(pnlMain, txtDate1, 330, 136, 100);
        Add(pnlMain, chkMy, 0, 168);
        Add(pnlMain, txtMy, 180, 166, 374);
        Btn(pnlMain, "...", 560, 165, 32, BrowseBlk, UiText.BrowseBlkTip);
        Add(pnlMain, lblPre, 0, 200);
        Add(pnlMain, lblWeek, 200, 200);
        Add(pnlMain, lblMonth, 400, 200);

        Btn(pnlList, UiText.Filter, 0, 0, 110, (_, _) =>
        {
            for (var i = 0; i < lstFiles.Items.Count; i++)
                lstFiles.SetItemChecked(i, VbCompat.MatchAnyLike(Path.GetFileName((string)lstFiles.Items[i]), txtFilter.Text));
        });
        Add(pnlList, txtFilter, 0, 36, 110);
        Btn(pnlList, UiText.SelectAll, 0, 70, 110, (_, _) => CheckAll(true));
        Btn(pnlList, UiText.SelectNone, 0, 106, 110, (_, _) => CheckAll(false));
        Btn(pnlList, UiText.Back, 0, 142, 110, (_, _) => { pnlList.Visible = false; pnlMain.Visible = true; });
        Add(pnlList, lstFiles, 120, 0, 480, 218);

        // Bottom: title, note, status and the run buttons.
        Add(this, lblTitle, 12, 350);
        Add(this, lblNoteTdx, 12, 376);
        Add(this, lblStatus, 12, 396, 324, 36);
        btnStart = Btn(this, UiText.StartConvert, 344, 400, 86, (_, _) => Start());
        // Only sets the engine's abort flag; the worker stops at its next check and returns
        // UiText.UserAbort.
        btnBreak = Btn(this, UiText.Break, 436, 400, 86, (_, _) => Eng.Abort());
        btnBreak.Enabled = false;
        Btn(this, UiText.Exit, 528, 400, 86, (_, _) => Close());
        Controls.Add(menu);

        // Runs last, once every control it writes exists.
        Push();
    }

    /// <summary>Shows the engine's settings in the controls.</summary>
    private void Push()
    {
        var o = Eng.Opt;
        Fill(cboSrc, Eng.SrcHistory, Eng.Src);
        Fill(cboDst, Eng.DstHistory, Eng.Dst);
        // When SplitMode is outside 0–3, no button ends up checked.
        for (var i = 0; i < 4; i++) optSplit[i].Checked = o.SplitMode == i;
        chkMulti.Checked = o.MultiMin;
        txtMulti.Text = o.MultiMinText;
        chkDate.Checked = o.DateFilter;
        txtDate0.Text = o.Date0;
        txtDate1.Text = o.Date1;
        chkMy.Checked = o.MyStocks;
        txtMy.Text = o.MyStocksPath;
        // The colour is stored as an OLE colour value.
        lblStatus.ForeColor = ColorTranslator.FromOle(o.ForeColor);
        // SetFormat comes last because it sets chkNew from the NewQl/NewTdx flags.
        SetFormat(Eng.FormatIndex);
        Hints();
    }

    /// <summary>Copies the typed and checked values into the engine.</summary>
    private void Pull()
    {
        var o = Eng.Opt;
        Eng.Src = cboSrc.Text;
        Eng.Dst = cboDst.Text;
        // Gives −1 when no button is checked.
        o.SplitMode = Array.FindIndex(optSplit, r => r.Checked);
        o.MultiMin = chkMulti.Checked;
        o.MultiMinText = txtMulti.Text;
        o.DateFilter = chkDate.Checked;
        o.Date0 = txtDate0.Text;
        o.Date1 = txtDate1.Text;
        o.MyStocks = chkMy.Checked;
        o.MyStocksPath = txtMy.Text;
    }

    /// <summary>Chooses format i: FormatIndex, FormatIndexTxt, the new-format check, labels and title.</summary>
    private void SetFormat(int i)
    {
        var o = Eng.Opt;
        Eng.FormatIndex = i;
        // Text formats from exDef are 1-based; for example, i=6 gives FormatIndexTxt 2, and
        // built-in formats give 0.
        Eng.FormatIndexTxt = i > 4 ? i - 4 : 0;
        // 钱龙 follows NewQl, every other format NewTdx (as UserStore and CmdLine do).
        o.TdxNew = i == 2 ? o.NewQl != 0 : o.NewTdx != 0;
        chkNew.Text = i == 2 ? UiText.NewQl : UiText.NewTdx;
        chkNew.Checked = o.TdxNew;
        // Index 3 and above are text formats, written from a definition file.
        lblDst.Text = i switch { 0 => UiText.DstTdx, 1 => UiText.DstDad, 2 => UiText.DstQl, _ => UiText.DstTxt };
        lblTitle.Text = i switch
        {
            0 => UiText.TitleTdx, 1 => UiText.TitleDad, 2 => UiText.TitleQl, _ => UiText.TitleTo + fmtNames[i]
        };
        lblNoteTdx.Visible = i == 0;
        // The type test skips the separator at index 4.
        for (var k = 0; k < fmtNames.Count; k++)
            if (mnuFormat.DropDownItems[k] is ToolStripMenuItem m) m.Checked = k == i;
    }

    /// <summary>Converts the checked files of a scan, or else every file under the source, on a worker.</summary>
    internal void Start()
    {
        // Pull comes first so the engine works on what is shown, not on the last saved values.
        Pull();
        UserStore.AddHistory(Eng.SrcHistory, Eng.Src);
        UserStore.AddHistory(Eng.DstHistory, Eng.Dst);
        Fill(cboSrc, Eng.SrcHistory, Eng.Src);
        Fill(cboDst, Eng.DstHistory, Eng.Dst);
        Eng.SelectedFiles.Clear();
        // A visible list means the user scanned: take its checked items; otherwise scan Eng.Src, a
        // single .wdz file or a folder.
        Eng.SelectedFiles.AddRange(pnlList.Visible ? lstFiles.CheckedItems.Cast<string>() : ConvertEngine.ScanWdz(Eng.Src));
        if (Eng.SelectedFiles.Count == 0)
        {
            Msg(UiText.SrcNotFound);
            return;
        }

        btnStart.Enabled = false;
        btnBreak.Enabled = true;
        // The engine's fields are shared with the UI while this runs; the buttons are switched so
        // only Break is available.
        Worker = Task.Run(Eng.ConvertSelected);
        // The continuation runs on a pool thread, so BeginInvoke moves the status update and
        // button reset to the UI thread.
        Worker.ContinueWith(t => BeginInvoke(new Action(() =>
        {
            // An exception from ConvertSelected, such as a writer failing to save, shows its
            // message instead of a result.
            Note(t.IsFaulted ? t.Exception!.InnerException!.Message : t.Result);
            btnStart.Enabled = true;
            btnBreak.Enabled = false;
        })));
    }

    private void Scan()
    {
        lstFiles.Items.Clear();
        // Scans the typed text rather than Eng.Src, and checks every file found.
        foreach (var f in ConvertEngine.ScanWdz(cboSrc.Text)) lstFiles.Items.Add(f, true);
        if (lstFiles.Items.Count == 0)
        {
            Msg(UiText.SrcNotFound);
            return;
        }

        pnlMain.Visible = false;
        pnlList.Visible = true;
    }

    private void CheckAll(bool on)
    {
        for (var i = 0; i < lstFiles.Items.Count; i++) lstFiles.SetItemChecked(i, on);
    }

    /// <summary>Logs in with the stored account, or first asks for one in FrmLogin.</summary>
    private void Login(bool ask)
    {
        // A cancelled or failed dialog leaves the stored account and session unchanged.
        if (ask)
        {
            using var f = new FrmLogin(Eng.UserName, Eng.Password);
            f.ShowDialog(this);
            if (!f.LoginSucceeded) return;
            Eng.UserName = f.UserName;
            Eng.Password = f.Password;
        }

        Note(UiText.LoginChecking);
        // The new session replaces Eng.Server even when login fails.
        var (_, msg, session) = ServerAuth.Login(Eng.UserName, Eng.Password);
        Eng.Server = session;
        Note(msg);
        // Only an interactive login shows a message box; the automatic one in OnShown writes to
        // the status line only.
        if (ask && msg.Length > 0) Msg(msg);
    }

    private void UserInfo()
    {
        var s = Eng.Server;
        Msg(s is { Ok: true } ? s.UserInfo + "\n" + s.Expired : UiText.LoginFirst);
    }

    private void DownSplits()
    {
        // Runs on the UI thread, and non-quiet mode shows any save error in a message box.
        var (_, msg, _) = DataDownload.DownloadSplits(Eng, Note, false);
        Note(msg);
        Msg(msg);
    }

    private void DownBlocks()
    {
        if (MessageBox.Show(this, UiText.BlockConfirm, Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
        var (_, msg) = DataDownload.DownloadBlocks(Eng, Note, false);
        Note(msg);
        Msg(msg);
    }

    /// <summary>Asks, then deletes the files with the given extensions under dir.</summary>
    private void DelData(string ask, string dir, params string[] exts)
    {
        if (MessageBox.Show(this, ask, Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
        // Searches recursively and compares lower-cased extensions, so exts must be lower-case.
        // UiText.Deleted is shown even when the folder does not exist.
        if (Directory.Exists(dir))
            foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                if (exts.Contains(Path.GetExtension(f).ToLowerInvariant())) File.Delete(f);
        Msg(UiText.Deleted);
    }

    private void BrowseSrc(object? sender, EventArgs e)
    {
        using var d = new OpenFileDialog { Filter = UiText.WdzFilter };
        if (d.ShowDialog(this) == DialogResult.OK) cboSrc.Text = d.FileName;
    }

    /// <summary>通达信 and 钱龙 take a folder, the other formats a file.</summary>
    private void BrowseDst(object? sender, EventArgs e)
    {
        // 通达信 (0) and 钱龙 (2) write into a folder tree; all other formats write one file.
        if (Eng.FormatIndex is 0 or 2)
        {
            using var f = new FolderBrowserDialog { SelectedPath = cboDst.Text };
            if (f.ShowDialog(this) == DialogResult.OK) cboDst.Text = f.SelectedPath;
            return;
        }

        // No overwrite prompt, so an existing file can be picked as the destination.
        using var d = new SaveFileDialog { Filter = UiText.AllFilter, OverwritePrompt = false };
        if (d.ShowDialog(this) == DialogResult.OK) cboDst.Text = d.FileName;
    }

    private void BrowseBlk(object? sender, EventArgs e)
    {
        using var d = new OpenFileDialog { Filter = UiText.BlkFilter };
        if (d.ShowDialog(this) == DialogResult.OK) txtMy.Text = d.FileName;
    }

    private void Hints()
    {
        // The hint labels show which merging options are on.
        lblPre.Visible = Eng.Opt.FilePreDeal;
        lblWeek.Visible = Eng.Opt.Day2Week;
        lblMonth.Visible = Eng.Opt.Day2Month;
    }

    /// <summary>Shows an engine note in the status line; notes from the worker go through the UI thread.</summary>
    private void Note(string s)
    {
        // Notes from the worker are posted with BeginInvoke and return at once, so the engine
        // never waits on the UI.
        if (InvokeRequired)
        {
            BeginInvoke(new Action<string>(Note), s);
            return;
        }

        lblStatus.Text = s;
        // Repaints at once, because the UI thread may be busy in a synchronous download while
        // notes arrive.
        lblStatus.Refresh();
    }

    private void Open(string path)
    {
        try
        {
            // On .NET Framework this opens the file with its associated program; a missing file or
            // association shows the error text.
            Process.Start(path);
        }
        catch (Exception e)
        {
            Msg(e.Message);
        }
    }

    private void Visit() => Msg(UiText.Visit + Address);

    private void Msg(string s) => MessageBox.Show(this, s, Text);

    /// <summary>
    /// A null from the prompt becomes "", which the callers' TryParse rejects, so the old value
    /// stays.
    /// </summary>
    private string Ask(string title, string prompt, object value) => InputPrompt.Show(this, title, prompt, value.ToString()) ?? "";

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Auto-login waits until the window is on screen and uses the stored account with no
        // dialog.
        if (Eng.Opt.LogOn) Login(false);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Pull before saving, so edits made since the last run are kept too.
        Pull();
        UserStore.SaveGui(Eng);
        base.OnFormClosing(e);
    }

    /// <summary>An option switch: a click flips it and, when it turns on, asks for its value.</summary>
    private ToolStripMenuItem Sw(string text, Func<bool> get, Action<bool> set, Action? ask = null)
    {
        // Asks for a value only when the switch turns on; Hints then updates the labels for the
        // preset and merging options.
        var m = Item(text, () =>
        {
            set(!get());
            if (get()) ask?.Invoke();
            Hints();
        });
        // The check marks are re-read from Eng.Opt each time the menu opens, so values set by
        // wsPara.txt or UserStore show correctly.
        mnuOpt.DropDownOpening += (_, _) => m.Checked = get();
        return m;
    }

    private static ToolStripMenuItem Item(string text, Action click)
    {
        var m = new ToolStripMenuItem(text);
        m.Click += (_, _) => click();
        return m;
    }

    private static void Fill(ComboBox c, List<string> items, string text)
    {
        // Replaces the list, then sets the text, which need not be one of the items.
        c.Items.Clear();
        c.Items.AddRange(items.ToArray<object>());
        c.Text = text;
    }

    private static T Add<T>(Control parent, T c, int x, int y, int w = 0, int h = 0) where T : Control
    {
        c.Location = new Point(x, y);
        // A width or height of 0 keeps the control's default size.
        if (w > 0) c.Width = w;
        if (h > 0) c.Height = h;
        parent.Controls.Add(c);
        return c;
    }

    private Button Btn(Control parent, string text, int x, int y, int w, EventHandler click, string? tipText = null)
    {
        // Every button is 28 pixels high.
        var b = Add(parent, new Button { Text = text }, x, y, w, 28);
        b.Click += click;
        if (tipText != null) tip.SetToolTip(b, tipText);
        return b;
    }
}
