/*
 * Locates the program's data directory and reads and writes per-user settings in the registry.
 * FindRoot tries the executable's directory, then AppContext.BaseDirectory without its trailing
 * backslash, then the current directory, and returns the first that holds wsMarkets.txt, wszEX.dll
 * or an exDef folder. If none matches, it walks up from the base directory, and finally falls back
 * to the first candidate. Root is computed when the type is first used and changes only through
 * Refresh. Settings sit under the registry key that VB's SaveSetting uses. GetSetting returns the
 * default on a missing key, a missing value or any error, and SaveSetting drops errors silently.
 */
using Microsoft.Win32;

namespace BeldaNor;

#pragma warning disable CA1416

internal static class AppPaths
{
    public const string RegApp = "beldaNor_TDX";
    public const string RegSection = "Para";

    public static string Root { get; private set; } = FindRoot();

    public static string Find()
    {
        return Root;
    }

    public static void Refresh()
    {
        Root = FindRoot();
    }

    private static string FindRoot()
    {
        var candidates = new List<string>();
        try
        {
            string exe = Environment.ProcessPath;
            if (!string.IsNullOrEmpty(exe))
            {
                string dir = Path.GetDirectoryName(exe);
                if (!string.IsNullOrEmpty(dir))
                {
                    candidates.Add(dir);
                }
            }
        }
        catch
        {
        }

        candidates.Add(AppContext.BaseDirectory.TrimEnd('\\'));
        candidates.Add(Directory.GetCurrentDirectory());
        foreach (string dir in candidates)
        {
            if (LooksLikeAppDir(dir))
            {
                return dir;
            }
        }

        for (var di = new DirectoryInfo(AppContext.BaseDirectory); di != null; di = di.Parent)
        {
            if (LooksLikeAppDir(di.FullName))
            {
                return di.FullName;
            }
        }

        // No marker was found anywhere. The list is never empty because the base directory is
        // always added, so this is the executable's folder when it could be read, otherwise the
        // base directory.
        return candidates[0];
    }

    private static bool LooksLikeAppDir(string dir)
    {
        return File.Exists(Path.Combine(dir, "wsMarkets.txt")) ||
               File.Exists(Path.Combine(dir, "wszEX.dll")) ||
               Directory.Exists(Path.Combine(dir, "exDef"));
    }

    public static string Combine(params string[] parts)
    {
        // Root is placed in front of the parts, so Combine("exDef", "a.txt") gives
        // Root\exDef\a.txt.
        return Path.Combine(new[] { Root }.Concat(parts).ToArray());
    }

    public static string GetSetting(string name, string def)
    {
        try
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(
                "Software\\VB and VBA Program Settings\\" + RegApp + "\\" + RegSection);
            return key?.GetValue(name)?.ToString() ?? def;
        }
        catch
        {
            return def;
        }
    }

    public static void SaveSetting(string name, string value)
    {
        try
        {
            using RegistryKey key = Registry.CurrentUser.CreateSubKey(
                "Software\\VB and VBA Program Settings\\" + RegApp + "\\" + RegSection);
            key?.SetValue(name, value);
        }
        catch
        {
        }
    }
}
