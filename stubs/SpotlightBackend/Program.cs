// Replacement for the Spotlight bootstrapper's backend (the vendor's API and package hosts), so that the bootstrapper
// can be run on this machine. It answers the calls the bootstrapper makes, written from its callers:
// - GET v2/ping (102 CountryInfo, the country check): 200, with the country in X-Dalrotia-Country-Code when one is
//   given; a country in the embargo list gets 451 with the backend's error code 929;
// - POST v2/app-events (102 AarrrClient, AarrrEventTracker): the event is written to the console and acknowledged;
// - GET of any other path (134 FileDownloader, the package downloads): the file of that name in the packages folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace SpotlightBackend
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !Directory.Exists(args[1]))
            {
                Console.Error.WriteLine("Usage: SpotlightBackend.exe <url prefix, e.g. http://localhost:8080/> <packages folder> [country code] [embargoed codes, comma separated]");
                return 2;
            }
            var backend = new Backend(args[1], args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3].Split(',') : new string[0]);
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine($"Serving {args[0]} with the packages in {Path.GetFullPath(args[1])}");
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => backend.Serve(context));
            }
            return 0;
        }
    }

    public sealed class Backend
    {
        private readonly string _packagesFolder;
        private readonly string _country;
        private readonly string[] _embargoed;

        public Backend(string packagesFolder, string country, string[] embargoed)
        {
            _packagesFolder = packagesFolder;
            _country = country;
            _embargoed = embargoed;
        }

        public void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath.Trim('/');
            try
            {
                if (path.Equals("v2/ping", StringComparison.OrdinalIgnoreCase))
                    Ping(response);
                else if (path.Equals("v2/app-events", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
                    AppEvent(request, response);
                else if (request.HttpMethod == "GET" || request.HttpMethod == "HEAD")
                    Package(path, request.HttpMethod == "HEAD", response);
                else
                    Reply(response, 405, "{\"error\":{\"code\":\"405\",\"message\":\"Method not allowed\"}}");
            }
            catch (Exception e) when (e is IOException || e is HttpListenerException)
            {
                Console.Error.WriteLine($"{request.HttpMethod} {path}: {e.Message}");
            }
            finally
            {
                response.Close();
            }
            Console.WriteLine($"{request.HttpMethod} /{path} -> {response.StatusCode}");
        }

        private void Ping(HttpListenerResponse response)
        {
            if (_country == null)
            {
                Reply(response, 200, "{}");
                return;
            }
            response.Headers["X-Dalrotia-Country-Code"] = _country;
            if (_embargoed.Contains(_country, StringComparer.OrdinalIgnoreCase))
                Reply(response, 451, "{\"error\":{\"code\":\"929\",\"message\":\"Country not supported\"}}");
            else
                Reply(response, 200, "{\"country\":\"" + _country + "\"}");
        }

        private static void AppEvent(HttpListenerRequest request, HttpListenerResponse response)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                Console.WriteLine("app-event: " + reader.ReadToEnd());
            Reply(response, 200, "{}");
        }

        private void Package(string path, bool headOnly, HttpListenerResponse response)
        {
            var file = new FileInfo(Path.Combine(_packagesFolder, Path.GetFileName(path)));
            if (path.Length == 0 || !file.Exists)
            {
                Reply(response, 404, "{\"error\":{\"code\":\"404\",\"message\":\"Not found\"}}");
                return;
            }
            response.StatusCode = 200;
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = file.Length;
            if (headOnly)
                return;
            using (var stream = file.OpenRead())
                stream.CopyTo(response.OutputStream);
        }

        private static void Reply(HttpListenerResponse response, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
