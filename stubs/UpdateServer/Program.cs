// Stand-in for the software update web service: serves on 127.0.0.1 the latest version record and the package file named on the command line.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    /// <summary>
    /// GET /version?platform=N: {"version","build","log","download_url","md5"} (MD5 of the package at start);
    /// GET /files/name: the package as it is on disk now. Prints each request line.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe <port> <package file> <version> <build> [log text]");
                return 1;
            }
            var prefix = "http://127.0.0.1:" + int.Parse(args[0]) + "/";
            var file = Path.GetFullPath(args[1]);
            var url = new Uri(new Uri(prefix), "files/" + Uri.EscapeDataString(Path.GetFileName(file)));
            string md5;
            using (var hash = MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                md5 = BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
            var record = Encoding.UTF8.GetBytes("{\"version\":" + Json(args[2]) + ",\"build\":" + int.Parse(args[3])
                + ",\"log\":" + Json(args.Length > 4 ? args[4] : "") + ",\"download_url\":" + Json(url.AbsoluteUri) + ",\"md5\":\"" + md5 + "\"}");
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("listening on " + prefix + " package " + file + " md5 " + md5);
            while (true)
            {
                var context = listener.GetContext();
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl);
                try
                {
                    var response = context.Response;
                    var path = context.Request.Url.AbsolutePath;
                    if (path == "/version")
                    {
                        response.ContentType = "application/json; charset=utf-8";
                        response.ContentLength64 = record.Length;
                        response.OutputStream.Write(record, 0, record.Length);
                    }
                    else if (path == url.AbsolutePath)
                    {
                        var data = File.ReadAllBytes(file);
                        response.ContentType = "application/octet-stream";
                        response.ContentLength64 = data.Length;
                        // 64 KB pieces at about 6 MB/s, so the client's progress shows.
                        for (var i = 0; i < data.Length; i += 65536)
                        {
                            response.OutputStream.Write(data, i, Math.Min(65536, data.Length - i));
                            Thread.Sleep(10);
                        }
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                    response.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// A JSON string literal for text.
        /// </summary>
        private static string Json(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";
        }
    }
}
