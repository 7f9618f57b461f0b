namespace BeldaNor;

// SKELETON: the login issue fills it.
internal static class DataDownload
{
    public static (bool ok, string message, string text) DownloadSplits(ConvertEngine eng, Action<string> note, bool quiet) =>
        throw new NotImplementedException();

    public static (bool ok, string message) DownloadBlocks(ConvertEngine eng, Action<string> note, bool quiet) =>
        throw new NotImplementedException();
}
