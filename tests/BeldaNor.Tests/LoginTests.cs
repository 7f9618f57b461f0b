using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BeldaNor.Tests;

/// <summary>Login, split and block download in command mode against the stand-in server.</summary>
public class LoginTests
{
    private static string At(string name) => Path.Combine(AppPaths.Root, name);

    /// <summary>
    /// Binding port 0 lets the system choose a free port, which is read back and released for the
    /// server.
    /// </summary>
    private static int FreePort()
    {
        var t = new TcpListener(IPAddress.Loopback, 0);
        t.Start();
        int port = ((IPEndPoint)t.LocalEndpoint).Port;
        t.Stop();
        return port;
    }

    private static string StubData()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(d.FullName, "stubs", "data"))) d = d.Parent!;
        return Path.Combine(d.FullName, "stubs", "data");
    }

    /// <summary>
    /// Wraps the shutdown of either kind of server so that a using block ends it.
    /// </summary>
    private sealed class Stop(Action stop) : IDisposable
    {
        public void Dispose() => stop();
    }

    /// <summary>
    /// The stand-in in its own process: in this one the test's code-page provider breaks HttpListener
    /// under Mono (its request URI builder asks the provider for code page 0).
    /// </summary>
    private static IDisposable Stub(int port, string dataDir)
    {
        string exe = Path.Combine(AppContext.BaseDirectory, "beldaNorStub.exe");
        var p = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{dataDir}\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        p!.StandardOutput.ReadLine(); // printed once it listens
        return new Stop(() =>
        {
            p.Kill();
            p.WaitForExit();
            p.Dispose();
        });
    }

    /// <summary>Runs the command mode against a server on a free port; returns the exit code and the log.</summary>
    private static (int code, string log) Run(Func<int, IDisposable> server, string pass, string cmd)
    {
        int port = FreePort();
        using IDisposable l = server(port);
        // ServerUrl points the client at the chosen local port, and cmd picks the download to run
        // after login.
        int code = CliRunner.Run("M_USER_NAME=meldezo.net,M_USER_PW=" + pass + ",ServerUrl=http://127.0.0.1:" + port + "/,cmd=" + cmd);
        return (code, File.ReadAllText(At("beldaNor_cli.log")));
    }

    private static (int code, string log) RunStub(string dataDir, string pass, string cmd) =>
        Run(p => Stub(p, dataDir), pass, cmd);

    [Fact]
    public void Split_download_logs_in_and_saves_the_rows()
    {
        // An existing wsSplits.txt is kept and written back afterwards; if there was none, the new
        // one is deleted.
        byte[]? keep = File.Exists(At("wsSplits.txt")) ? File.ReadAllBytes(At("wsSplits.txt")) : null;
        try
        {
            var (code, log) = RunStub(StubData(), "1111", "split_download");
            Assert.Equal(0, code);
            Assert.Contains("login ok sky=[FREESKY] scs=[*] stt=[0]", log);
            Assert.Contains(UiText.SplitsDone, log);
            string saved = Gbk.ReadFile(At("wsSplits.txt"));
            // The saved file begins with the fixed header and keeps the rows in CRLF lines.
            Assert.StartsWith(UiText.SplitsHeader + "SH600000,20230719,0,0,0,0.38\r\n", saved);
            Assert.Contains("SZ000001,20230614,0,0,0,0.285\r\n", saved);
        }
        finally
        {
            if (keep != null) File.WriteAllBytes(At("wsSplits.txt"), keep);
            else File.Delete(At("wsSplits.txt"));
        }
    }

    [Fact]
    public void Block_download_writes_one_file_per_block()
    {
        // Each block becomes Blocks/NAME.txt; deleting first makes sure the file checked was
        // written by this run.
        string file = Path.Combine(At("Blocks"), "沪深300.txt");
        File.Delete(file);
        var (code, log) = RunStub(StubData(), "1111", "block_download");
        Assert.Equal(0, code);
        Assert.Contains(UiText.BlockSaving + "深证成指", log);
        Assert.Equal("SH600000\r\nSH600519\r\n", Gbk.ReadFile(file));
        Assert.Equal("SZ000001\r\nSZ000002\r\n", Gbk.ReadFile(Path.Combine(At("Blocks"), "深证成指.txt")));
        File.Delete(file);
        File.Delete(Path.Combine(At("Blocks"), "深证成指.txt"));
    }

    [Fact]
    public void Wrong_password_ends_with_2_and_keeps_the_refusal()
    {
        // Deleting the saved reply first makes sure the file checked holds this run's refusal.
        File.Delete(At("beldaNor_login.bin"));
        var (code, log) = RunStub(StubData(), "2222", "split_download");
        Assert.Equal(2, code);
        byte[] refusal = Gbk.Enc.GetBytes("用户名或密码错误。");
        Assert.Equal(refusal, File.ReadAllBytes(At("beldaNor_login.bin")));
        Assert.Contains("hex=" + BitConverter.ToString(refusal).Replace("-", ""), log);
        Assert.Contains("text=用户名或密码错误。", log);
        // After a refused login no split download is started.
        Assert.DoesNotContain(UiText.DownloadingSplits, log);
    }

    [Fact]
    public void Split_rows_in_a_bad_format_end_with_6()
    {
        string dir = TestData.TempDir();
        File.WriteAllText(Path.Combine(dir, "users.txt"), "meldezo.net,1111,20991231,SKY\r\n");
        // The second row has only three fields, so the download ends with 6 and wsSplits.txt stays
        // as it was, or stays absent.
        File.WriteAllText(Path.Combine(dir, "splits.txt"), "SH600000,20230719,0,0,0,0.38\r\nSH600519,20230630,0.5\r\n");
        byte[]? keep = File.Exists(At("wsSplits.txt")) ? File.ReadAllBytes(At("wsSplits.txt")) : null;
        var (code, log) = RunStub(dir, "1111", "split_download");
        Assert.Equal(6, code);
        Assert.Contains(UiText.SplitsBadFmt, log);
        Assert.Equal(keep, File.Exists(At("wsSplits.txt")) ? File.ReadAllBytes(At("wsSplits.txt")) : null);
    }

    /// <summary>A raw TCP server of the test's own: login answers the given body, blocks answer junk.</summary>
    private static IDisposable Junk(int port, byte[] login)
    {
        // Serves each connection in turn: reads the request line, skips headers up to the blank
        // line, then answers 200 with Connection: close.
        var t = new TcpListener(IPAddress.Loopback, port);
        t.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                using TcpClient c = await t.AcceptTcpClientAsync();
                NetworkStream s = c.GetStream();
                var r = new StreamReader(s);
                bool isLogin = r.ReadLine().Contains("/login?");
                while (r.ReadLine() is { Length: > 0 })
                {
                }

                // The block reply frames its ints as BinaryWriter does: a compressed length of 20
                // and a raw length of 100, followed by only four bytes that are not zlib data.
                byte[] b = isLogin ? login : [20, 0, 0, 0, 100, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF];
                byte[] h = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + b.Length + "\r\nConnection: close\r\n\r\n");
                s.Write(h, 0, h.Length);
                s.Write(b, 0, b.Length);
            }
        });
        // Stopping the listener makes the pending accept fail, which ends the loop.
        return new Stop(t.Stop);
    }

    [Fact]
    public void Login_reply_without_fields_fails_and_a_block_package_that_does_not_unpack_ends_with_6()
    {
        byte[] fields = Gbk.Enc.GetBytes("sky=K,stt=0");
        // Plain fields, not XORed, don't decrypt to text holding "sky=", so the login is refused
        // with 2.
        Assert.Equal(2, Run(p => Junk(p, fields), "1111", "block_download").code);

        // XOR with the MD5 hex of the password is its own inverse, so the client recovers
        // "sky=K,stt=0", logs in, and then fails on the block package.
        CryptoUtil.XorInPlace(fields, Encoding.ASCII.GetBytes(VbMd5.HashHexUpper(Gbk.Enc.GetBytes("1111"))));
        var (code, log) = Run(p => Junk(p, fields), "1111", "block_download");
        Assert.Equal(6, code);
        Assert.Contains("login ok sky=[K]", log);
        Assert.Contains(UiText.BlocksUnzipErr, log);
    }
}
