/*
 * Collects bars per symbol and appends them to one DAD file, one block per symbol. OnSymbol writes
 * out the previous symbol's bars before it resets, and AddBars filters the incoming bars and
 * removes repeated timestamps. Flush writes the symbol still pending, so callers must call it
 * after the last symbol. Each write updates the block count in the 16-byte file header and moves
 * the trailing end marker so it follows the new block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace BeldaNor;

/// <summary>
/// 将日线、5分钟或1分钟数据写入大智慧 DAD 文件。
/// </summary>
sealed class DadFileWriter : IBarWriter
{
    private readonly ConvertOptions _opt;
    private readonly string _path;
    private readonly int _unknown;
    private readonly int _minFlag;
    private readonly NamedMap _codeChange;
    private string _symbol = "";
    private string _name = "";
    /// <summary>
    /// Holds bars in first-seen order. _time maps each Date, as a string, to that bar's index in
    /// this list.
    /// </summary>
    private readonly List<DadBar> _bars = new();
    private readonly NamedMap _time = new();

    public DadFileWriter(ConvertOptions opt, string path, NamedMap codeChange, int unknown, int minFlag)
    {
        _opt = opt;
        _path = path;
        _codeChange = codeChange;
        _unknown = unknown;
        _minFlag = minFlag;
    }

    public void OnSymbol(string symbol, string name)
    {
        FlushSymbol();
        _symbol = symbol;
        _name = name;
        _bars.Clear();
        _time.Clear();
    }

    public void AddBars(IReadOnlyList<DadBar> bars)
    {
        foreach (var b in bars)
        {
            if (b.Date <= 0) continue;
            // With FilterVol on, a bar whose volume or money is zero or negative is skipped.
            if (_opt.FilterVol && (b.Volume <= 0 || b.Money <= 0)) continue;
            var key = b.Date.ToString();
            var cur = _time.Get(key);
            // A non-empty result means this timestamp was already added. The later bar replaces it
            // but keeps the first bar's position.
            if (cur.Length > 0)
            {
                _bars[int.Parse(cur)] = b;
            }
            else
            {
                _time.Add(key, _bars.Count.ToString());
                _bars.Add(b);
            }
        }
    }

    public void Flush() => FlushSymbol();

    private void FlushSymbol()
    {
        if (_symbol.Length == 0 || _bars.Count == 0) return;

        Directory.CreateDirectory(Path.GetDirectoryName(_path) ?? ".");
        // An existing file of zero length counts as new, so it still gets a header.
        var newFile = !File.Exists(_path) || new FileInfo(_path).Length == 0;
        using var fs = new FileStream(_path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        if (newFile)
        {
            var hdr = new byte[16];
            BitConverter.GetBytes(872159628).CopyTo(hdr, 0);
            BitConverter.GetBytes(_unknown).CopyTo(hdr, 4);
            // Offset 8 holds the number of symbol blocks. It starts at 1, and each later write
            // adds one.
            BitConverter.GetBytes(1).CopyTo(hdr, 8);
            BitConverter.GetBytes(_minFlag >= 1 ? 1 : 0).CopyTo(hdr, 12);
            fs.Write(hdr);
        }
        else
        {
            fs.Seek(8, SeekOrigin.Begin);
            var buf = new byte[4];
            fs.ReadExactly(buf);
            var cnt = BitConverter.ToInt32(buf, 0) + 1;
            fs.Seek(8, SeekOrigin.Begin);
            fs.Write(BitConverter.GetBytes(cnt));
            // Removes the 32-byte end marker from the previous write so the new block follows the
            // last bar. The marker is written again at the end.
            if (fs.Length >= 32) fs.SetLength(fs.Length - 32);
            fs.Seek(0, SeekOrigin.End);
        }

        // header bar
        var first = new byte[32];
        BitConverter.GetBytes(-1).CopyTo(first, 0);
        Gbk.ToBytes(_symbol, 12).CopyTo(first, 4);
        BitConverter.GetBytes(-1513895782).CopyTo(first, 16);
        Gbk.ToBytes(_name, 12).CopyTo(first, 20);
        fs.Write(first);

        foreach (var b in _bars)
        {
            var bar = b;
            // The time shift applies only to the written copy, so the duplicate check in AddBars
            // uses the unshifted Date.
            if (_opt.TimeAdjSave) bar.Date += _opt.TimeAdjSaveSecs;
            var rec = new byte[32];
            // Copies the DadBar struct's bytes into the 32-byte record. MemoryMarshal.Write throws
            // if the struct is larger than the span.
            MemoryMarshal.Write(rec, in bar);
            fs.Write(rec);
        }

        var end = new byte[32];
        BitConverter.GetBytes(-1).CopyTo(end, 0);
        fs.Write(end);
    }
}
