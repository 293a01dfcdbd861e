// Stand-in for the package's own Python for Windows, which can't run here: hands its
// arguments on to this machine's python3, each \ turned to / as the Windows Python reads
// them, on the same output and error streams, and exits with python3's exit code.
using System.Diagnostics;
using System.Linq;

internal static class Python
{
    static int Main(string[] args)
    {
        ProcessStartInfo info = new ProcessStartInfo("python3",
            string.Join(" ", args.Select(a => "\"" + a.Replace('\\', '/') + "\"")));
        info.UseShellExecute = false;
        using (Process p = Process.Start(info))
        {
            p.WaitForExit();
            return p.ExitCode;
        }
    }
}
