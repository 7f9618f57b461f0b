// SKELETON: the login issue fills it.
namespace StubServer;

public static class Server
{
    public static System.Net.HttpListener Start(int port, string dataDir) => throw new NotImplementedException();

    public static void Main(string[] args) { }
}
