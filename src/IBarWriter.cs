using System.Collections.Generic;

namespace BeldaNor;

/// <summary>各格式写入器的统一接口（通达信 / 钱龙 / 大智慧DAD / 同花顺）。</summary>
internal interface IBarWriter
{
    /// <summary>开始写入某一只证券。</summary>
    void OnSymbol(string symbol, string name);

    /// <summary>写入一批K线。</summary>
    void AddBars(IReadOnlyList<DadBar> bars);

    /// <summary>把缓冲区尚未写出的数据落盘。</summary>
    void Flush();
}
