using System.Runtime.InteropServices;

namespace BeldaNor;

/// <summary>大智慧 DAD 记录（32 字节）：Date 为 1970 起的秒数（本地时间按 UTC 记），其后七个 float。</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct DadBar
{
    public int Date;
    public float Open, High, Low, Close, Volume, Money, OI;
}

/// <summary>一行权息数据：代码,日期 与送股、配股、配股价、红利。</summary>
internal sealed class PowerRow
{
    public string SymbolDate = "";
    public int Date;
    public float SongGu, PeiGu, PeiGuJia, HongLi;
}

/// <summary>成交量对应表的一行：代码模式与成交量倍数。</summary>
internal sealed class VolRate
{
    public string Code = "";
    public float Rate;
}
