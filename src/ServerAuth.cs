namespace BeldaNor;

// SKELETON: the login issue fills it.
internal static class ServerAuth
{
    public static string ServerUrl = "http://www.datafeed.example/";

    public static (bool ok, string message, ServerSession session) Login(string user, string pass) =>
        throw new NotImplementedException();
}
