// Plain stand-in for the game and for the VC runtime installer, which this machine lacks.
// Started, it appends its own file name and its arguments to standin.log beside it, and ends.
// Application.StartupPath stays right when it is started by a path with a backslash.
using System;
using System.IO;
using System.Windows.Forms;

namespace Standin
{
    static class Program
    {
        static void Main(string[] args)
        {
            File.AppendAllText(Path.Combine(Application.StartupPath, "standin.log"),
                Path.GetFileName(Application.ExecutablePath) + " " + string.Join(" ", args) + Environment.NewLine);
        }
    }
}
