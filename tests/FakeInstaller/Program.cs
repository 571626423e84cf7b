using System;
using System.IO;

/// <summary>
/// Stands for a product's installer: appends "file name|arguments" to the file that
/// FAKE_INSTALLER_LOG names and exits with the code of an "exit=N" argument, else 0.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        string log = Environment.GetEnvironmentVariable("FAKE_INSTALLER_LOG");
        string self = Path.GetFileName(Environment.GetCommandLineArgs()[0]);
        if (!string.IsNullOrEmpty(log))
        {
            File.AppendAllText(log, self + "|" + string.Join(" ", args) + Environment.NewLine);
        }
        foreach (string arg in args)
        {
            if (arg.StartsWith("exit="))
            {
                return int.Parse(arg.Substring(5));
            }
        }
        return 0;
    }
}
