using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

namespace Maupdate.Tests
{
    // One try of the updater as a user starts it: a fresh install folder, HOME and registry (with
    // the VC runtime's key unless vcRuntime is false), the stand-in update server over a fresh
    // copy of stubs/release, and windows answered through xdotool.
    class Session : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "maupdate-" + Guid.NewGuid().ToString("N"));
        readonly List<string> requests = new List<string>();
        readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly int port;

        public Session(bool serve = true, bool vcRuntime = true)
        {
            string top = bin;
            while (!Directory.Exists(Path.Combine(top, "stubs")))
                top = Path.GetDirectoryName(top.TrimEnd('/'));
            string release = Path.Combine(top, "stubs", "release");
            foreach (string dir in Directory.GetDirectories(release, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(release, Release));
            foreach (string file in Directory.GetFiles(release, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(release, Release));
            Directory.CreateDirectory(Path.Combine(Release, "vc"));
            Directory.CreateDirectory(Install);
            Directory.CreateDirectory(Path.Combine(Root, "home"));
            Directory.CreateDirectory(Path.Combine(Root, "registry", "LocalMachine", vcRuntime ? "software/microsoft/devdiv/vc/servicing/12.0/sp" : ""));
            foreach (string to in new[] { "madownload/Malody.exe", "maupdate/Malody.exe", "vc/vcredist_x86.exe" })
                File.Copy(Path.Combine(bin, "Standin.exe"), Path.Combine(Release, to));
            File.Copy(Path.Combine(bin, "Maupdate.exe"), Path.Combine(Install, "Maupdate.exe"));
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            if (!serve)
                return;
            Process server = Mono(Path.Combine(bin, "UpdateServer.exe"), Release + " " + port, true);
            server.OutputDataReceived += (s, e) => { if (e.Data != null) lock (requests) requests.Add(e.Data); };
            server.BeginOutputReadLine();
            WaitFor(() => Served("serving"));
        }

        public string Install { get { return Path.Combine(Root, "install"); } }
        public string Release { get { return Path.Combine(Root, "release"); } }
        public string Installed(string name) { return Path.Combine(Install, name); }
        public string StandinLog { get { return File.Exists(Installed("standin.log")) ? File.ReadAllText(Installed("standin.log")) : ""; } }

        public void Start(string args = "") { Mono(Installed("Maupdate.exe"), args, false); }

        // Starts the updater and waits until it has started the game and every process of it ended.
        public void RunToGame(string args)
        {
            int games = StandinLog.Split('\n').Count(l => l.StartsWith("Malody.exe"));
            Start(args);
            Xunit.Assert.True(WaitFor(() => StandinLog.Split('\n').Count(l => l.StartsWith("Malody.exe")) > games && !Running), "the game was not started");
        }

        Process Mono(string exe, string args, bool redirect)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = redirect;
            info.EnvironmentVariables["HOME"] = Path.Combine(Root, "home");
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
            return Process.Start(info);
        }

        // The server's request lines from the index-th on.
        public string[] Requests(int index = 0) { lock (requests) return requests.Skip(index).ToArray(); }

        public bool Served(string part) { return Requests().Any(r => r.Contains(part)); }

        public bool Running { get { return Pids(Install).Any(); } }

        public static bool WaitFor(Func<bool> done, int seconds = 30)
        {
            for (Stopwatch sw = Stopwatch.StartNew(); sw.Elapsed.TotalSeconds < seconds; Thread.Sleep(100))
                if (done())
                    return true;
            return false;
        }

        static string Xdotool(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdotool", args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        // The visible window whose title, or a control's text, is exactly name; null when there is none.
        public static string Window(string name)
        {
            return Xdotool("search --onlyvisible --name \"^" + name + "$\"").Split('\n').FirstOrDefault(w => w != "");
        }

        // Clicks the window once at (x, y) inside it, if it is there; true when it was.
        public static bool ClickOnce(string name, int x = 10, int y = 10)
        {
            string window = Window(name);
            if (window != null)
                // The second move makes a motion event even where the pointer already was.
                Xdotool("mousemove --window " + window + " " + x + " " + y + " mousemove_relative 1 1 click 1");
            return window != null;
        }

        // Waits for the window, clicks it and waits until it is gone; a window that has only
        // just shown may miss a click, so it is clicked again.
        public static bool Click(string name, int x = 10)
        {
            string window = null;
            if (!WaitFor(() => (window = Window(name)) != null))
                return false;
            for (int i = 0; i < 10; i++)
            {
                ClickOnce(name, x);
                if (WaitFor(() => Window(name) != window, 2))
                    return true;
            }
            return false;
        }

        // The links are enabled when the update is done, just before the countdown shows.
        public static bool ClickDuringCountdown(string link)
        {
            return WaitFor(() => Window("Start malody after . sec") != null) && ClickOnce(link);
        }

        public static string Md5(string file)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLower();
        }

        static IEnumerable<int> Pids(string part)
        {
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                string cmdline = null;
                try { if (int.TryParse(Path.GetFileName(dir), out pid)) cmdline = File.ReadAllText(dir + "/cmdline"); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
                if (cmdline != null && cmdline.Contains(part))
                    yield return int.Parse(Path.GetFileName(dir));
            }
        }

        public void Dispose()
        {
            foreach (int pid in Pids(Root).ToList())
                try { Process.GetProcessById(pid).Kill(); } catch (Exception) { }
            Thread.Sleep(300);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
