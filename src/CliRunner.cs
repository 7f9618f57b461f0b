/*
 * Headless command mode: logs in, then downloads splits/blocks or converts the selected files
 * as given on the command line, writing progress to a log file next to the program.
 */

namespace BeldaNor;

internal static class CliRunner
{
    /// <returns>0 = OK; otherwise an error code</returns>
    public static int Run(string command)
    {
        // Settings are layered in order: sidecar files, then the registry (plus wsPara.txt), then
        // the command line last, so its keys win.
        string appRoot = AppPaths.Find();
        var eng = new ConvertEngine(appRoot);
        eng.LoadSidecars();
        CmdLine.LoadRegistry(eng);
        CmdLine.Apply(eng, command);

        string log = Path.Combine(appRoot, "beldaNor_cli.log");
        try
        {
            // The log is emptied on each run, and a failure to write it is ignored.
            File.WriteAllText(log, "");
        }
        catch
        {
        }

        // Each message goes to the log with a time stamp and also into eng.Status.
        void Log(string s)
        {
            try
            {
                File.AppendAllText(log, DateTime.Now.ToString("HH:mm:ss") + " " + s + Environment.NewLine);
            }
            catch
            {
            }

            eng.Status = s;
        }

        Log("login " + eng.UserName);
        (bool loginOk, string loginMsg, ServerSession server) = ServerAuth.Login(eng.UserName, eng.Password);
        eng.Server = server;
        if (!loginOk)
        {
            Log("login failed: " + loginMsg);
            try
            {
                // On a failed login the raw response body, or an empty array when there is none,
                // is saved to beldaNor_login.bin. Up to its first 80 bytes are logged as hex and
                // as GBK text with line breaks flattened.
                byte[] body = server.RawBody ?? [];
                File.WriteAllBytes(Path.Combine(appRoot, "beldaNor_login.bin"), body);
                Log("http bytes=" + body.Length);
                if (body.Length > 0)
                {
                    int show = Math.Min(80, body.Length);
                    Log("hex=" + Convert.ToHexString(body.AsSpan(0, show)));
                    Log("text=" + Gbk.Enc.GetString(body, 0, show).Replace('\r', ' ').Replace('\n', ' '));
                }
            }
            catch (Exception e)
            {
                Log(e.Message);
            }

            // Exit codes: 2 for a failed login, 6 for a failed download, 3 when no source files
            // are found, 4 for an empty destination, and 5 when the conversion does not report
            // completion.
            return 2;
        }

        Log("login ok sky=[" + server.Get("sky") + "] scs=[" + server.Get("scs") + "] stt=[" +
            server.Get("stt") + "] sdy=[" + server.Get("sdy") + "] sdd1=[" + server.Get("sdd1") +
            "] minlen=" + server.MinLen);

        if (string.Equals(eng.CommandCmd, "split_download", StringComparison.OrdinalIgnoreCase))
        {
            eng.SetNote(Log);
            (bool ok, string msg, _) = DataDownload.DownloadSplits(eng, Log, true);
            Log(msg);
            return ok ? 0 : 6;
        }

        if (string.Equals(eng.CommandCmd, "block_download", StringComparison.OrdinalIgnoreCase))
        {
            eng.SetNote(Log);
            (bool ok, string msg) = DataDownload.DownloadBlocks(eng, Log, true);
            Log(msg);
            return ok ? 0 : 6;
        }

        if (eng.SelectedFiles.Count == 0)
        {
            // With no explicit selection, the files found by ScanWdz under Src are converted.
            eng.SelectedFiles.AddRange(ConvertEngine.ScanWdz(eng.Src));
        }

        if (eng.SelectedFiles.Count == 0)
        {
            Log("source not found: " + eng.Src);
            return 3;
        }

        if (string.IsNullOrWhiteSpace(eng.Dst))
        {
            Log("dest empty");
            return 4;
        }

        eng.SetNote(Log);
        Log("convert FormatIndex=" + eng.FormatIndex + " txt=" + eng.FormatIndexTxt);
        string msgs;
        try
        {
            msgs = eng.ConvertSelected();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // A writer that cannot save a symbol stops the conversion with the system's message.
            msgs = e.Message;
        }

        Log(msgs);
        // Settings are written back only on the conversion path, after converting, including when
        // it failed.
        CmdLine.SaveRegistry(eng);
        // Success is detected by UiText.ConvertDone in the engine's messages (DecryptFail holds 完 too).
        return msgs.Contains(UiText.ConvertDone) ? 0 : 5;
    }
}
