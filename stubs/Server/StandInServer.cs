// Stand-in server for the shop site and the Rollbar API: GET answers JSON files from a data folder, Rollbar item POSTs are kept and answered with a new uuid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Stubs.Server
{
    public sealed class StandInServer : IDisposable
    {
        public sealed record GetRequest(string PathAndQuery, string Cookie, string RequestedWith);

        readonly HttpListener listener = new HttpListener();
        readonly string root;
        readonly List<GetRequest> gets = new List<GetRequest>();
        readonly List<string> items = new List<string>();

        public StandInServer(string dataFolder, int port = 0)
        {
            root = Path.GetFullPath(dataFolder) + Path.DirectorySeparatorChar;
            if (port == 0) { var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); }
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            _ = Task.Run(Serve);
        }

        public string Url { get; }
        public IReadOnlyList<GetRequest> GetRequests { get { lock (gets) return gets.ToArray(); } } // host: every GET the app made
        public IReadOnlyList<string> RollbarItems { get { lock (items) return items.ToArray(); } } // host: every Rollbar item body posted

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string path = request.RawUrl.Split('?')[0];
            string body = null;
            if (request.HttpMethod == "GET")
            {
                lock (gets) gets.Add(new GetRequest(request.RawUrl, request.Headers["Cookie"], request.Headers["X-Requested-With"]));
                string file = Path.GetFullPath(Path.Combine(root, Regex.Replace(Uri.UnescapeDataString(path), "/+", "/").TrimStart('/')));
                foreach (var candidate in new[] { file, file + ".json" })
                    if (body == null && candidate.StartsWith(root, StringComparison.Ordinal) && File.Exists(candidate)) body = File.ReadAllText(candidate);
            }
            else if (request.HttpMethod == "POST" && path.EndsWith("item/"))
            {
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding)) { string item = reader.ReadToEnd(); lock (items) items.Add(item); }
                body = "{\"err\":0,\"result\":{\"id\":null,\"uuid\":\"" + Guid.NewGuid() + "\"}}";
            }
            try
            {
                response.StatusCode = body == null ? 404 : 200;
                if (body != null) { response.ContentType = "application/json"; var bytes = Encoding.UTF8.GetBytes(body); response.OutputStream.Write(bytes, 0, bytes.Length); }
                response.Close();
            }
            catch (Exception) { }
        }

        public void Dispose() => listener.Close();
    }
}
