// Stand-in for the vendor's login and data server, for runs and tests on 127.0.0.1 only.
// It answers GET /login, /splits and /blocks (?user=U&key=K, K = MD5 upper hex of GBK "user,pass")
// for the accounts in dataDir/users.txt ("user,password,expiry,sky" lines), always with the free
// edition stt=0. Split rows come from dataDir/splits.txt, block lists from dataDir/blocks/NAME.txt.
// Start: beldaNorStub PORT DATADIR; it runs until killed.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace StubServer;

public static class Server
{
    private static readonly Encoding Gbk = Encoding.GetEncoding(936);

    public static HttpListener Start(int port, string dataDir)
    {
        var l = new HttpListener();
        l.Prefixes.Add("http://127.0.0.1:" + port + "/");
        l.Start();
        void Next(IAsyncResult ar)
        {
            try
            {
                HttpListenerContext c = l.EndGetContext(ar);
                l.BeginGetContext(Next, null);
                Handle(c, dataDir);
            }
            catch
            {
                // The listener was stopped, or the client went away.
            }
        }

        l.BeginGetContext(Next, null);
        return l;
    }

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), args[1]);
        Console.WriteLine("beldaNorStub on http://127.0.0.1:" + args[0] + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    private static void Handle(HttpListenerContext c, string dataDir)
    {
        string user = c.Request.QueryString["user"] ?? "";
        string key = c.Request.QueryString["key"] ?? "";
        // users.txt: user,password,expiry,sky
        string[]? acc = File.ReadAllLines(Path.Combine(dataDir, "users.txt"), Gbk)
            .Select(s => s.Split(','))
            .FirstOrDefault(a => a.Length >= 4 && a[0] == user && Md5(a[0] + "," + a[1]) == key);
        if (acc == null)
        {
            Reply(c, 403, Gbk.GetBytes("用户名或密码错误。"));
            return;
        }

        switch (c.Request.Url.AbsolutePath.Trim('/'))
        {
            case "login":
                byte[] body = Gbk.GetBytes("user=" + acc[0] + ",exp=" + acc[2] + ",sky=" + acc[3] +
                    ",stt=0,scs=*,sdd1=19900101,sdy=" + acc[2] + ",minlen=16");
                byte[] k = Encoding.ASCII.GetBytes(Md5(acc[1]));
                for (var i = 0; i < body.Length; i++) body[i] ^= k[i % k.Length];
                Reply(c, 200, body);
                break;
            case "splits":
                Reply(c, 200, File.ReadAllBytes(Path.Combine(dataDir, "splits.txt")));
                break;
            case "blocks":
                var text = new StringBuilder();
                foreach (string f in Directory.GetFiles(Path.Combine(dataDir, "blocks"), "*.txt").OrderBy(f => f))
                    text.Append("[" + Path.GetFileNameWithoutExtension(f) + "]\r\n" + File.ReadAllText(f, Gbk).TrimEnd() + "\r\n");
                byte[] raw = Gbk.GetBytes(text.ToString());
                byte[] z = Zlib(raw);
                var framed = new MemoryStream();
                var w = new BinaryWriter(framed);
                w.Write(z.Length);
                w.Write(raw.Length);
                w.Write(z);
                Reply(c, 200, framed.ToArray());
                break;
            default:
                Reply(c, 404, []);
                break;
        }
    }

    private static void Reply(HttpListenerContext c, int status, byte[] body)
    {
        c.Response.StatusCode = status;
        c.Response.ContentLength64 = body.Length;
        c.Response.OutputStream.Write(body, 0, body.Length);
        c.Response.Close();
    }

    private static string Md5(string s)
    {
        using var md5 = MD5.Create();
        return string.Concat(md5.ComputeHash(Gbk.GetBytes(s)).Select(b => b.ToString("X2")));
    }

    private static byte[] Zlib(byte[] data)
    {
        var ms = new MemoryStream();
        ms.WriteByte(0x78);
        ms.WriteByte(0x9C);
        using (var d = new DeflateStream(ms, CompressionMode.Compress, true)) d.Write(data, 0, data.Length);
        uint a = 1, b = 0;
        foreach (byte x in data)
        {
            a = (a + x) % 65521;
            b = (b + a) % 65521;
        }

        ms.Write([(byte)(b >> 8), (byte)b, (byte)(a >> 8), (byte)a], 0, 4);
        return ms.ToArray();
    }
}
