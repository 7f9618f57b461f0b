/*
 * Holds the conversion window's settings as public mutable fields with preset defaults, so callers
 * read and write them directly and no value is checked when it is set.
 */
using System;
using System.Collections.Generic;

namespace BeldaNor
{
    /// <summary>数据转换窗各项参数，运行时状态。</summary>
    internal sealed class ConvertOptions
    {
        // 15 个选项菜单的开关（设置中 mnuOpt 开头的同名键）
        public bool FilterVol;
        /// <summary>
        /// InsertEnd starts on, as do Insert and FilterTime further down; every other switch in
        /// this group starts off.
        /// </summary>
        public bool InsertEnd  = true;
        public bool ChangeCode;
        public bool TimeAdj;
        public bool TimeAdjSave;
        public bool PriceAdj;
        public bool VolumeAdj;
        public bool AmountAdj;
        public bool OI;
        public bool Tdx25;
        public bool Day2Week;
        public bool Day2Month;
        public bool Insert = true;
        public bool FilterTime = true;
        public bool FilePreDeal;

        // 数值参数
        public float PriceAdjMul  = 1f;
        /// <summary>
        /// These multipliers, like PriceAdjMul, default to 1f, so a scaled value stays unchanged
        /// until a caller sets another factor, e.g. 10.5 × 1f = 10.5.
        /// </summary>
        public float VolumeAdjMul = 1f;
        public float AmountAdjMul = 1f;
        /// <summary>
        /// The default of 300 seconds equals five minutes.
        /// </summary>
        public int   InsertSecs   = 300;
        public int   TimeAdjSecs;
        public int   TimeAdjSaveSecs;

        // 复权、日期段与自选股
        public int    SplitMode;
        public bool   SplitDate;
        public bool   DateFilter;
        public string SplitDateTip = "";
        public bool   MyStocks;

        // 编辑栏
        public string Date0 = "2000-01-01";
        /// <summary>
        /// Date1 and Date0 are kept as year-month-day text and are not parsed here.
        /// </summary>
        public string Date1 = "2012-12-31";
        public bool TdxNew = true;
        public bool TdxUnsignedDate = true;
        // 源/目标文本编码：true=UTF8，false=GBK
        public bool SrcUtf8;
        public bool DstUtf8;

        // 命令行与 wsPara.txt 的全部原始键值，包括未处理的键。
        public readonly Dictionary<string, string> Extra = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // 自选股文件、合成分钟数与代码筛选
        public string MyStocksPath = "";
        /// <summary>
        /// The minute count is held as text, not as a number.
        /// </summary>
        public string MultiMinText = "15";
        public string CodeFilter = "*";

        // 其他设置
        public int ForeColor = 0xC08000;
        public int NewQl = 1;
        public int NewTdx = 1;
        public int VarCounts = 20;
        public string UpdateDataByDayPath = "";
        public bool DayCheckedHigh = true;
        public bool DayCheckedLow = true;
        public bool DayCheckedVolume = true;
        public bool DayCheckedAmount = true;
        public bool DayCheckedNoDayDel = true;

        // 启动时登录、分钟合成与文件大小
        public bool   LogOn;
        public bool   MultiMin;
        public int    OptFileSize = 4096000;
    }
}
