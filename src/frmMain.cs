/*
 * Runs a borderless WinForms updater window that keeps the files in its startup folder matched to
 * JSON manifests. On load it may run the vcredist installer, then starts a worker thread. That
 * thread first syncs static files, tracked by name and hash in user settings, and then syncs the
 * main manifest, downloading each entry whose MD5 differs and extracting .7z downloads into the
 * startup folder. Worker threads reach the UI only through Invoke, via updateStatus and Value.
 * After a sync, the countdown thread starts the main executable three seconds later unless
 * actionBreak has been set.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Drawing;
using SevenZip;
using System.Resources;
using System.Drawing.Drawing2D;


namespace Maupdate
{
    public partial class frmMain : Form
    {
        #region 页面代码
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ReleaseCapture();
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetTickCount();
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF012;
        public const int HTCAPTION = 0x0002;
        /// <summary>
        /// Manifest endpoints. madownload is used when the main executable is missing and maupdate
        /// otherwise. The na pair is chosen by whether nw.exe exists, and mastatic lists the static
        /// files.
        /// </summary>
        private string maupdatejson = "http://updates.example/file/maupdate.json";
        private string naupdatejson = "http://updates.example/file/naupdate.json";
        private string madownloadjson = "http://updates.example/file/madownload.json";
        private string nadownloadjson = "http://updates.example/file/nadownload.json";
        private string sfdownloadjson = "http://updates.example/file/mastatic.json";
        private ResourceManager rm = new ResourceManager(typeof(frmMain));
        private SevenZipExtractor sz;
        /// <summary>
        /// updatet runs downloads and installs, and colddownt runs the countdown. Each is replaced
        /// by a new Thread before reuse, because a Thread can be started only once.
        /// </summary>
        private Thread updatet;
        private Thread colddownt;
        /// <summary>
        /// Cancels the countdown. It is set by the start click and for the whole of each updateJson
        /// or vcredist run, and updateJson leaves it equal to its after argument.
        /// </summary>
        private bool actionBreak = false;
        /// <summary>
        /// Byte length of the current download, set by downloadUpdate before it starts updating
        /// Value.
        /// </summary>
        private int Maximum;
        private int _val;
        //color define
        private Color BgColor = Color.FromArgb(10,17,23);
        private Color ClientColor = Color.FromArgb(10, 17, 23);
        private Color HoverColor = Color.FromArgb(20, 27, 33);
        private Color SubItemColor = Color.FromArgb(10, 17, 23);
        private Color SubAreaColor = Color.FromArgb(10, 17, 23);
        private Color SubClientColor = Color.White;
        public int Value
        {
            get
            {
                return _val;
            }
            // Scales the bar to panel1's width and keeps it between 1 and that width. For example,
            // with Maximum 200000, a value of 50000 and a 400 px panel, the ratio 0.25 gives 100
            // px. The width is applied through Invoke because downloads call this from worker
            // threads.
            private set
            {
                _val = value;
                double ratio = (double)_val / Maximum;
                double width = panel1.Width * ratio;
                if (width == 0)
                    width = 1;
                if (width > panel1.Width)
                    width = panel1.Width;
                Invoke(new Action(() => pbProgressbar.Width = (int)width));
            }
        }
        /// <summary>
        /// Runs on colddownt. The loop spins for 3000 ms, rewriting the remaining-seconds label,
        /// and exits early once actionBreak turns true.
        /// </summary>
        public void actionDone()
        {
            Invoke(new Action(() => cmdStartMalody.Visible = true));
            Application.DoEvents();
            Stopwatch sw = Stopwatch.StartNew();
            sw.Start();
            while (sw.ElapsedMilliseconds < 3000 && !actionBreak)
            {
                // Elapsed.Seconds counts whole seconds, so at 1.4 s the label shows 2.
                updateStatus("Start malody after " + (3 - sw.Elapsed.Seconds) + " sec");
            }
            sw.Stop();
            if (!actionBreak)
                cmdStartMalody_Click(cmdStartMalody,null);
        }
        /// <summary>
        /// Checks for a child key named name under subkey, ignoring case. Any exception, including
        /// the null that OpenSubKey returns for a missing subkey, gives false.
        /// </summary>
        public bool IsRegistryExist(Microsoft.Win32.RegistryKey root, string subkey, string name)
        {
            try
            {
                string[] subkeyNames = root.OpenSubKey(subkey).GetSubKeyNames();//获取想要判断的子项 
                foreach (string keyName in subkeyNames)//遍历循环每个子项 
                {
                    if (string.Equals(keyName, name, StringComparison.OrdinalIgnoreCase))//判断如果子项的名称和你要判断的一致就返回真（存在该子项） 
                    {
                        return true;
                    }
                }
                return false;//否则返回假（不存在该子项） 
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Blocking Invoke, so a worker thread waits until the UI thread has applied the text.
        /// </summary>
        private void updateStatus(string status)
        {
            Invoke(new Action(() => lbUpdateStatus.Text = status));
        }
        #endregion
        #region draw bg
        /// <summary>
        /// The title label currently highlighted, so entering another label can first restore the
        /// old one to ClientColor.
        /// </summary>
        private Label lastTab = null;
        public frmMain()
        {
            InitializeComponent();
        }
        private void TabsMouseEnter(object sender, EventArgs e)
        {
            if (lastTab != null)
            {
                lastTab.BackColor = ClientColor;
            }
            lastTab = (Label)sender;
            lastTab.BackColor = HoverColor;
        }
        private void TabsMouseLeave(object sender, EventArgs e)
        {
            if (lastTab != null)
            {
                lastTab.BackColor = ClientColor;
            }
        }
        private void TabsMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ((Label)sender).BackColor = SubItemColor;
            }
        }
        private void TabsMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ((Label)sender).BackColor = HoverColor;
            }
        }
        /// <summary>
        /// Outlines the control with a 1 px border whose corners are cut by 2 px. Using Width-1 and
        /// Height-1 keeps the right and bottom edges inside the drawable area.
        /// </summary>
        private void DrawRoundRect(Graphics graphics,Control target,Color color)
        {
            float width = target.Width - 1;
            float height = target.Height - 1;
            PointF[] apts = {
                    new PointF(2, 0),
                    new PointF(width-2, 0),
                    new PointF(width-1, 1),
                    new PointF(width,2),
                    new PointF(width,height-2),
                    new PointF(width-1,height-1),
                    new PointF(width-2,height),
                    new PointF(2,height),
                    new PointF(1,height-1),
                    new PointF(0,height-2),
                    new PointF(0,2),
                    new PointF(1,1),
                };
            GraphicsPath path = new GraphicsPath();
            path.AddLines(apts);
            Pen pen = new Pen(color, 1.0F);
            pen.DashStyle = DashStyle.Solid;
            graphics.DrawPath(pen, path);
            pen.Dispose();
            path.Dispose();
        }
        private void ControlsPaint(object sender, PaintEventArgs e)
        {
            DrawRoundRect(e.Graphics,(Control)sender, HoverColor);
        }
        #endregion

        /// <summary>
        /// Releases mouse capture and sends a system move command, so dragging any surface wired to
        /// this moves the borderless window.
        /// </summary>
        private void FormDrag(object sender, MouseEventArgs e)
        {
            ReleaseCapture();
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0); 
        }
        /// <summary>
        /// Both settings collections are created if absent, because staticfile indexes into them.
        /// colddownt is created here but only started later by updateJson.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            if (Properties.Settings.Default.StaticFiles == null)
                Properties.Settings.Default.StaticFiles = new System.Collections.Specialized.StringCollection();
            if (Properties.Settings.Default.StaticHashs == null)
                Properties.Settings.Default.StaticHashs = new System.Collections.Specialized.StringCollection();
            Properties.Settings.Default.Save();
            colddownt = new Thread(actionDone);
            Show();
            // Pumps messages so the window is painted before the registry check and the modal
            // prompt.
            Application.DoEvents();

            //vcredist
            if (!IsRegistryExist(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Microsoft\DevDiv\vc\Servicing\12.0", "SP"))
            {
                if (MessageBox.Show("Install vc_redist2012?", "Ask", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    // Runs on the UI thread, so the update thread below starts only after the
                    // installer finishes.
                    vcredist();
                }
            }
            //update
            cmdStartMalody.Visible = false;
            updatet = new Thread(update);
            // The start button stays hidden until updateJson shows it again at the end of the
            // sync.
            updatet.Start();
        }

        private void lbClose_Click(object sender, EventArgs e)
        {
            Process.Start(Application.StartupPath + "\\Maupdate.exe","clear");
            // The lambda always returns true, so All visits and kills every process with that
            // name.
            Process.GetProcessesByName("Maupdate_t").All(p => { p.Kill(); return true; });
            Application.Exit();
            updatet.Abort();
            colddownt.Abort();
        }

        private void lbMin_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void frmMain_Paint(object sender, PaintEventArgs e)
        {
            DrawRoundRect(e.Graphics, (Control)sender, SubItemColor);
        }

        private void cmdStartMalody_Click(object sender, EventArgs e)
        {
            try
            {
                // Set first so a countdown still looping in actionDone stops instead of launching
                // a second time.
                actionBreak = true;
                Process.Start(Application.StartupPath + "\\Maupdate.exe", "clear");
                Process.Start(Application.StartupPath + "\\Malody.exe");
                Process.GetProcessesByName("Maupdate_t").All(p => { p.Kill(); return true; });
                Application.Exit();
            }
            catch (Exception em)
            {
                MessageBox.Show("错误(Starter):" + em.Message);
            }
        }

        private void cmdInstallvcred_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            updatet = new Thread(vcredist);
            updatet.Start();
        }

        private void cmdDownloadNA_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A fresh countdown thread is needed, since na may reach updateJson with after false,
            // which starts it.
            colddownt = new Thread(actionDone);
            updatet = new Thread(na);
            updatet.Start();
        }

        /// <summary>
        /// Downloads into path plus "_" and checks the MD5. A URL ending in "7z" is extracted into
        /// the startup folder, and any other file replaces path. If the temp file from an earlier
        /// run already has the full length and hash and the URL ends in "7z", it is extracted
        /// without downloading again. Every error is shown in a message box and returns false.
        /// </summary>
        private bool downloadUpdate(string dlUrl, string path, string name,string hash)
        {
            try
            {
                HttpWebRequest WebReq = (HttpWebRequest)WebRequest.Create(dlUrl);
                HttpWebResponse WebResp = (HttpWebResponse)WebReq.GetResponse();
                Int64 contentLength = WebResp.ContentLength;
                if (File.Exists(path+"_")
                    &&(new FileInfo(path + "_")).Length==contentLength
                    &&dlUrl.Substring(dlUrl.Length-2)=="7z"
                    &&file_md5(path + "_").ToLower()==hash.ToLower())
                {
                    WebResp.Close();
                    extract7z(path + "_",hash);
                    return true;
                }
                // Size in whole kilobytes for the label, so 1536000 bytes shows as 1500.
                string sizeStr = (contentLength / 1024).ToString("0");
                Maximum = (int)contentLength;
                Stream downloadStream = WebResp.GetResponseStream();
                if (File.Exists(path + "_"))
                    File.Delete(path + "_");
                Stream FileStr = new FileStream(path + "_", FileMode.Create);

                long size = 0;
                byte[] buffer = new byte[1024];
                int t = Environment.TickCount;
                int delta = 0;
                int i = downloadStream.Read(buffer, 0, buffer.Length);
                int speed = 0;
                while (i > 0)
                {
                    size = i + size;
                    FileStr.Write(buffer, 0, i);
                    Value = (int)size;
                    i = downloadStream.Read(buffer, 0, buffer.Length);
                    // About once a second, the bytes read since the last sample are divided by
                    // 1000. For example, 512000 new bytes shows as 512 kb/s.
                    if (t > 0 && Environment.TickCount - t > 1000)
                    {
                        speed = ((int)size - delta) / 1000;
                        t = Environment.TickCount;
                        delta = (int)size;
                    }
                    updateStatus("  ->" + name + "(" + (size / 1024).ToString("0") + "/" + sizeStr + " kb) @" + speed + " kb/s");

                }
                FileStr.Close();
                downloadStream.Close();
                // The hash check covers non-archives too, so a corrupt download never replaces the
                // existing file.
                if (file_md5(path + "_").ToLower() != hash.ToLower())
                    throw new InvalidDataException("MD5 mismatch");
                if (dlUrl.Substring(dlUrl.Length - 2) == "7z")
                {
                    extract7z(path + "_",hash);
                }
                else
                {
                    if(File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    File.Copy(path + "_", path);
                    File.Delete(path + "_");
                }
                updateStatus("Complete:" + name);
                return true;
            }
            catch (Exception em)
            {
                MessageBox.Show("Error(Downloader):" + em.Message);
                return false;
            }
        }

        /// <summary>
        /// Extracts the whole archive into the startup folder, reports progress through
        /// sz_Extracting and then deletes the archive. Errors are shown but not rethrown, so
        /// downloadUpdate still returns true after a failed extraction.
        /// </summary>
        private void extract7z(string path,string hash)
        {
            try
            {
                sz = new SevenZipExtractor(path);
                sz.Extracting += new EventHandler<ProgressEventArgs>(sz_Extracting);
                updateStatus("Extracting.....");
                sz.ExtractArchive(Application.StartupPath);
                sz.Dispose();
                File.Delete(path);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error(Extractor):" + e.Message);
            }
        }

        void sz_Extracting(object sender, ProgressEventArgs e)
        {
            updateStatus("Extracting :" + e.PercentDone + "%");
        }

        /// <summary>
        /// Syncs every file in one manifest. When after is false, it starts the countdown at the
        /// end; when true, it leaves actionBreak set, so nothing launches automatically.
        /// </summary>
        private void updateJson(string jsonUrl,bool after=false)
        {
            WebClient webClient = new WebClient();
            System.Runtime.Serialization.Json.DataContractJsonSerializer json = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UpdateJSON));
            string DirPath = Application.StartupPath;
            actionBreak = true;
            try
            {
                Stream stream = webClient.OpenRead(jsonUrl);
                updateStatus("Connecting to server....");
                UpdateJSON data = (UpdateJSON)json.ReadObject(stream);
                updateStatus("Searching files...");
                webClient.Dispose();
                stream.Close();
                try
                {
                    // First throws when there is no maupdate.exe entry, and file_md5 throws when
                    // the local copy is missing. The inner catch only shows the message, so the
                    // sync goes on without self-updating.
                    UpdateFile mf = data.data.First(f => f.name.ToLower() == "maupdate.exe");
                    if (mf != null)
                    {
                        if (file_md5(DirPath + "\\" + mf.name).ToLower() != mf.hash.ToLower())
                        {
                            downloadUpdate(mf.file, DirPath + "\\" + mf.name, mf.name, mf.hash);
                            // After replacing itself, the updater relaunches and exits, and the
                            // rest of the manifest is left to the new instance.
                            Process.Start(Application.StartupPath + "\\Maupdate.exe");
                            Process.GetProcessesByName("Maupdate_t").All(p => { p.Kill(); return true; });
                            Application.Exit();
                            return;
                        }
                    }
                }
                catch (Exception ep)
                {
                    updateStatus(ep.Message);
                }
                foreach (UpdateFile item in data.data)
                {
                    updateStatus(item.name);
                    // Entries whose name resolves outside the startup folder are skipped.
                    if (!IsUnderFolder(DirPath, item.name))
                        continue;
                    // A file is downloaded when it is missing or its MD5 differs, with case
                    // ignored.
                    if (File.Exists(DirPath + "\\" + item.name) && file_md5(DirPath + "\\" + item.name).ToLower() == item.hash.ToLower())
                    {
                        updateStatus(item.name + " Up-to-date!");
                    }
                    else
                    {
                        downloadUpdate(item.file, DirPath + "\\" + item.name, item.name, item.hash);
                    }
                }
                updateStatus("");
                actionBreak = after;
                Invoke(new Action(() =>
                {
                    cmdInstallvcred.Enabled = true;
                    cmdDownloadNA.Enabled = true;
                    cmdStartMalody.Visible = true;
                }));
                if (!after)
                    colddownt.Start();
            }
            catch (Exception e)
            {
                // Failing to fetch or parse the manifest ends the application.
                System.Windows.Forms.MessageBox.Show("Socket Error :" + e.Message, "ERROR", MessageBoxButtons.OK);
                Application.Exit();
            }
        }
        /// <summary>
        /// Fetches vcredist_x86.exe through its manifest only if it is absent, with after true so
        /// no countdown starts. It then runs the installer with /qb and refreshes the status until
        /// the installer exits.
        /// </summary>
        public void vcredist()
        {
            if (!File.Exists(Application.StartupPath + "\\vcredist_x86.exe"))
                updateJson("http://updates.example/file/vc.json", true);
            actionBreak = true;
            Process installer = Process.Start(Application.StartupPath + "\\vcredist_x86.exe", "/qb");
            updateStatus("Installing……");
            // WaitForExit(1000) returns false while the installer is still running, so the status
            // refreshes about every 1.1 s.
            while (!installer.WaitForExit(1000))
            {
                Program.Sleep(100);
                updateStatus("Installing……");
            }
            updateStatus("Complete!");
        }
        public void na()
        {
            if (!File.Exists(Application.StartupPath + "\\nw.exe"))
                updateJson(nadownloadjson);
            else
                updateJson(naupdatejson, true);
        }
        /// <summary>
        /// Static files go first, then the full or update manifest, chosen by whether the
        /// executable launched by cmdStartMalody_Click exists. Both use after false, so the
        /// countdown follows.
        /// </summary>
        public void update()
        {
            staticfile();
            if (!File.Exists(Application.StartupPath + "\\Malody.exe"))
                updateJson(madownloadjson);
            else
                updateJson(maupdatejson);
        }
        /// <summary>
        /// Unlike updateJson, local files are not hashed here. The manifest hash is compared with
        /// the hash recorded in settings at the same index of StaticFiles and StaticHashs.
        /// </summary>
        public void staticfile()
        {
            WebClient webClient = new WebClient();
            System.Runtime.Serialization.Json.DataContractJsonSerializer json = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UpdateJSON));
            string DirPath = Application.StartupPath;
            try
            {
                Stream stream = webClient.OpenRead(sfdownloadjson);
                updateStatus("Connecting to server....");
                UpdateJSON data = (UpdateJSON)json.ReadObject(stream);
                updateStatus("Searching files...");
                webClient.Dispose();
                stream.Close();
                foreach (UpdateFile item in data.data)
                {
                    updateStatus(item.name);
                    if (!IsUnderFolder(DirPath, item.name))
                        continue;
                    int index = Properties.Settings.Default.StaticFiles.IndexOf(item.name);
                    // For example, with StaticFiles ["a.dat"] and StaticHashs ["h1"], a manifest
                    // entry a.dat with hash h2 finds index 0, misses, and after a successful
                    // download sets StaticHashs[0] to h2.
                    if ((index != -1) && (Properties.Settings.Default.StaticHashs[index] == item.hash))
                    {
                        updateStatus(item.name + " Up-to-date!");
                    }
                    else if (downloadUpdate(item.file, DirPath + "\\" + item.name, item.name, item.hash))
                    {
                        if (index != -1)
                        {
                            Properties.Settings.Default.StaticHashs[index] = item.hash;
                        }
                        else
                        {
                            Properties.Settings.Default.StaticFiles.Add(item.name);
                            Properties.Settings.Default.StaticHashs.Add(item.hash);
                        }
                        // Saved after each file, so the files already recorded are skipped on the
                        // next run if this one stops partway.
                        Properties.Settings.Default.Save();
                    }
                }
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                MessageBox.Show("Error : Update Static Files(" + e.Message + ")");
            }
        }
        /// <summary>
        /// Returns 32 uppercase hex characters, and callers lowercase both sides before comparing.
        /// A missing file throws.
        /// </summary>
        private static string file_md5(string filePath)
        {
            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            md5Hasher.ComputeHash(fileStream);
            byte[] output = md5Hasher.Hash;
            fileStream.Dispose();
            md5Hasher.Clear();
            System.Text.StringBuilder md5StrBuilder = new System.Text.StringBuilder(32);
            for (int i = 0; i < output.Length; i++)
                md5StrBuilder.Append(output[i].ToString("X2"));
            return md5StrBuilder.ToString();
        }
        private static bool IsUnderFolder(string baseDir, string name)
        {
            try
            {
                // The root ends in exactly one separator, so a folder such as app2 next to app is
                // not taken as inside app. A name like "..\x.dll" resolves outside and gives
                // false.
                string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(Path.Combine(root, name));
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Manifest shape read from every JSON endpoint. The files to sync are in data.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    class UpdateJSON
    {
        [System.Runtime.Serialization.DataMember(Order = 0)]
        public int code { get; set; }
        /// <summary>
        /// main data
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 1)]
        public UpdateFile[] data { get; set; }
    }
    /// <summary>
    /// One manifest entry. hash is an MD5 in hex, compared with case ignored; name is a path
    /// relative to the startup folder; and file is the download URL, where an ending of "7z" marks
    /// an archive to extract.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    class UpdateFile
    {
        [System.Runtime.Serialization.DataMember(Order = 0)]
        public string hash { get; set; }
        [System.Runtime.Serialization.DataMember(Order = 1)]
        public string name { get; set; }
        [System.Runtime.Serialization.DataMember(Order = 2)]
        public string file { get; set; }
    }
}
