using System;
using System.Threading;

namespace InfluxDbStub
{
    /// <summary>
    /// Runs the InfluxDB 2 stand-in until it is stopped:
    /// InfluxDbStub.exe [--port 8086] [--org my-org] [--token my-token] [--user u --password p] [--buckets a,b]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string Arg(string name, string fallback)
            {
                int i = Array.IndexOf(args, "--" + name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            }
            string[] buckets = Arg("buckets", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var server = new InfluxDbServer(int.Parse(Arg("port", "8086")), Arg("org", "my-org"), Arg("token", "my-token"), Arg("user", null), Arg("password", null), buckets);
            Console.WriteLine($"InfluxDB 2 stand-in on {server.Url} (org {Arg("org", "my-org")}, buckets {string.Join(",", buckets)})");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
