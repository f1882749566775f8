// Stand-in for the e-signature service's REST API v5: command-line entry point.
// Usage: SignService.exe --port N --key KEY [--users a@x.org,b@y.org]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SignService
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 0;
            string key = null;
            var users = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (value == null) return Usage();
                switch (args[i])
                {
                    case "--port": if (!int.TryParse(value, out port)) return Usage(); break;
                    case "--key": key = value; break;
                    case "--users": users.AddRange(value.Split(',').Select(u => u.Trim()).Where(u => u.Length > 0)); break;
                    default: return Usage();
                }
                i++;
            }
            if (key == null) return Usage();

            using (var server = new SignServer(port, key, users))
            {
                server.Start();
                Console.WriteLine(server.BaseUrl);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
                stop.WaitOne();
            }
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: SignService.exe --port N --key KEY [--users a@x.org,b@y.org]");
            return 2;
        }
    }
}
