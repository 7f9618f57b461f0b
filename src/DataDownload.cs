/*
 * Fetches splits and block lists from the server with the logged-in user's key, checks their
 * shape, and stores them next to the program. Splits also stay in the engine, so ConvertSelected
 * can use them even when the file write fails. Each method reports progress through note and
 * returns a status message from UiText.
 */
namespace BeldaNor;

/// <summary>权息与板块下载（登录后，用 ServerAuth.Get）。</summary>
internal static class DataDownload
{
    /// <summary>
    /// Rows CODE,YYYYMMDD,送股,配股,配股价,红利 go to eng.SplitsText and, under the header, to the
    /// splits file; a save error keeps them in memory only.
    /// </summary>
    public static (bool ok, string message, string text) DownloadSplits(ConvertEngine eng, Action<string> note, bool quiet)
    {
        note(UiText.DownloadingSplits);
        (bool ok, byte[] body, _) = ServerAuth.Get("splits", eng.UserName, eng.Server?.LoginKey ?? "");
        if (!ok) return (false, UiText.SplitsDownFail, "");
        string[] rows = Gbk.Enc.GetString(body).Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        // One row with a field count other than six rejects the whole download, and neither
        // SplitsText nor the file is touched.
        if (rows.Any(r => r.Split(',').Length != 6)) return (false, UiText.SplitsBadFmt, "");
        note(UiText.ProcessingSplits + rows.Length);
        // Splitting on CR and LF with empty entries removed drops blank lines, so each row is
        // rejoined with a single CRLF.
        string text = string.Concat(rows.Select(r => r + "\r\n"));
        eng.SplitsText = text;
        try
        {
            // Only the file gets the header; SplitsText holds the bare rows, so the engine reads
            // the same rows either way.
            File.WriteAllText(eng.SplitsPath, UiText.SplitsHeader + text, Gbk.Enc);
        }
        catch (Exception e)
        {
            // In quiet mode the save error goes to the note callback, otherwise to a message box.
            if (quiet) note(UiText.SplitsSaveErr + e.Message);
            else MessageBox.Show(UiText.SplitsSaveErr + e.Message);
            // Still counted as success, because the rows are already in eng.SplitsText.
            return (true, UiText.SplitsMemOnly, text);
        }

        return (true, UiText.SplitsDone, text);
    }

    /// <summary>
    /// A framed zlib package of GBK text, "[NAME]" then its symbols; each list goes to Blocks/NAME.txt.
    /// </summary>
    public static (bool ok, string message) DownloadBlocks(ConvertEngine eng, Action<string> note, bool quiet)
    {
        note(UiText.DownloadingBlocks);
        (bool ok, byte[] body, _) = ServerAuth.Get("blocks", eng.UserName, eng.Server?.LoginKey ?? "");
        if (!ok) return (false, UiText.BlocksDownFail);
        // A null result means the framed package did not unzip, and nothing is written.
        byte[]? raw = ZlibUtil.UncompressFramed(body);
        if (raw == null) return (false, UiText.BlocksUnzipErr);
        var map = new NamedMap();
        string name = "";
        foreach (string line in Gbk.Enc.GetString(raw).Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries))
        {
            // A "[NAME]" line starts or resets a list; lines before the first header are dropped
            // because name is still empty. For example, "[A]", "X", "Y" gives A with "X\r\nY\r\n".
            if (line.StartsWith("[") && line.EndsWith("]")) map.Add(name = line[1..^1], "");
            else if (name.Length > 0) map.Add(name, map.Get(name) + line + "\r\n");
        }

        Directory.CreateDirectory(eng.BlocksDir);
        foreach (string n in map.Keys)
        {
            note(UiText.BlockSaving + n);
            // Each list overwrites Blocks/NAME.txt in GBK, with NAME taken as it stands from its
            // header.
            File.WriteAllText(Path.Combine(eng.BlocksDir, n + ".txt"), map.Get(n), Gbk.Enc);
        }

        return (true, UiText.BlocksDone);
    }
}
