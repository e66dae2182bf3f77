// Stand-in for the vendor's licence server, for trying the editor on this machine. It answers
// every licence request the editor makes (GET /license?id=..&product=..&version=..) with a
// refusal, so the editor's licence check stays in force. Start it with
//   dotnet run --project stubs/LicenseServer -- 8765
// and point the editor at it with server=127.0.0.1:8765 in server.ini beside DS_Lite_WPF.exe.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace LicenseServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            HttpListener listener = Start(port);
            Console.WriteLine("Licence server stand-in on http://127.0.0.1:{0}/license, refusing every request. Enter ends it.", port);
            Console.ReadLine();
            listener.Stop();
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the port and answers each request in the background until the
        /// listener is stopped.
        /// </summary>
        public static HttpListener Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Answer(context);
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context)
        {
            bool isLicense = context.Request.Url.AbsolutePath == "/license";
            string product = context.Request.QueryString["product"] ?? "";
            string version = context.Request.QueryString["version"] ?? "";
            string body = isLicense
                ? string.Format("{{\"Success\":false,\"Expired\":true,\"ProductName\":\"{0}\",\"ProductVersion\":\"{1}\"}}",
                                product.Replace("\\", "\\\\").Replace("\"", "\\\""), version.Replace("\\", "\\\\").Replace("\"", "\\\""))
                : "{}";
            byte[] data = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = isLicense ? 200 : 404;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
