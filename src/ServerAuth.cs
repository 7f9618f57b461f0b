using System.Net.Http;
using System.Text;

namespace BeldaNor;

/// <summary>登录与数据请求：GET ServerUrl + path?user=U&amp;key=K。</summary>
internal static class ServerAuth
{
    public static string ServerUrl = "http://www.datafeed.example/";

    private static readonly HttpClient Http = new();

    /// <summary>
    /// The key sent is the MD5 of GBK "user,pass"; the reply is the field text XORed with the MD5 of
    /// the password. A refusal is plain GBK text and becomes the message.
    /// </summary>
    public static (bool ok, string message, ServerSession session) Login(string user, string pass)
    {
        var s = new ServerSession { LoginKey = VbMd5.HashHexUpper(Gbk.Enc.GetBytes(user + "," + pass)) };
        (bool ok, byte[] body, string err) = Get("login", user, s.LoginKey);
        s.RawBody = body;
        string plain = "";
        if (ok)
        {
            var work = (byte[])body.Clone();
            CryptoUtil.XorInPlace(work, Encoding.ASCII.GetBytes(VbMd5.HashHexUpper(Gbk.Enc.GetBytes(pass))));
            plain = Gbk.Enc.GetString(work);
        }

        // A reply that does not decrypt to the fields is refused like a plain-text one.
        if (!plain.Contains("sky="))
        {
            s.Message = err;
            return (false, s.Message, s);
        }

        s.DecryptedPlain = plain;
        foreach (string f in plain.Split(',', '\t'))
        {
            int e = f.IndexOf('=');
            if (e > 0) s.Para[f[..e]] = f[(e + 1)..];
        }

        s.Ok = true;
        s.MinLen = s.GetInt("minlen", 16);
        s.UserInfo = s.Get("user");
        s.Expired = s.Get("exp");
        return (true, "", s);
    }

    /// <summary>The reply body (also on an HTTP error); err is its GBK text or the network error.</summary>
    public static (bool ok, byte[] body, string err) Get(string path, string user, string key)
    {
        try
        {
            using HttpResponseMessage r = Http.GetAsync(ServerUrl + path + "?user=" + Uri.EscapeDataString(user) +
                "&key=" + key).GetAwaiter().GetResult();
            byte[] body = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            return (r.IsSuccessStatusCode, body, Gbk.Enc.GetString(body));
        }
        catch (Exception e)
        {
            return (false, [], e.Message);
        }
    }
}
