using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Maupdate.Tests
{
    // Each test starts the updater as a user does, on its own display windows (see Session).
    public class JobTests
    {
        [Fact]
        public void FirstStartCopiesItselfUpdatesAndStartsTheGame()
        {
            using (Session s = new Session())
            {
                s.Start();
                // The Maupdate_t.exe copy appearing while the window shows is how the test sees
                // that the first start copied itself.
                Assert.True(Session.WaitFor(() => Session.Window("Maupdate") != null && File.Exists(s.Installed("Maupdate_t.exe"))));
                Assert.True(Session.WaitFor(() => s.StandinLog.StartsWith("Malody.exe")));
                // Running looks in /proc for any command line holding the install path, so this
                // waits for the updater, its copy and the game alike to end, and then requires the
                // copy to be removed.
                Assert.True(Session.WaitFor(() => !s.Running && !File.Exists(s.Installed("Maupdate_t.exe"))));
                foreach (string file in Directory.GetFiles(Path.Combine(s.Release, "mastatic")).Concat(Directory.GetFiles(Path.Combine(s.Release, "madownload"), "*.exe")))
                    Assert.Equal(Session.Md5(file), Session.Md5(s.Installed(Path.GetFileName(file))));
                Assert.Equal("level data\n", File.ReadAllText(s.Installed("data/level.txt")));
                Assert.Empty(Directory.GetFiles(s.Install, "*.7z*"));
            }
        }

        [Fact]
        public void NewerUpdaterInTheListReplacesItselfAndEnds()
        {
            using (Session s = new Session())
            {
                string newer = Path.Combine(s.Release, "madownload", "Maupdate.exe");
                // Appending a newline changes the MD5, so the list offers an updater unlike the
                // installed one, and the check after the run passes only if the installed file was
                // replaced.
                File.Copy(s.Installed("Maupdate.exe"), newer);
                File.AppendAllText(newer, "\n");
                s.RunToGame("");
                Assert.Equal(Session.Md5(newer), Session.Md5(s.Installed("Maupdate.exe")));
                Assert.Equal("Malody.exe \n", s.StandinLog);
                // Started with m, the old updater ends too once it has started the new one.
                string newest = Path.Combine(s.Release, "maupdate", "Maupdate.exe");
                // A second newline makes this file differ from newer as well; with m the updater
                // reads the maupdate list, as the static-files test sees.
                File.Copy(newer, newest);
                File.AppendAllText(newest, "\n");
                s.RunToGame("m");
                Assert.Equal(Session.Md5(newest), Session.Md5(s.Installed("Maupdate.exe")));
                // Two lines in all means the m run started the game once, not once from the old
                // updater and again from the new one.
                Assert.Equal("Malody.exe \nMalody.exe \n", s.StandinLog);
            }
        }

        [Fact]
        public void StartButtonStartsTheGameOnceAndEnds()
        {
            using (Session s = new Session())
            {
                s.Start("m");
                // Clicking Start during the countdown must start the game, and the exact log shows
                // that it was not started a second time.
                Assert.True(Session.ClickDuringCountdown("Start"));
                Assert.True(Session.WaitFor(() => !s.Running));
                Assert.Equal("Malody.exe \n", s.StandinLog);
            }
        }

        [Fact]
        public void StaticFilesAreFetchedAgainOnlyWhenTheirHashChanges()
        {
            using (Session s = new Session())
            {
                s.RunToGame("m");
                // Counting the lines first lets Requests(before) hold only the next run's lines.
                int before = s.Requests().Length;
                s.RunToGame("m");
                Assert.Contains(s.Requests(before), r => r.Contains("/file/maupdate.json"));
                Assert.DoesNotContain(s.Requests(before), r => r.Contains("static.pak"));
                // The server builds the list's MD5 from the folder, so changing the file makes the
                // next run fetch it again.
                File.WriteAllText(Path.Combine(s.Release, "mastatic", "static.pak"), "changed");
                before = s.Requests().Length;
                s.RunToGame("m");
                Assert.Contains(s.Requests(before), r => r.Contains("static.pak"));
                Assert.Equal("changed", File.ReadAllText(s.Installed("static.pak")));
                // A download that does not match the list's MD5 is neither installed nor remembered.
                File.WriteAllText(Path.Combine(s.Release, "mastatic", "static.pak"), "tampered");
                // A mastatic.json is served in place of the built list, so the listed hash no
                // longer matches the download.
                File.WriteAllText(Path.Combine(s.Release, "mastatic.json"), "{\"code\":0,\"data\":[{\"hash\":\"" + new string('0', 32)
                    + "\",\"name\":\"static.pak\",\"file\":\"http://updates.example/file/mastatic/static.pak\"}]}");
                before = s.Requests().Length;
                // Each run shows an error box that OK closes; two static.pak requests mean the
                // file was tried again on the second run, and the installed copy keeps its earlier
                // text.
                for (int i = 0; i < 2; i++)
                {
                    s.Start("m");
                    Assert.True(Session.Click("OK"));
                    Assert.True(Session.WaitFor(() => !s.Running));
                }
                Assert.Equal(2, s.Requests(before).Count(r => r.Contains("static.pak")));
                Assert.Equal("changed", File.ReadAllText(s.Installed("static.pak")));
            }
        }

        [Fact]
        public void UnreachableServerShowsBothErrorsAndEnds()
        {
            using (Session s = new Session(serve: false))
            {
                // With no server, nothing listens on the proxy port; the first OK closes one
                // error, an ERROR window must follow, and the updater then ends without starting
                // the game.
                s.Start("m");
                Assert.True(Session.Click("OK"));
                Assert.True(Session.WaitFor(() => Session.Window("ERROR") != null));
                Assert.True(Session.Click("OK"));
                Assert.True(Session.WaitFor(() => !s.Running));
                Assert.Equal("", s.StandinLog);
            }
        }

        [Fact]
        public void BrokenLinkShowsTheDownloaderErrorAndTheUpdateGoesOn()
        {
            using (Session s = new Session())
            {
                // '#' cuts the link short, so the server answers it with 404.
                File.WriteAllText(Path.Combine(s.Release, "madownload", "broken#.pak"), "x");
                s.Start("m");
                // The OK closes the downloader's error; the game still starts, and data/level.txt
                // shows that the rest of the update was installed.
                Assert.True(Session.Click("OK"));
                Assert.True(Session.WaitFor(() => s.StandinLog.StartsWith("Malody.exe")));
                Assert.Contains(s.Requests(), r => r.EndsWith(" 404"));
                Assert.True(File.Exists(s.Installed("data/level.txt")));
            }
        }

        [Fact]
        public void RunningGameIsKilledOnYesAndKeptOnNo()
        {
            using (Session s = new Session())
            {
                // A copy of sleep named malody acts as the running game; it lies under Root but
                // outside the install folder, so Running ignores it while Dispose still kills it.
                string game = Path.Combine(s.Root, "malody");
                File.Copy("/bin/sleep", game);
                // chmod is awaited so that the copy is executable before it starts; the argument
                // keeps it alive for 60 seconds.
                Process.Start("chmod", "+x " + game).WaitForExit();
                Process running = Process.Start(game, "60");
                s.Start("m");
                // On No the updater ends without its main window and leaves the game running.
                Assert.True(Session.Click("No"));
                Assert.True(Session.WaitFor(() => !s.Running));
                Assert.Null(Session.Window("Maupdate"));
                Assert.False(running.HasExited);
                s.Start("m");
                Assert.True(Session.Click("Yes"));
                Assert.True(Session.WaitFor(() => running.HasExited));
                Assert.True(Session.WaitFor(() => Session.Window("Maupdate") != null));
                // Started with m, no Maupdate_t.exe copy may exist once the main window shows.
                Assert.False(File.Exists(s.Installed("Maupdate_t.exe")));
            }
        }

        [Fact]
        public void NaLinkDownloadsThenUpdatesNw()
        {
            using (Session s = new Session())
            {
                s.Start("m");
                Assert.True(Session.ClickDuringCountdown("Download NA"));
                Assert.True(Session.WaitFor(() => !s.Running));
                // The first click must fetch the nadownload list and install nw.exe matching its
                // release copy.
                Assert.True(s.Served("nadownload.json"));
                Assert.Equal(Session.Md5(Path.Combine(s.Release, "nadownload", "nw.exe")), Session.Md5(s.Installed("nw.exe")));
                int before = s.Requests().Length;
                // With nw.exe installed, the same link must use the naupdate list and request
                // nothing from nadownload.
                s.Start("m");
                Assert.True(Session.ClickDuringCountdown("Download NA"));
                Assert.True(Session.WaitFor(() => s.Requests(before).Any(r => r.Contains("naupdate.json"))));
                Assert.DoesNotContain(s.Requests(before), r => r.Contains("nadownload"));
            }
        }

        [Fact]
        public void VcRuntimeIsInstalledOnTheQuestionWhenItIsMissingAndOnTheLink()
        {
            using (Session s = new Session(vcRuntime: false))
            {
                s.Start("m");
                Assert.True(Session.Click("Yes"));
                Assert.True(Session.WaitFor(() => s.StandinLog.Contains("vcredist_x86.exe /qb")));
                Assert.True(s.Served("/file/vc/vcredist_x86.exe"));
                // The link runs the installer a second time, counted as two identical lines,
                // before the Complete! window.
                Assert.True(Session.ClickDuringCountdown("Install VC runtime"));
                Assert.True(Session.WaitFor(() => s.StandinLog.Split('\n').Count(l => l == "vcredist_x86.exe /qb") == 2));
                Assert.True(Session.WaitFor(() => Session.Window("Complete!") != null));
            }
        }

        [Fact]
        public void JsonpWritesTheManifestOnYesAndNothingOnNo()
        {
            // No server is needed, because jsonp lists the install folder's files instead of
            // updating.
            using (Session s = new Session(serve: false))
            {
                foreach (string name in new[] { "a.dll", "B.PAK", "c.nw", "notes.txt" })
                    File.WriteAllText(s.Installed(name), name);
                s.Start("jsonp");
                // No must end the updater without writing update.json; after Yes, the OK closes
                // the box that follows.
                Assert.True(Session.Click("No"));
                Assert.True(Session.WaitFor(() => !s.Running));
                Assert.False(File.Exists(s.Installed("update.json")));
                s.Start("jsonp");
                Assert.True(Session.Click("Yes"));
                Assert.True(Session.Click("OK"));
                string json = File.ReadAllText(s.Installed("update.json"));
                // Names are lower-cased in both the name and the link, so B.PAK must appear as
                // b.pak.
                foreach (string name in new[] { "a.dll", "B.PAK", "c.nw", "Maupdate.exe" })
                    Assert.Contains("{\"hash\":\"" + Session.Md5(s.Installed(name)) + "\",\"name\":\"" + name.ToLower()
                        + "\",\"file\":\"http://cn.updates.example/file/" + name.ToLower() + "\"}", json);
                // Splitting on the hash key and subtracting one counts the entries, so with four
                // expected, notes.txt must be left out.
                Assert.Equal(4, json.Split(new[] { "\"hash\"" }, System.StringSplitOptions.None).Length - 1);
                // No comma after the last entry: JSON allows none.
                Assert.EndsWith("\"}]}", json);
            }
        }

        [Fact]
        public void CloseLabelEndsTheCopyAndClearsIt()
        {
            using (Session s = new Session())
            {
                s.Start();
                Assert.True(Session.WaitFor(() => File.Exists(s.Installed("Maupdate_t.exe"))));
                // xdotool cannot match the × label's title, so it is clicked beside the _ label.
                Assert.True(Session.Click("_", 38));
                // The click must end the updater, which then removes the copy it made on this
                // first start.
                Assert.True(Session.WaitFor(() => !s.Running && !File.Exists(s.Installed("Maupdate_t.exe"))));
            }
        }

        [Fact]
        public void CommandReachesTheGameAndItsReplyReachesCallBack()
        {
            // This listener plays the game side, and MSocket runs inside the test process with no
            // Session.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 28571);
            listener.Start();
            try
            {
                string reply = null;
                ManualResetEvent replied = new ManualResetEvent(false);
                // CallBack is static and set before connecting; it stores each reply and signals
                // the event.
                MSocket.CallBack = text => { reply = text; replied.Set(); return text; };
                Assert.True(MSocket.connectMalody());
                using (TcpClient game = listener.AcceptTcpClient())
                {
                    Assert.True(MSocket.SendStringCmd("play"));
                    byte[] buffer = new byte[1024];
                    int n = game.GetStream().Read(buffer, 0, buffer.Length);
                    // The command arrives as 32 upper-case hex characters, a bar, and the command
                    // text.
                    Assert.Matches("^[0-9A-F]{32}\\|play$", Encoding.Default.GetString(buffer, 0, n));
                    foreach (string text in new[] { "ok", "go" })
                    {
                        // Resetting before each write stops the second wait from passing on the
                        // first reply; each two-byte reply must reach CallBack unchanged within 5
                        // seconds.
                        replied.Reset();
                        game.GetStream().Write(Encoding.Default.GetBytes(text), 0, 2);
                        Assert.True(replied.WaitOne(5000));
                        Assert.Equal(text, reply);
                    }
                }
            }
            finally
            {
                // Stopping in finally frees the fixed port even when an assertion fails.
                listener.Stop();
            }
        }
    }
}
