// Stand-in for the SevenZip library, which no package registry serves: only the members that
// frmMain calls. The extraction itself is handed to the 7z command (Debian's p7zip-full).
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace SevenZip
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int percentDone) { PercentDone = percentDone; }
        public int PercentDone { get; private set; }
    }

    public class SevenZipExtractor : IDisposable
    {
        private readonly string archive;
        public event EventHandler<ProgressEventArgs> Extracting;

        public SevenZipExtractor(string archive) { this.archive = LocalPath(archive); }

        // The updater builds its paths with '\\', which the 7z command does not read as a separator.
        private static string LocalPath(string path) { return path.Replace('\\', Path.DirectorySeparatorChar); }

        public void ExtractArchive(string folder)
        {
            ProcessStartInfo info = new ProcessStartInfo("7z", "x -y -bsp1 \"-o" + LocalPath(folder) + "\" \"" + archive + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process p = Process.Start(info))
            {
                // 7z redraws its progress on one line with backspaces, so the percentages are
                // picked from what it has written so far.
                string line = "";
                int c;
                while ((c = p.StandardOutput.Read()) != -1)
                {
                    line += (char)c;
                    Match m = Regex.Match(line, @"(\d+)%");
                    if (m.Success)
                    {
                        Raise(int.Parse(m.Groups[1].Value));
                        line = "";
                    }
                    else if (c == '\n' || c == '\b')
                        line = "";
                }
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new IOException("7z: " + error.Trim());
            }
            Raise(100);
        }

        private void Raise(int percent)
        {
            if (Extracting != null)
                Extracting(this, new ProgressEventArgs(percent));
        }

        public void Dispose() { }
    }
}
