// Stand-in for an InfluxDB 2 server (Debian ships only InfluxDB 1.6): the /api/v2 endpoints that
// 001's InfluxClient calls, answered from the points written to it and kept in memory. One org,
// token auth (or a user/password sign-in), and only the Flux shapes InfluxBackupService sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace InfluxDbStub
{
    public class InfluxDbServer : IDisposable
    {
        private class Series
        {
            public string Measurement, Field;
            public SortedDictionary<string, string> Tags = new SortedDictionary<string, string>(StringComparer.Ordinal);
            public SortedDictionary<long, object> Values = new SortedDictionary<long, object>();
        }

        private const long EpochTicks = 621355968000000000;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, SortedDictionary<string, Series>> buckets = new Dictionary<string, SortedDictionary<string, Series>>();
        private readonly Dictionary<string, long> bytesWritten = new Dictionary<string, long>();
        private readonly HashSet<string> sessions = new HashSet<string>();
        private readonly string org, token, user, password;

        public string Url { get; }

        public InfluxDbServer(int port, string org, string token, string user, string password, params string[] bucketNames)
        {
            this.org = org; this.token = token; this.user = user; this.password = password;
            foreach (string b in new[] { "_monitoring", "_tasks" }.Concat(bucketNames))
            {
                buckets[b] = new SortedDictionary<string, Series>(StringComparer.Ordinal);
                bytesWritten[b] = 0;
            }
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    _ = Task.Run(() => Handle(ctx));
                }
            });
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Closes two seconds later: Mono's HttpListener ends the process when it closes while it is
        // reading a request, such as the start-up /metrics query of a form that a test has just left.
        public void Dispose() => Task.Delay(2000).ContinueWith(t => listener.Close());

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var res = ctx.Response;
            string body, type = "application/json";
            try
            {
                string text = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
                lock (buckets) res.StatusCode = Serve(req, res, text, out body, ref type);
            }
            catch (FormatException ex) { res.StatusCode = 400; body = Error("invalid", ex.Message); }
            catch (Exception ex) { res.StatusCode = 500; body = Error("internal error", ex.Message); }
            byte[] data = Encoding.UTF8.GetBytes(body ?? "");
            res.ContentType = type;
            if (data.Length > 0) res.OutputStream.Write(data, 0, data.Length);
            res.Close();
        }

        private static string Error(string code, string message) => new JObject { ["code"] = code, ["message"] = message }.ToString(Newtonsoft.Json.Formatting.None);

        private int Serve(HttpListenerRequest req, HttpListenerResponse res, string text, out string body, ref string type)
        {
            body = null;
            string path = req.Url.AbsolutePath;
            if (path == "/metrics" && req.HttpMethod == "GET")
            {
                type = "text/plain";
                body = string.Concat(bytesWritten.Select(kv => $"storage_shard_disk_size{{bucket=\"{kv.Key}\",engine=\"tsm1\"}} {kv.Value}\n"));
                return 200;
            }
            if (path == "/api/v2/signin" && req.HttpMethod == "POST")
            {
                string basic = user == null ? null : "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
                if (basic == null || req.Headers["Authorization"] != basic) { body = Error("unauthorized", "Unauthorized"); return 401; }
                string session = Guid.NewGuid().ToString("N");
                sessions.Add(session);
                res.AppendHeader("Set-Cookie", "influxdb-oss-session=" + session + "; Path=/");
                return 204;
            }
            if (path != "/api/v2/query" && path != "/api/v2/write") { body = Error("not found", "path not found"); return 404; }

            var cookie = req.Cookies["influxdb-oss-session"];
            if (req.Headers["Authorization"] != "Token " + token && (cookie == null || !sessions.Contains(cookie.Value)))
            {
                body = Error("unauthorized", "unauthorized access");
                return 401;
            }
            if (req.QueryString["org"] != org) { body = Error("not found", $"organization name \"{req.QueryString["org"]}\" not found"); return 404; }

            if (path == "/api/v2/write")
            {
                string bucket = req.QueryString["bucket"];
                if (bucket == null || !buckets.ContainsKey(bucket)) { body = Error("not found", $"bucket \"{bucket}\" not found"); return 404; }
                long scale = new Dictionary<string, long> { ["ns"] = 1, ["us"] = 1000, ["ms"] = 1000000, ["s"] = 1000000000 }[req.QueryString["precision"] ?? "ns"];
                foreach (string line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                {
                    Write(bucket, line, scale);
                    bytesWritten[bucket] += Encoding.UTF8.GetByteCount(line) + 1;
                }
                return 204;
            }

            string flux = text;
            var annotations = new List<string>();
            if ((req.ContentType ?? "").StartsWith("application/json"))
            {
                var q = JObject.Parse(text);
                flux = (string)q["query"];
                annotations = q["dialect"]?["annotations"]?.ToObject<List<string>>() ?? annotations;
            }
            type = "text/csv; charset=utf-8";
            body = Query(flux, annotations);
            return 200;
        }

        // ---- line protocol ----

        private static List<string> Split(string s, char sep)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) { sb.Append(c).Append(s[++i]); continue; }
                if (c == '"') quoted = !quoted;
                if (c == sep && !quoted) { parts.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(c);
            }
            parts.Add(sb.ToString());
            return parts;
        }

        private static string Unescape(string s) => Regex.Replace(s, @"\\([,= ])", "$1");

        private void Write(string bucket, string line, long scale)
        {
            var parts = Split(line, ' ');
            var key = Split(parts[0], ',');
            if (parts.Count < 2 || parts.Count > 3 || key[0].Length == 0) throw new FormatException($"unable to parse '{line}'");
            var tags = key.Skip(1).Select(t => Split(t, '=')).ToList();
            long time = parts.Count == 3 ? long.Parse(parts[2], CultureInfo.InvariantCulture) * scale
                : (DateTime.UtcNow.Ticks - EpochTicks) * 100;
            foreach (string f in Split(parts[1], ','))
            {
                var kv = Split(f, '=');
                if (kv.Count != 2 || tags.Any(t => t.Count != 2)) throw new FormatException($"unable to parse '{line}'");
                var s = new Series { Measurement = Unescape(key[0]), Field = Unescape(kv[0]) };
                foreach (var t in tags) s.Tags[Unescape(t[0])] = Unescape(t[1]);
                string seriesKey = string.Join("\n", new[] { s.Measurement }.Concat(s.Tags.Select(t => t.Key + "=" + t.Value)).Concat(new[] { s.Field }));
                if (buckets[bucket].TryGetValue(seriesKey, out Series known)) s = known;
                else buckets[bucket][seriesKey] = s;
                s.Values[time] = ParseValue(kv[1], line);
            }
        }

        private static object ParseValue(string v, string line)
        {
            if (v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"') return Regex.Replace(v.Substring(1, v.Length - 2), @"\\([\\""])", "$1");
            if (v.EndsWith("i") && long.TryParse(v.Substring(0, v.Length - 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l)) return l;
            if (v.EndsWith("u") && ulong.TryParse(v.Substring(0, v.Length - 1), NumberStyles.None, CultureInfo.InvariantCulture, out ulong u)) return u;
            if (new[] { "t", "T", "true", "True", "TRUE" }.Contains(v)) return true;
            if (new[] { "f", "F", "false", "False", "FALSE" }.Contains(v)) return false;
            if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            throw new FormatException($"unable to parse '{line}': invalid field value {v}");
        }

        // ---- Flux and annotated CSV ----

        private string Query(string flux, List<string> annotations)
        {
            var sb = new StringBuilder();
            if (Regex.IsMatch(flux, @"^buckets\(\)\s*\|>\s*keep\(columns: \[""name""\]\)\s*\|>\s*group\(\)\s*\|>\s*sort\(columns: \[""name""\]\)$"))
            {
                Table(sb, annotations, 0, false, new[] { "name" }, new[] { "string" }, buckets.Keys.OrderBy(k => k, StringComparer.Ordinal).Select(k => new[] { k }));
                return sb.ToString();
            }
            var m = Regex.Match(flux, @"^from\(bucket: ""((?:[^""\\]|\\.)*)""\)\s*\|>\s*range\(start: time\(v: (0|""[^""]+"")\)(?:, stop: time\(v: (""[^""]+"")\))?\)\s*(.*)$", RegexOptions.Singleline);
            if (!m.Success) throw new FormatException("unsupported query: " + flux);
            string bucket = Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1");
            if (!buckets.TryGetValue(bucket, out var series)) throw new FormatException($"could not find bucket \"{bucket}\"");
            long start = m.Groups[2].Value == "0" ? 0 : Ns(m.Groups[2].Value);
            long stop = m.Groups[3].Success ? Ns(m.Groups[3].Value) : long.MaxValue;
            string rest = Regex.Replace(m.Groups[4].Value, @"\s+", "");
            var points = series.Values.SelectMany(s => s.Values.Where(p => p.Key >= start && p.Key < stop).Select(p => new { s, p }));

            if (rest == @"|>first()|>keep(columns:[""_time""])|>group()|>sort(columns:[""_time""])|>limit(n:1)")
            {
                var first = points.OrderBy(x => x.p.Key).Take(1).Select(x => new[] { Rfc3339(x.p.Key) });
                Table(sb, annotations, 0, false, new[] { "_time" }, new[] { "dateTime:RFC3339" }, first);
                return sb.ToString();
            }
            if (rest != @"|>drop(columns:[""_start"",""_stop""])") throw new FormatException("unsupported query: " + flux);
            int table = 0;
            foreach (var group in points.GroupBy(x => x.s))
            {
                var s = group.Key;
                object v0 = group.First().p.Value;
                string vtype = v0 is double ? "double" : v0 is long ? "long" : v0 is ulong ? "unsignedLong" : v0 is bool ? "boolean" : "string";
                var cols = new[] { "_time", "_value", "_field", "_measurement" }.Concat(s.Tags.Keys).ToArray();
                var types = new[] { "dateTime:RFC3339", vtype }.Concat(cols.Skip(2).Select(c => "string")).ToArray();
                var rows = group.Select(x => new[] { Rfc3339(x.p.Key), Format(x.p.Value), s.Field, s.Measurement }.Concat(s.Tags.Values).ToArray());
                Table(sb, annotations, table++, true, cols, types, rows);
            }
            return sb.ToString();
        }

        private static void Table(StringBuilder sb, List<string> annotations, int table, bool grouped, string[] cols, string[] types, IEnumerable<string[]> rows)
        {
            if (sb.Length > 0) sb.Append("\r\n");
            foreach (string a in annotations)
            {
                if (a == "datatype") sb.Append("#datatype,string,long," + string.Join(",", types) + "\r\n");
                if (a == "group") sb.Append("#group,false,false," + string.Join(",", cols.Select(c => grouped && (c == "_field" || c == "_measurement" || !c.StartsWith("_")) ? "true" : "false")) + "\r\n");
                if (a == "default") sb.Append("#default,_result," + new string(',', cols.Length) + "\r\n");
            }
            sb.Append(",result,table," + string.Join(",", cols.Select(Csv)) + "\r\n");
            foreach (var row in rows) sb.Append(",_result," + table + "," + string.Join(",", row.Select(Csv)) + "\r\n");
        }

        private static string Csv(string v) => v.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + v.Replace("\"", "\"\"") + "\"" : v;

        private static string Format(object v) =>
            v is double d ? d.ToString("R", CultureInfo.InvariantCulture) : v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);

        private static long Ns(string quoted)
        {
            var t = DateTimeOffset.Parse(quoted.Trim('"'), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            return (t.UtcTicks - EpochTicks) * 100;
        }

        private static string Rfc3339(long ns)
        {
            long sec = ns >= 0 ? ns / 1000000000 : (ns - 999999999) / 1000000000;
            long frac = ns - sec * 1000000000;
            string s = DateTimeOffset.FromUnixTimeSeconds(sec).UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            return s + (frac > 0 ? "." + frac.ToString("D9").TrimEnd('0') : "") + "Z";
        }
    }
}
