// STAND-IN for the vendor's update web server, which can't be reached here.
// A plain HTTP server on 127.0.0.1 that answers for ANY host, so that it serves as an HTTP proxy:
// the path of the requested URL (e.g. /update-info/SoftwareVersions.xml) is looked up below the folder
// given on the command line. Point a program at it with the ordinary proxy setting, e.g.
//   http_proxy=http://127.0.0.1:8080/ mono SignalDBUtil.exe
// Usage: mono UpdateServer.exe FOLDER [PORT]   (port 8080 by default; 0 picks a free one)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    public class Server
    {
        private readonly string folder;
        private readonly TcpListener listener;

        public Server(string folder, int port)
        {
            this.folder = Path.GetFullPath(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Run()
        {
            while (true)
            {
                TcpClient client;
                // Stop ends the loop: the accept fails (under Mono as a disposed socket).
                try { client = listener.AcceptTcpClient(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(client));
            }
        }

        public void Stop() => listener.Stop();

        private void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                string path = request.Length > 1 ? request[1] : "/";
                // A proxy request names the whole URL ("http://host/path"); a plain one only the path.
                if (Uri.TryCreate(path, UriKind.Absolute, out Uri uri)) path = uri.AbsolutePath;
                string file = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(path).TrimStart('/')));
                bool found = request[0] == "GET" && file.StartsWith(folder) && File.Exists(file);
                byte[] body = found ? File.ReadAllBytes(file) : Encoding.ASCII.GetBytes("Not found");
                string head = (found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                              "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                Console.WriteLine("{0} {1} -> {2}", request[0], request.Length > 1 ? request[1] : "", found ? "200" : "404");
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: UpdateServer FOLDER [PORT]");
                return;
            }
            var server = new Server(args[0], args.Length > 1 ? int.Parse(args[1]) : 8080);
            Console.WriteLine("Serving {0} on 127.0.0.1:{1}", args[0], server.Port);
            server.Run();
        }
    }
}
