/*
 * Keeps one shared TCP connection to a local port, sends commands tagged with an MD5 value and
 * passes each received chunk to a single callback. connectMalody has to succeed first: it connects
 * and starts the receive loop, which onReceived keeps re-arming on the shared buffer.
 * SendStringCmd sends only while the socket is connected.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Maupdate
{
    static class MSocket
    {
        public static Socket conn = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        /// <summary>
        /// Shared by every receive, so a message longer than 1024 bytes arrives spread over several
        /// onReceived calls.
        /// </summary>
        public static byte[] Buffer = new byte[1024];
        public static Func<string, object> CallBack = null;
        /// <summary>
        /// Holds what the callback returned for the latest chunk. It is reset to null on each
        /// receive, so it stays null when no callback is set.
        /// </summary>
        public static object CallBackObject = null;
        public static bool connectMalody()
        {
            try
            {
                conn.Connect("localhost", 28571);
                if (conn.Connected)
                {
                    conn.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None, new AsyncCallback(onReceived), conn);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool SendStringCmd(string command)
        {
            // The salt is a slice of the MD5 hex of a random number, as long as the command
            // itself. It feeds the hash but is never sent.
            string tmsg = Program.string_md5((new Random()).Next(99999).ToString()).Substring(1,command.Length);
            string akey = "YOUR_COMMAND_KEY";
            string md5 = Program.string_md5(tmsg + akey + command);
            if (conn.Connected)
            {
                // Wire format: MD5 of salt, key and command, then "|", then the command, in the
                // system default code page.
                conn.Send(Encoding.Default.GetBytes(md5 + "|" + command));
            }
            else
            {
                return false;
            }
            return true;
        }

        public static void onReceived(IAsyncResult ar)
        {
            int length = conn.EndReceive(ar);
            CallBackObject = null;
            if (CallBack != null)
            {
                CallBackObject = CallBack(Encoding.Default.GetString(Buffer, 0, length));
            }
            // A zero-length read means the peer closed the connection, so the loop stops
            // re-arming.
            if (length > 0)
                conn.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None, new AsyncCallback(onReceived), conn);
        }
        public static bool checkMalodyConnectStatus()
        {
            if (conn.Connected)
                return true;
            return false;
        }
    }
}
