/*
 * Entry point that registers code-page encodings. It runs the command-line converter when VbCompat
 * returns command text; otherwise it opens FrmDad and returns 0.
 */
using System.Text;

namespace BeldaNor;

static class Program
{
    public const int VerNumber = 20260903;
    public const string ExeName = "beldaNor";

    [STAThread]
    static int Main()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var cmd = VbCompat.GetVbCommand();
        if (!string.IsNullOrWhiteSpace(cmd))
            return CliRunner.Run(cmd);

        ApplicationConfiguration.Initialize();
        Application.Run(new FrmDad());
        return 0;
    }
}
