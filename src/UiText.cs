/*
 * Holds the tool's user-visible strings as constants: window and menu captions, button labels with
 * keyboard mnemonics, file-dialog filters, prompts, and status and error messages, plus the font
 * family that FrmLogin and InputPrompt build their Font from.
 */
namespace BeldaNor;

/// <summary>全局界面字符串表。</summary>
internal static class UiText
{
    /// <summary>
    /// FrmLogin and InputPrompt both pass this family name to new Font at 9 points, so changing it
    /// changes both dialogs.
    /// </summary>
    public const string FontName = "微软雅黑";

    // --- 窗体/菜单标题 ---
    public const string AppTitle = "soldevik wdz格式 日线、分钟数据 转化工具";
    /// <summary>
    /// The circled numbers mark steps: ① is the source, and each of the four ② labels names a
    /// destination, a folder for the two formats that ask for an installation folder and a file for
    /// DAD and text output.
    /// </summary>
    public const string SrcLabel = "①.微盛原始 wdz文件 或 所在文件夹：";
    public const string BrowseSrcTip = "点击这个小按钮，可选择 wdz文件";
    public const string HelpHere = "点此查看帮助";
    public const string Scan = "扫描";
    public const string DelItemTip = "删除对应的列表项";
    public const string DstTdx = "②.通达信的安装文件夹：";
    public const string DstDad = "②.具体的 dad文件名：";
    public const string DstQl = "②.钱龙或金汇朗朗的安装文件夹：";
    public const string DstTxt = "②.请输入一个目标文件名：";
    public const string BrowseDstTip = "点击这个小按钮，可选择文件 或 文件夹";
    public const string NewTdx = "新版通达信";
    public const string NewQl = "新版钱龙格式";
    public const string DelTdxMin = "删除通达信的分钟数据";
    public const string DelQlMin = "彻底删除钱龙的全部 5分钟数据";
    /// <summary>
    /// This caption tells the user to choose no adjustment when browsing K lines in the viewer if
    /// adjusted data was installed.
    /// </summary>
    public const string FraSplit = "复权方式(如复权安装，则通达信中浏览K线时请务必选择“不复权”)";
    public const string RawData = "原始数据";
    public const string PreAdj = "向前复权";
    public const string PostAdj = "向后复权";
    public const string PeriodAdj = "定期复权";
    public const string SplitDatePrompt = "请输入定期复权的起止日期，例如：20050101-20121231";
    public const string DownSplits = "下载权息数据";
    public const string ComposeAs = "合成为";
    public const string MinuteData = "分钟数据";
    public const string DateFilter = "只转化指定日期段内的数据";
    public const string MyStocks = "只转指定文件中的股票";
    public const string BrowseBlkTip = "点击这个小按钮，可选择板块文件";
    public const string StartConvert = "开始转换";
    public const string Break = "中 断";
    public const string Exit = "退  出";
    public const string NoteTdx = "www.datafeed.example-->通达信 lc5文件";

    // --- 左侧按钮（& 为快捷键前缀） ---
    public const string Filter = "&F 筛 选";
    public const string SelectAll = "&A 全部选中";
    public const string SelectNone = "&O 全部不选";
    public const string Back = "&R 返 回";

    // --- 菜单 ---
    public const string MnuFormat = "格式选择";
    public const string MnuUser = "用户登录";
    public const string MnuUserInfo = "查看用户信息";
    public const string MnuBuy = "在线购买";
    public const string MnuOpt = "选项";
    public const string Insert = "自动插值";
    public const string InsertEnd = "自动插值到结束";
    public const string FilterVol = "过滤成交量（成交量为0）";
    public const string FilterTime = "过滤开盘后时间";
    public const string ChangeCode = "更改代码";
    public const string TimeAdj = "时间加减(读入时)";
    public const string TimeSave = "时间加减(存储时)";
    public const string PriceAdj = "价格放大";
    public const string VolAdj = "成交量放大";
    public const string AmtAdj = "成交额放大";
    public const string OI = "成交额为持仓";
    public const string Tdx25 = "通达信最长2.5年";
    public const string Week = "合并为周线";
    public const string Month = "合并为月线";
    public const string PreDeal = "文件预处理";

    /// <summary>
    /// Both time prompts ask for an offset in seconds; the three scale prompts ask for multipliers.
    /// </summary>
    public const string TimeAdjPrompt = "读入时时间加减（秒）";
    public const string TimeSavePrompt = "存储时时间加减（秒）";
    public const string PricePrompt = "价格放大倍数";
    public const string VolPrompt = "成交量放大倍数";
    public const string AmtPrompt = "成交额放大倍数";

    public const string MnuFiles = "相关文件";
    public const string OpenExDef = "打开 转文本定义";
    public const string OpenCodes = "打开 代码对应表";
    public const string OpenSplits = "打开 权息数据";
    public const string OpenMy = "打开 自选股或板块";
    public const string OpenErrData = "打开 错误数据更正";
    public const string OpenErrSplits = "打开 权息数据纠错";
    public const string OpenVol = "打开 成交量对应表";
    public const string OpenMarkets = "打开 各市场时间定义";
    public const string MnuDown = "下载数据";
    public const string DownBlocks = "下载板块数据";
    public const string OnlineUpdate = "在线升级";
    public const string ViewHelp = "查看帮助";
    public const string BuySoft = "软件购买";
    public const string About = "关于";

    public const string FmtTdx = "通达信(lc5)";
    public const string FmtDad = "大智慧DAD(分析家、飞狐)";
    public const string FmtQl = "钱龙格式";
    public const string FmtThs = "同花顺";
    public const string ExitE = "退出(&E)";

