// Stand-in for the app's servers, run on its own: `Backend [--urls http://127.0.0.1:5080]`,
// data folder from env BACKEND_DATA_DIR (default run-data/backend).
using System;

namespace Backend
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:5080";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
                else if (args[i].StartsWith("--urls=")) url = args[i].Substring(7);
            }
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsLoopback)
            {
                Console.Error.WriteLine("The backend stand-in only listens on loopback, e.g. http://127.0.0.1:5080");
                return 1;
            }
            string dataDir = Environment.GetEnvironmentVariable("BACKEND_DATA_DIR");
            using (Server server = new Server(string.IsNullOrEmpty(dataDir) ? "run-data/backend" : dataDir, url))
            {
                Console.WriteLine("Backend stand-in listening on " + server.Url);
                server.WaitForShutdown();
            }
            return 0;
        }
    }
}
