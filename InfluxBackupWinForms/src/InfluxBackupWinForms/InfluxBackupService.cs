/*
 * Copies InfluxDB buckets into gzip-compressed line-protocol files and writes such files back.
 * BackupAsync picks the buckets, then handles each one, at most three at a time. Each bucket
 * resumes from the time stored in the profile's state.json or, when none is stored, from the
 * oldest point on the server. It then queries fixed-size time windows up to a cut-off fixed at the
 * start of the run. Each window's annotated CSV is split by ParseCsvLine, turned into lines by
 * RowToLineProtocol and streamed into one file per bucket per run, and the state is saved after
 * that file closes. RestoreAsync reads such files and posts their lines in batches to one target
 * bucket.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using InfluxBackupWinForms;
using Newtonsoft.Json.Linq;

namespace InfluxBackupWinForms
{
    /// <summary>
    /// Last backed-up position for one bucket. LastTime is a UTC, second-precision time ending in Z
    /// and is used as the start of the next run's first window.
    /// </summary>
    public class BucketState
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("last_time")]
        public string LastTime { get; set; }
    }

    /// <summary>
    /// Per-profile backup progress, keyed by bucket name and kept in state.json in the same profile
    /// folder as the config.
    /// </summary>
    public class InfluxState
    {
        [Newtonsoft.Json.JsonProperty("buckets")]
        public Dictionary<string, BucketState> Buckets { get; set; } = new Dictionary<string, BucketState>();

        public static string GetStatePath(string profile)
        {
            string assemblyDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return System.IO.Path.Combine(assemblyDir, "InfluxDB", "profiles", profile, "state.json");
        }

        /// <summary>
        /// A missing file, or a file holding JSON null, yields an empty state, so every bucket then
        /// gets a full backup.
        /// </summary>
        public static InfluxState Load(string profile)
        {
            string path = GetStatePath(profile);
            if (!System.IO.File.Exists(path)) return new InfluxState();
            string json = System.IO.File.ReadAllText(path);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<InfluxState>(json) ?? new InfluxState();
        }

        /// <summary>
        /// Rewrites the whole file on each call. BackupAsync calls it inside its lock, once for
        /// each bucket it processes.
        /// </summary>
        public void Save(string profile)
        {
            string path = GetStatePath(profile);
            string dir = System.IO.Path.GetDirectoryName(path);
            if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
            System.IO.File.WriteAllText(path, json);
        }
    }

    public class InfluxBackupService
    {
        public async Task BackupAsync(string profile, InfluxBackupConfig config, IProgress<string> progress)
        {
            var client = new InfluxClient(config.Url, config.Org);
            // Any auth mode other than "password", including null, uses token auth.
            if (config.Auth.Mode == "password")
            {
                client.AuthPassword(config.Auth.User, config.Auth.Password);
            }
            else
            {
                client.AuthToken(config.Auth.Token);
            }

            progress?.Report($"[profile={profile}] 連線至來源: {config.Url} (org={config.Org})");
            
            // Loaded once and shared by all bucket tasks. Each task replaces only its own entry
            // but saves the whole state.
            var state = InfluxState.Load(profile);
            string backupDir = config.BackupDir;
            // An empty BackupDir falls back to influx-backups/<profile> in the user's home folder.
            if (string.IsNullOrEmpty(backupDir))
            {
                backupDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "influx-backups", profile);
            }
            
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }

            // 1. 識別目標 Bucket
            List<string> targetBuckets = new List<string>();
            // Only a string token equal to "all", in any letter case, triggers discovery. An array
            // supplies names as they are. Any other string, a null value or another token type
            // leaves the list empty, and the run ends just below.
            if (config.Buckets is JToken && config.Buckets.Type == JTokenType.String && config.Buckets.ToString().ToLower() == "all")
            {
                targetBuckets = await DiscoverBucketsAsync(client);
            }
            else if (config.Buckets is JArray arr)
            {
                targetBuckets = arr.Select(x => x.ToString()).ToList();
            }

            if (!targetBuckets.Any())
            {
                progress?.Report("找不到任何可備份的 bucket。");
                return;
            }

            progress?.Report($"準備備份的 buckets: {string.Join(", ", targetBuckets)}");

            // The cut-off is fixed once for all buckets and cut to whole seconds, because window
            // bounds and LastTime are written with second precision. For example, 12:00:05.7
            // becomes 12:00:05, so the stored end equals the bound actually queried.
            DateTime nowUtc = DateTime.UtcNow;
            // Truncate to second
            nowUtc = new DateTime(nowUtc.Ticks - (nowUtc.Ticks % TimeSpan.TicksPerSecond), nowUtc.Kind);

            // A local-time stamp shared by every file written in this run.
            string runStamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            // Parsed before any task starts, so a malformed window throws before any query is
            // sent.
            var windowSpan = ParseWindow(config.Window);
            int totalPoints = 0;

            // Limits concurrent bucket tasks to three. The loop waits on the semaphore before
            // starting each task, and each task releases it in its outer finally, also on an early
            // return or an exception.
            var sem = new SemaphoreSlim(3);
            var tasks = new List<Task>();
            var lockObj = new object();

            foreach (var bucketName in targetBuckets)
            {
                string bn = bucketName;
                await sem.WaitAsync();
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        // A bucket without an entry gets an empty state and therefore takes the
                        // full-backup path.
                        var binfo = state.Buckets.ContainsKey(bn) ? state.Buckets[bn] : new BucketState();
                        
                        string mode = "增量";
                        DateTime startDt;
                        // A stored time is converted to UTC. If it is missing or does not parse,
                        // the oldest point on the server is used instead.
                        if (!string.IsNullOrEmpty(binfo.LastTime) && DateTime.TryParse(binfo.LastTime, null, DateTimeStyles.RoundtripKind, out DateTime lastDt))
                        {
                            startDt = lastDt.ToUniversalTime();
                        }
                        else
                        {
                            progress?.Report($"  ○ 正在向伺服器查詢 {bn} 的最舊資料時間 (遠端運算中，可能需要幾分鐘)...");
                            DateTime? earliest = await GetEarliestTimeAsync(client, bn);
                            if (!earliest.HasValue)
                            {
                                progress?.Report($"  ○ {bn}: 沒有資料，略過。");
                                return;
                            }
                            startDt = earliest.Value;
                            progress?.Report($"  ○ 找到最舊資料起點: {startDt.ToLocalTime():yyyy-MM-dd HH:mm:ss}");
                            mode = "全量";
                        }

                        // A start at or after the cut-off means an earlier run already reached it.
                        if (startDt >= nowUtc)
                        {
                            progress?.Report($"  ○ {bn}: 無新資料。");
                            return;
                        }

                        // Characters other than letters, digits, underscore and hyphen become
                        // underscores, so "sys.cpu/1" gives "sys_cpu_1" in the file name.
                        string safeName = System.Text.RegularExpressions.Regex.Replace(bn, @"[^\w\-]", "_");
                        string fname = $"{safeName}_{runStamp}.lp.gz";
                        string fpath = System.IO.Path.Combine(backupDir, fname);

                        int count = 0;
                        DateTime cursor = startDt;
                        try
                        {
                            // FileMode.Create overwrites a file of the same name. Disposing the
                            // writer flushes and closes the gzip stream and the file before the
                            // finally block saves the state.
                            using (var fs = new FileStream(fpath, FileMode.Create, FileAccess.Write, FileShare.None, 65536))
                            using (var gz = new GZipStream(fs, CompressionLevel.Fastest))
                            using (var writer = new System.IO.StreamWriter(gz, new UTF8Encoding(false), 65536))
                            {
                                // Windows step forward from cursor and the last one is clipped.
                                // For example, a start at 00:00 on day 1 with window 1d and a
                                // cut-off at 06:00 on day 3 gives three queries: day 1 to day 2,
                                // day 2 to day 3, and day 3 from 00:00 to 06:00.
                                while (cursor < nowUtc)
                                {
                                    DateTime wEnd = cursor + windowSpan;
                                    if (wEnd > nowUtc) wEnd = nowUtc;

                                    progress?.Report($"  [{bn}] 下載區段: {cursor.ToLocalTime():MM-dd HH:mm} ~ {wEnd.ToLocalTime():MM-dd HH:mm} ...");

                                    int pointsInWindow = await StreamWindowAsync(client, bn, cursor, wEnd, writer, progress);
                                    count += pointsInWindow;

                                    progress?.Report($"    [{bn}] → 本區段 {pointsInWindow:N0} 筆，累計 {count:N0} 筆");

                                    cursor = wEnd;
                                }
                            }
                        }
                        finally
                        {
                            // 即時更新狀態防短當: the state moves to the end of the last whole
                            // window only once the file is closed, so its points are on disk. A
                            // finished run marks the bucket complete up to the cut-off even when
                            // no points were found, so the next run starts there.
                            lock (lockObj)
                            {
                                // If a window throws, cursor still holds that window's start, so
                                // the next run queries that window again. The exception leaves the
                                // task after this save, and the partly written file stays on disk.
                                state.Buckets[bn] = new BucketState
                                {
                                    Name = bn,
                                    LastTime = cursor.ToString("yyyy-MM-ddTHH:mm:ssZ")
                                };
                                state.Save(profile);
                            }
                        }

                        // An empty file is removed so that runs without new points leave no file;
                        // the state was still advanced above.
                        if (count == 0)
                        {
                            File.Delete(fpath);
                            progress?.Report($"  ○ {bn}: {mode}，無新資料。");
                        }
                        else
                        {
                            double sizeKb = new FileInfo(fpath).Length / 1024.0;
                            progress?.Report($"  ✔ {bn}: {mode} {count:N0} 筆 → {fname} ({sizeKb:F1} KiB)");
                            lock (lockObj)
                            {
                                totalPoints += count;
                            }
                        }
                    }
                    finally
                    {
                        sem.Release();
                    }
                }));
            }

            // An exception from any bucket task is rethrown here once all tasks have finished.
            await Task.WhenAll(tasks);
            // The bucket count also includes buckets that were skipped for having no data.
            progress?.Report($"完成！共 {targetBuckets.Count} 個 bucket，新增 {totalPoints:N0} 筆資料。");
        }

        /// <summary>
        /// Accepts digits followed by one lowercase unit after trimming, so " 12h " gives 12 hours.
        /// "1D", "1w" or an empty string throw here, and a count too large for int throws from
        /// int.Parse.
        /// </summary>
        private TimeSpan ParseWindow(string w)
        {
            var m = System.Text.RegularExpressions.Regex.Match(w.Trim(), @"^(\d+)([mhd])$");
            if (!m.Success) throw new Exception("時間窗格式錯誤: " + w);
            int times = int.Parse(m.Groups[1].Value);
            string unit = m.Groups[2].Value;
            if (unit == "m") return TimeSpan.FromMinutes(times);
            if (unit == "h") return TimeSpan.FromHours(times);
            if (unit == "d") return TimeSpan.FromDays(times);
            return TimeSpan.FromDays(7);
        }

        /// <summary>
        /// Columns that never become tags: the leading annotation columns (the empty name, result
        /// and table) and the InfluxDB system columns. Every other column with a non-empty value
        /// becomes a tag.
        /// </summary>
        private static readonly HashSet<string> SysCols = new HashSet<string> { "", "result", "table", "_time", "_value", "_field", "_measurement", "_start", "_stop", "_result" };

        /// <summary>
        /// The header is the first CSV row that names both table and name. Names starting with an
        /// underscore, which mark InfluxDB system buckets, are skipped, and duplicates collapse in
        /// the set.
        /// </summary>
        private async Task<List<string>> DiscoverBucketsAsync(InfluxClient client)
        {
            string flux = "buckets()\n|> keep(columns: [\"name\"])\n|> group()\n|> sort(columns: [\"name\"])";
            using (Stream stream = await client.QueryStreamAsync(flux))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                HashSet<string> buckets = new HashSet<string>();
                string[] header = null;
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;
                    string[] rec = ParseCsvLine(line);
                    if (rec.Contains("table") && rec.Contains("name"))
                    {
                        header = rec;
                        continue;
                    }
                    if (header == null) continue;
                    int nameIdx = Array.IndexOf(header, "name");
                    if (nameIdx >= 0 && nameIdx < rec.Length)
                    {
                        string name = rec[nameIdx].Trim();
                        if (!string.IsNullOrEmpty(name) && !name.StartsWith("_")) buckets.Add(name);
                    }
                }
                return buckets.ToList();
            }
        }

        /// <summary>
        /// first() takes the earliest point of each series table, group() merges them, and sort
        /// plus limit keep one row. The result is the oldest point at or after the Unix epoch; null
        /// means no row came back or no _time parsed.
        /// </summary>
        private async Task<DateTime?> GetEarliestTimeAsync(InfluxClient client, string bucket)
        {
            string flux = $"from(bucket: \"{EscapeFlux(bucket)}\")\n|> range(start: time(v: 0))\n|> first()\n|> keep(columns: [\"_time\"])\n|> group()\n|> sort(columns: [\"_time\"])\n|> limit(n: 1)";
            using (Stream stream = await client.QueryStreamAsync(flux))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string[] header = null;
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;
                    string[] rec = ParseCsvLine(line);
                    if (rec.Contains("table") && rec.Contains("_time"))
                    {
                        header = rec;
                        continue;
                    }
                    if (header == null) continue;
                    int timeIdx = Array.IndexOf(header, "_time");
                    if (timeIdx >= 0 && timeIdx < rec.Length)
                    {
                        string tStr = rec[timeIdx];
                        if (DateTime.TryParse(tStr, null, DateTimeStyles.RoundtripKind, out DateTime dt))
                        {
                            return dt.ToUniversalTime();
                        }
                    }
                }
            }
            return null;
        }

        private async Task<int> StreamWindowAsync(InfluxClient client, string bucket, DateTime start, DateTime stop, StreamWriter gzWriter, IProgress<string> progress = null)
        {
            // Bounds use second precision, matching the whole-second cursors. range includes start
            // and excludes stop, so adjacent windows neither overlap nor leave a gap.
            string startExpr = $"time(v: \"{start:yyyy-MM-ddTHH:mm:ssZ}\")";
            string stopExpr = $"time(v: \"{stop:yyyy-MM-ddTHH:mm:ssZ}\")";

            string flux = $"from(bucket: \"{EscapeFlux(bucket)}\")\n" +
                          $"|> range(start: {startExpr}, stop: {stopExpr})\n" +
                          $"|> drop(columns: [\"_start\", \"_stop\"])";

            int count = 0;
            StringBuilder sb = new StringBuilder(262144);

            using (Stream stream = await client.QueryStreamAsync(flux))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 65536))
            {
                string[] datatypes = null;
                string[] header = null;
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    string[] rec = ParseCsvLine(line);
                    if (rec.Length == 0 || rec.All(string.IsNullOrWhiteSpace)) continue;

                    // Any annotation row ends the current table block. A #datatype row is kept for
                    // value types, and a new header row must be seen before further rows are
                    // converted.
                    if (rec[0].StartsWith("#"))
                    {
                        if (rec[0] == "#datatype") datatypes = rec;
                        header = null;
                        continue;
                    }

                    // The column-name row of a table block starts with an empty column, followed
                    // by result and table.
                    if (rec.Length >= 3 && rec[0] == "" && rec[1] == "result" && rec[2] == "table")
                    {
                        header = rec;
                        continue;
                    }

                    if (header == null) continue;

                    string lpLine = RowToLineProtocol(header, datatypes, rec);
                    if (lpLine != null)
                    {
                        sb.AppendLine(lpLine);
                        count++;
                        // Every 2000 rows the buffer goes to the gzip writer and progress is
                        // reported; the remainder is written after the stream ends.
                        if (count % 2000 == 0)
                        {
                            await gzWriter.WriteAsync(sb.ToString());
                            sb.Clear();
                            progress?.Report($"    ... 已接收 {count:N0} 筆");
                        }
                    }
                }

                if (sb.Length > 0)
                {
                    await gzWriter.WriteAsync(sb.ToString());
                }
            }
            return count;
        }

        /// <summary>
        /// Builds one line-protocol line from one CSV row. It returns null when the row lacks a
        /// measurement, field, value or time, or when the time or value cannot be converted. For
        /// example, measurement cpu, field usage, double value 1.5 and a host column holding "a b"
        /// give cpu,host=a\ b usage=1.5 followed by the time in nanoseconds.
        /// </summary>
        private string RowToLineProtocol(string[] header, string[] datatypes, string[] rec)
        {
            Dictionary<string, string> colVal = new Dictionary<string, string>();
            Dictionary<string, string> colType = new Dictionary<string, string>();
            for (int i = 0; i < header.Length && i < rec.Length; i++)
            {
                // A repeated column name keeps its later value.
                colVal[header[i]] = rec[i];
                if (datatypes != null && i < datatypes.Length)
                {
                    colType[header[i]] = datatypes[i];
                }
            }

            colVal.TryGetValue("_measurement", out string meas);
            colVal.TryGetValue("_field", out string field);
            colVal.TryGetValue("_value", out string valRaw);
            colVal.TryGetValue("_time", out string tRaw);

            if (string.IsNullOrEmpty(meas) || string.IsNullOrEmpty(field) || string.IsNullOrEmpty(valRaw) || string.IsNullOrEmpty(tRaw)) return null;

            long? ns = Rfc3339ToNs(tRaw);
            if (ns == null) return null;

            colType.TryGetValue("_value", out string vtype);
            string valLp = FormatValue(valRaw, vtype);
            if (valLp == null) return null;

            // Tags are sorted by key, so equal rows produce identical lines. Empty values are left
            // out because line protocol has no empty tag value.
            var tags = colVal.Where(kv => !SysCols.Contains(kv.Key) && !string.IsNullOrEmpty(kv.Value)).OrderBy(kv => kv.Key).ToList();
            string tagStr = EscapeMeas(meas);
            if (tags.Count > 0)
            {
                tagStr += "," + string.Join(",", tags.Select(kv => $"{EscapeKey(kv.Key)}={EscapeKey(kv.Value)}"));
            }

            return $"{tagStr} {EscapeKey(field)}={valLp} {ns}";
        }

        /// <summary>
        /// Maps a Flux CSV value to its line-protocol form. long gets an i suffix (42 becomes 42i)
        /// and unsignedLong gets a u suffix. boolean accepts true, t or 1 and turns anything else
        /// into false. Text-like types are quoted, and a missing or unknown type passes numbers
        /// through and quotes the rest. A long or unsigned value that does not parse returns null,
        /// which drops the row.
        /// </summary>
        private string FormatValue(string val, string vtype)
        {
            if (vtype == "double" || vtype == "float")
                return double.TryParse(val, out _) ? val : "\"" + EscapeStr(val) + "\"";
            if (vtype == "long")
                return long.TryParse(val, out long d) ? d.ToString() + "i" : null;
            if (vtype == "unsignedLong")
                return ulong.TryParse(val, out ulong u) ? u.ToString() + "u" : null;
            if (vtype == "boolean")
            {
                string vb = val.ToLower();
                return (vb == "true" || vb == "t" || vb == "1") ? "true" : "false";
            }
            if (vtype == "string" || vtype == "base64Binary" || vtype == "duration" || (vtype != null && vtype.StartsWith("dateTime")))
                return "\"" + EscapeStr(val) + "\"";
            return double.TryParse(val, out _) ? val : "\"" + EscapeStr(val) + "\"";
        }

        /// <summary>
        /// Seconds come from the date-time and zone part. The fraction is right-padded or cut to
        /// nine digits, so .5 adds 500000000 ns and .1234567891 adds 123456789 ns. Text without a
        /// zone does not match and returns null.
        /// </summary>
        private long? Rfc3339ToNs(string t)
        {
            var m = Regex.Match(t, @"(\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2})(?:\.(\d+))?(Z|[+-]\d{2}:?\d{2})");
            if (!m.Success) return null;
            string baseStr = m.Groups[1].Value + m.Groups[3].Value;
            if (!DateTime.TryParse(baseStr, null, DateTimeStyles.RoundtripKind, out DateTime dt)) return null;

            long sec = new DateTimeOffset(dt).ToUnixTimeSeconds();
            long nsFrac = 0;
            if (m.Groups[2].Success)
            {
                string frac = m.Groups[2].Value.PadRight(9, '0').Substring(0, 9);
                nsFrac = long.Parse(frac);
            }
            return sec * 1000000000L + nsFrac;
        }

        /// <summary>
        /// Escapes a bucket name for a Flux string literal. The next lines escape measurements
        /// (commas, spaces), keys and tag values (also equals signs) and string field values
        /// (backslashes, quotes).
        /// </summary>
        private string EscapeFlux(string s) => s.Replace("\\", "\\\\").Replace("\"", "\\\"");
        private string EscapeMeas(string s) => s.Replace(",", "\\,").Replace(" ", "\\ ");
        private string EscapeKey(string s) => s.Replace(",", "\\,").Replace("=", "\\=").Replace(" ", "\\ ");
        private string EscapeStr(string s) => s.Replace("\\", "\\\\").Replace("\"", "\\\"");

        /// <summary>
        /// Simple CSV split: quote characters toggle quoting and are removed, and commas inside
        /// quotes stay in the field. A doubled quote ("") inside quotes gives one quote character.
        /// </summary>
        private string[] ParseCsvLine(string line)
        {
            // An empty line yields one empty field, and a trailing comma adds a trailing empty
            // field, so a,"b,c", splits into a, b,c and an empty string.
            List<string> res = new List<string>();
            bool inQuotes = false;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"')
                {
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        sb.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else if (c == ',' && !inQuotes)
                {
                    res.Add(sb.ToString());
                    sb.Clear();
                }
                else
                {
                    sb.Append(c);
                }
            }
            res.Add(sb.ToString());
            return res.ToArray();
        }

        /// <summary>
        /// Each existing file is streamed line by line. It is decompressed when its name ends in
        /// .gz, in any letter case, and read as plain text otherwise; paths that do not exist are
        /// skipped without a report.
        /// </summary>
        public async Task RestoreAsync(string[] gzFilePaths, string targetBucket, InfluxBackupConfig config, IProgress<string> progress)
        {
            var client = new InfluxClient(config.Url, config.Org);
            if (config.Auth.Mode == "password")
            {
                client.AuthPassword(config.Auth.User, config.Auth.Password);
            }
            else
            {
                client.AuthToken(config.Auth.Token);
            }

            progress?.Report($"還原至 {config.Url} (org={config.Org}, bucket={targetBucket})");

            int totalLines = 0;
            foreach (string path in gzFilePaths)
            {
                if (!File.Exists(path)) continue;
                
                List<string> batch = new List<string>();
                int n = 0;
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    Stream readStream = fs;
                    if (path.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
                    {
                        readStream = new GZipStream(fs, CompressionMode.Decompress);
                    }

                    using (var reader = new StreamReader(readStream, Encoding.UTF8))
                    {
                        string line;
                        while ((line = await reader.ReadLineAsync()) != null)
                        {
                            // Lines are trimmed and blank ones skipped, so n counts only the lines
                            // that are sent.
                            line = line.Trim();
                            if (string.IsNullOrEmpty(line)) continue;
                            
                            batch.Add(line);
                            n++;
                            
                            // Sends every 5000 lines, plus the remainder after the file is closed.
                            // Each batch is newline-joined with a trailing newline. A failing
                            // write throws and stops the remaining files, while batches already
                            // sent stay written.
                            if (batch.Count >= 5000)
                            {
                                await client.WriteAsync(targetBucket, string.Join("\n", batch) + "\n");
                                batch.Clear();
                            }
                        }
                    }
                }

                if (batch.Count > 0)
                {
                    await client.WriteAsync(targetBucket, string.Join("\n", batch) + "\n");
                }

                totalLines += n;
                progress?.Report($"  ✔ {Path.GetFileName(path)}: {n:N0} 行");
            }

            progress?.Report($"完成: 共回灌 {totalLines:N0} 行。");
        }
    }
}
