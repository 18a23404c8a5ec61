// Stand-in for the township's Web_Call.asmx SOAP service: start it with --url (default
// http://127.0.0.1:8085/) and point the app's TOWNSHIP_SERVICE_URL and TOWNSHIP_NETWORK_CHECK_URL at it.
using System;
using System.IO;
using System.Threading;

namespace TownshipService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:8085/";
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--url")
                    url = args[i + 1];
            }
            string dataFile = Path.Combine(AppContext.BaseDirectory, "data.json");
            using (var server = new TownshipServer(url, dataFile, Console.Out))
            {
                server.Start();
                Console.WriteLine("Township service stand-in listening on " + url + "Web_Call.asmx");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
