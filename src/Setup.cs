/*
 * Runs a bundled Python script without a console window, using files unpacked from a zip embedded
 * in the executable or found in a "files" folder beside it. Main asks Files for that folder,
 * starts python.exe on setup\server.py with --window there, drains both output streams and waits
 * for it to exit. A nonzero exit shows the tail of the error output. An exception while finding or
 * starting the files shows advice to unzip or copy the whole folder, and returns 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Reflection;
using System.Windows.Forms;

internal static class Setup
{
    const string Title = "Market TV Pro Setup";

    [STAThread]
    static int Main()
    {
        try
        {
            string files = Files();
            ProcessStartInfo info = new ProcessStartInfo(
                Path.Combine(files, "python\\python.exe"),
                "-B \"setup\\server.py\" --window");
            info.WorkingDirectory = files;
            // Redirecting output needs this false; Process.Start throws otherwise.
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            // Filled from the reader's callback thread and read after exit, so both sides lock it.
            StringBuilder errors = new StringBuilder();
            using (Process p = Process.Start(info))
            {
                // Read, or the output can fill its pipe and the setup would
                // hang instead of finishing.
                p.OutputDataReceived += delegate { };
                p.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e)
                {
                    if (e.Data != null) lock (errors) errors.AppendLine(e.Data);
                };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    string said;
                    lock (errors) said = errors.ToString().Trim();
                    // Keeps only the last 1500 characters, e.g. 4000 characters of errors show
                    // "..." plus the final 1500.
                    if (said.Length > 1500)
                        said = "..." + said.Substring(said.Length - 1500);
                    MessageBox.Show("Setup stopped with a problem.\n\n" + said,
                        Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // The script's exit code becomes the setup's own, 0 meaning success.
                return p.ExitCode;
            }
        }
        catch (Exception e)
        {
            MessageBox.Show("Setup couldn't start: " + e.Message +
                "\n\nUnzip the whole download first, or copy the whole " +
                "\"Market TV Pro Setup\" folder, and run it from there.",
                Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }

    // Where the files are. If the package is inside us, unpack it - once per
    // version, into a folder under our name, and reuse it after that. Failing
    // that, look in a "files" folder next to us, so the files may also be
    // copied and the setup not built into it.
    static string Files()
    {
        Assembly self = Assembly.GetExecutingAssembly();
        using (Stream zip = self.GetManifestResourceStream("files.zip"))
        {
            // No embedded package, so the files must have been copied beside the executable;
            // checking python.exe first gives a clear message instead of a failed start.
            if (zip == null)
            {
                string here = Path.GetDirectoryName(self.Location);
                string copy = Path.Combine(here, "files");
                if (!File.Exists(Path.Combine(copy, "python\\python.exe")))
                    throw new FileNotFoundException("its files folder isn't next to it");
                return copy;
            }
            string stamp;
            using (StreamReader r =
                new StreamReader(self.GetManifestResourceStream("stamp.txt")))
                stamp = r.ReadToEnd().Trim();
            string root = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), "MarketTVPro\\Setup");
            string mine = Path.Combine(root, stamp);
            // The marker is written only after extraction finishes, so an interrupted unpack is
            // redone.
            if (File.Exists(Path.Combine(mine, ".unpacked")))
                return mine;
            Directory.CreateDirectory(root);
            // Clears every folder under root, older stamps and a partial copy of this one alike;
            // folders that are in use are left as they are.
            foreach (string old in Directory.GetDirectories(root))
                try { Directory.Delete(old, true); }
                catch (IOException) { } catch (UnauthorizedAccessException) { }
            using (ZipArchive z = new ZipArchive(zip, ZipArchiveMode.Read))
                z.ExtractToDirectory(mine);
            File.WriteAllText(Path.Combine(mine, ".unpacked"), stamp);
            return mine;
        }
    }
}
