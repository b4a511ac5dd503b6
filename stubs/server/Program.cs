// Replacement for the update server. Serves a release folder on 127.0.0.1 and answers the
// proxy-form requests that the updater sends when http_proxy points here:
//   GET http://<any host>/file/<name>.json   <folder>/<name>.json if there is one, else a
//                                            manifest of the files in <folder>/<name>/
//   GET http://<any host>/file/<name>/<file> that file
// Anything else answers 404. One line is printed per request.
// Usage: UpdateServer.exe <folder> <port>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    static class Program
    {
        static string root;

        static void Main(string[] args)
        {
            root = Path.GetFullPath(args[0]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            listener.Start();
            Console.WriteLine("serving " + root + " on 127.0.0.1:" + args[1]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)).Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                if (request.Length < 2)
                    return;
                Uri url;
                string[] path = Uri.TryCreate(request[1], UriKind.Absolute, out url)
                    ? Uri.UnescapeDataString(url.AbsolutePath).Trim('/').Split('/')
                    : new string[0];
                byte[] body = null;
                if (request[0] == "GET" && path.Length == 2 && path[0] == "file" && path[1].EndsWith(".json"))
                    body = Manifest(path[1].Substring(0, path[1].Length - 5));
                else if (request[0] == "GET" && path.Length == 3 && path[0] == "file" && !path.Contains(".."))
                {
                    string file = Path.Combine(root, path[1], path[2]);
                    if (File.Exists(file))
                        body = File.ReadAllBytes(file);
                }
                Console.WriteLine(request[0] + " " + request[1] + " " + (body == null ? 404 : 200));
                string head = body == null ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n"
                    : "HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head + "Connection: close\r\n\r\n");
                stream.Write(headBytes, 0, headBytes.Length);
                if (body != null)
                    stream.Write(body, 0, body.Length);
            }
        }

        // {"code":0,"data":[{"hash":…,"name":…,"file":…}]}, with the md5 in lower case.
        static byte[] Manifest(string name)
        {
            string folder = Path.Combine(root, name);
            if (name.Contains("..") || !Directory.Exists(folder))
                return null;
            if (File.Exists(folder + ".json"))
                return File.ReadAllBytes(folder + ".json");
            string[] entries = Directory.GetFiles(folder).OrderBy(f => f).Select(f =>
                "{\"hash\":\"" + Md5(f) + "\",\"name\":\"" + Path.GetFileName(f) +
                "\",\"file\":\"http://updates.example/file/" + name + "/" + Path.GetFileName(f) + "\"}").ToArray();
            return Encoding.UTF8.GetBytes("{\"code\":0,\"data\":[" + string.Join(",", entries) + "]}");
        }

        static string Md5(string file)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLower();
        }
    }
}