    // --- 底部标题 ---
    public const string TitleTdx = "soldevik wdz 转 通达信";
    public const string TitleDad = "soldevik wdz 转 dad格式";
    public const string TitleQl = "soldevik wdz 转 钱龙格式";
    public const string TitleTo = "soldevik wdz 转 ";

    // --- 被开启选项的提示句 ---
    public const string HintPreDeal = "已开启选项：文件预处理";
    /// <summary>
    /// Each hint reports one option that is switched on, matching the PreDeal, Week and Month menu
    /// captions.
    /// </summary>
    public const string HintWeek = "已开启选项：合并为周线";
    public const string HintMonth = "已开启选项：合并为月线";

    public const string LoginChecking = "正在验证用户...";

    // --- 提示信息 ---
    public const string SrcNotFound = "找不到源文件。";

    /// <summary>
    /// Dialog filters alternate a description and a pattern separated by bars, so WdzFilter holds
    /// two choices and BlkFilter three; an odd number of segments makes the dialog reject the
    /// filter.
    /// </summary>
    public const string WdzFilter = "wdz文件(*.wdz)|*.wdz|所有文件(*.*)|*.*";
    public const string AllFilter = "所有文件(*.*)|*.*";
    public const string BlkFilter = "txt文件(*.txt)|*.txt|blk文件(*.blk)|*.blk|所有文件(*.*)|*.*";
    /// <summary>
    /// The two questions match the two delete captions: the first covers one-minute and five-minute
    /// data, the second only five-minute data.
    /// </summary>
    public const string DelTdxAsk = "您要删除“通达信”中的历史 1分钟及 5分钟数据吗？";
    public const string DelQlAsk = "您要删除“钱龙”中的历史 5分钟数据吗？";
    public const string Deleted = "对应数据已删除。";
    public const string BlockConfirm = "下载板块分类数据会覆盖您本机同名的板块文件，是否确定下载？";
    public const string OpenExDefHint = "请先在 格式选择 中选择一个文本格式，然后再点这个菜单，可打开对应文本格式的定义文件。";
    public const string Visit = "请访问：";
    /// <summary>
    /// The newline puts the version label on a second line, and the trailing space separates it
    /// from whatever follows.
    /// </summary>
    public const string AboutBody = "soldevik wdz 转化程序\n版本 ";

    // --- 登录窗口 ---
    public const string Login = "登录";
    public const string User = "用户名(&U):";
    public const string Pass = "密码(&P):";
    public const string Ok = "确定";
    public const string Cancel = "取消";
    public const string SetFree = "设置为免费用户";

    // --- 关键提示句 ---
    public const string LoginFirst = "请先登录，谢谢";
    public const string LoginFirstDot = "请先登录，谢谢。";
    public const string NeedSplitEdition = "如需要复权，请升级到可复权版，谢谢。";

    public const string DownloadingSplits = "正在下载权息数据...";
    public const string SplitsDownFail = "权息数据下载失败。";
    public const string SplitsBadFmt = "权息数据格式不正确，放弃处理。";
    public const string SplitsSaveErr = "权息数据存储时错误：";
    /// <summary>
    /// Shown when the adjustment data was downloaded but could not be saved; it tells the user that
    /// adjustment can still use the copy held in memory.
    /// </summary>
    public const string SplitsMemOnly = "权息已下载到内存（存盘失败，复权仍可使用内存数据）。";
    public const string SplitsDone = "权息数据 下载完毕";

    public const string DownloadingBlocks = "正在下载板块分类...";
    public const string BlocksDownFail = "板块数据下载失败。";
    public const string BlocksUnzipErr = "板块数据解压缩错误。ErrCode=29";
    public const string BlocksDone = "板块存储完毕。";
    public const string BlockSaving = "板块存储：";
    /// <summary>
    /// A CSV header line of six comma-separated columns: code, date, bonus shares per share, rights
    /// shares per share, rights issue price and dividend per share, ending in CR LF.
    /// </summary>
    public const string SplitsHeader = "代码,日期,每股送股,每股配股,配股价,每股红利\r\n";
    public const string ProcessingSplits = "处理权息数据：";

    public const string NeedLogin = "请先登录。";
    public const string NeedEnhance = "如需要合成数据，请升级为增强版。";
    public const string NoTxtPerm = "权限不足，不能转换为txt等格式。";
    public const string SrcFileMissing = "原始文件不存在，请查。";
    public const string UserAbort = "用户中断！";
    public const string ConvertDone = "当前文件安装完毕。";
    public const string Processing = "正在处理：";
    /// <summary>
    /// Reading and OfData are two halves of one message and read correctly only with text placed
    /// between them.
    /// </summary>
    public const string Reading = "正在读取：";
    public const string OfData = " 的数据...";
    public const string DecryptFail = "文件不正确，解密失败。请确认您下载的文件完整，以及您有权处理该文件。";
    public const string WdzCorrupt = "数据不正确，源数据或文件可能被改动！";
    public const string DailyNoTdx = "日线数据，不能 通达信/钱龙/同花顺 直接下载。";
    public const string NoMinPerm = "抱歉，您的用户权限不够，无法处理该分钟数据。";

    public const string SrcUtf8 = "源WDZ中文采用UTF-8编码";
    public const string DstUtf8 = "目标文件采用UTF-8编码";

    /// <summary>
    /// Each head ends with 第 and FileTail begins with 个, so the pair forms a sentence only when a
    /// file count sits between them, as in 第 3 个文件.
    /// </summary>
    public const string PreFileHead = "正在预处理 第 ";
    public const string ProcFileHead = "正在处理 第 ";
    public const string FileTail = " 个文件...  ";
}
