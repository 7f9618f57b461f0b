using System;
using System.Collections.Generic;

namespace BeldaNor
{
    /// <summary>数据转换窗各项参数 (START_ANYSDAY)，运行时状态。</summary>
    internal sealed class ConvertOptions
    {
        // 15 个普通复选项（ini[START_ANYSDAY] 同名键位）
        public bool FilterVol;
        /// <summary>
        /// InsertEnd and Insert default to on, unlike the other switches, which start off.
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
        public float VolumeAdjMul = 1f;
        public float AmountAdjMul = 1f;
        /// <summary>
        /// The insert interval is in seconds, so the default of 300 is five minutes.
        /// </summary>
        public int   InsertSecs   = 300;
        public int   TimeAdjSecs;
        public int   TimeAdjSaveSecs;

        // 分时合并/按年分开
        public int    SplitMode;
        public bool   SplitDate;
        public bool   DateFilter;
        public string SplitDateTip = "";
        public bool   MyStocks;

        // 编辑栏
        public string Date0 = "2000-01-01";
        public string Date1 = "2012-12-31";
        public bool TdxNew = true;
        public bool TdxUnsignedDate = true;
        // 源/目标文本编码：true=UTF8，false=GBK
        public bool SrcUtf8;
        public bool DstUtf8;

        // 保留未知的 ini 键，避免回写 tdx.ini 时抹掉用户配置。
        public readonly Dictionary<string, string> Extra = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // 公式选项卡/脚本路径
        public string MyStocksPath = "";
        public string MultiMinText = "15";
        public string CodeFilter = "*";

        // 公式类内部设置页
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

        // 数据文件预处理复选
        public bool   LogOn;
        public bool   MultiMin;
        public int    OptFileSize = 4096000;
    }
}
