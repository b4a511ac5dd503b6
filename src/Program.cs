/*
 * Main decides from its first command-line argument what this run does. With no argument, a copy
 * not named Maupdate_t.exe clones itself to Maupdate_t.exe in its folder, starts the clone and
 * exits, so the updater runs from a separate copy. "clear" kills and deletes that copy, "jsonp"
 * writes update.json listing MD5 hashes of the folder's program files, and "m" or "n" is stored in
 * arg. Any run that reaches the end offers to kill a running Malody and then opens frmMain;
 * file_md5 and string_md5 return MD5 digests as uppercase hex.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

namespace Maupdate
{
    static class Program
    {
        [DllImport("kernel32")]
        public static extern void Sleep(int dwMilliseconds);
        /// <summary>  
        /// 创建字符串的MD5哈希值  
        /// </summary>  
        /// <param name="chars"></param>  
        /// <returns></returns>  
        public static string string_md5(string chars)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The bytes come from Encoding.Default, so for non-ASCII text the digest depends on
            // the system's default encoding.
            md5.ComputeHash(Encoding.Default.GetBytes(chars));
            StringBuilder builder = new StringBuilder(32);
            foreach (byte num in md5.Hash)
            {
                // "X2" writes two uppercase hex digits per byte, so the 16-byte digest gives 32
                // characters, matching the builder's capacity.
                builder.Append(num.ToString("X2"));
            }

            return builder.ToString();
        }

        /// <summary>  
        /// 创建文件的哈希值  
        /// </summary>  
        /// <param name="filePath"></param>  
        /// <returns></returns>  
        public static string file_md5(string filePath)
        {
            // FileShare.Read lets other readers open the file during hashing, but opening fails if
            // another process holds it open for writing.
            FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            provider.ComputeHash(stream);
            byte[] hash = provider.Hash;
            stream.Dispose();
            provider.Clear();
            StringBuilder builder = new StringBuilder(32);
            foreach (byte num in hash)
            {
                builder.Append(num.ToString("X2"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Set only in Main, to "m" or "n" when that is the first argument; otherwise it stays
        /// empty.
        /// </summary>
        public static string arg = "";
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Turns off the check that throws when a control is touched from a thread other than
            // its creator.
            Control.CheckForIllegalCrossThreadCalls = false;
            if (args.Length == 0)
            {
                //克隆并运行
                if (Path.GetFileName(Application.ExecutablePath) != "Maupdate_t.exe")
                {
                    try
                    {
                        if (File.Exists(Application.StartupPath + "\\Maupdate_t.exe"))
                        {
                            // A running copy holds its executable open, so every Maupdate_t
                            // process is killed, and its end awaited, before the file is deleted.
                            Process.GetProcessesByName("Maupdate_t").All(p => { p.Kill(); p.WaitForExit(); return true; });
                            File.Delete(Application.StartupPath + "\\Maupdate_t.exe");
                        }
                        // File.Copy is called without overwrite, so it succeeds only because any
                        // older copy was deleted above.
                        File.Copy(Application.ExecutablePath, Application.StartupPath + "\\Maupdate_t.exe");
                        Process.Start(Path.Combine(Application.StartupPath, "Maupdate_t.exe"));
                        // No message loop is running yet, so the return below is what actually
                        // ends Main.
                        Application.Exit();
                    }
                    catch (Exception e)
                    { MessageBox.Show("错误(Clone):" + e.Message); }
                    // Also reached after an error message, so the original executable never opens
                    // the form.
                    return;
                }
            }
            else
            {
                // These two values only set arg; the run continues to the Malody check and the
                // form.
                if (args[0] == "m" || args[0] == "n")
                {
                    arg = args[0];
                }
                else
                {
                    if (args[0] == "clear")
                    {
                        try
                        {
                            // Gives the process that launched this one time to exit before the
                            // first attempt.
                            Thread.Sleep(500);
                            // Loops until the copy is gone: each pass kills it, waits for it to end
                            // and 500 ms more for it to release the file, then deletes it.
                            while (File.Exists(Application.StartupPath + "\\Maupdate_t.exe"))
                            {
                                Application.DoEvents();
                                Process.GetProcessesByName("Maupdate_t").All(p => { p.Kill(); p.WaitForExit(); return true; });
                                Thread.Sleep(500);
                                File.Delete(Application.StartupPath + "\\Maupdate_t.exe");
                            }
                        }
                        catch (Exception e)
                        { MessageBox.Show("错误(Clearer):" + e.Message); }
                        return;
                    }
                    else
                    {
                        if (args[0] == "jsonp")
                        {
                            if (MessageBox.Show("是否计算所有文件的MD5，并生成更新JSON文件？", "确定？", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                File.Delete(Application.StartupPath + "\\update.json");

                                FileStream fs = new FileStream(Application.StartupPath + "\\update.json", FileMode.CreateNew);
                                StreamWriter m_streamWriter = new StreamWriter(fs);

                                string jsonStr = "{\"code\":0,\"data\":[\n";
                                string[] lst = Directory.GetFiles(Application.StartupPath);

                                foreach (string s in lst)
                                {
                                    // Takes the last three characters lowercased, so "Game.EXE"
                                    // gives "exe" and a name ending in ".nw" gives ".nw".
                                    string type = s.Substring(s.Length - 3).ToLower();
                                    if (type == "exe" || type == "dll" || type == ".nw" || type == "pak")
                                    {
                                        // Each entry ends with ",\n"; hash, file name and download
                                        // path are all lowercased.
                                        jsonStr += "{\"hash\":\"" + file_md5(s).ToLower() + "\",\"name\":\"" + Path.GetFileName(s).ToLower() + "\",\"file\":\"http://cn.updates.example/file/" + Path.GetFileName(s).ToLower() + "\"},\n";
                                    }
                                }
                                // TrimEnd removes the last entry's trailing ",\n"; with no
                                // matching files it removes only the "\n", giving
                                // {"code":0,"data":[]}.
                                m_streamWriter.Write(jsonStr.TrimEnd('\n', ',') + "]}");
                                m_streamWriter.Flush();
                                // 关闭流
                                m_streamWriter.Close();

                                fs.Close();
                                MessageBox.Show("计算完成！请找到update.json并打开查看");
                                Application.Exit();
                                return;
                            }
                            // Answering No leaves any existing update.json untouched and ends
                            // without opening the form.
                            return;
                        }
                    }
                }
            }
            
            // Runs for every path that did not return above: a clone started with no arguments,
            // "m", "n" or any unrecognised argument.
            if (Process.GetProcessesByName("malody").Length != 0 || Process.GetProcessesByName("Malody").Length!=0)
            {
                try
                {
                    if (MessageBox.Show("Malody was running ? Force kill it? ", "Maupdater!", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // Only processes named "malody" are killed here, and the code does not
                        // wait for them to exit before continuing.
                        Process.GetProcessesByName("malody").All(p => { p.Kill(); return true; });
                    }
                    else
                    {
                        // Declining ends the program without opening the update form.
                        Application.Exit();
                        return;
                    }
                }
                catch (Exception e)
                { MessageBox.Show("错误(ForceKiller):" + e.Message); return; }
                
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the main form closes; arg is already set by this point.
            Application.Run(new frmMain());
        }
    }
}
