using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace InfluxBackupWinForms
{
    /// <summary>
    /// Client of the InfluxDB 2 HTTP API (/api/v2): Flux queries answered as annotated CSV,
    /// line-protocol writes with nanosecond timestamps, and a token or a user/password sign-in.
    /// A reply other than 2xx throws with the server's status and message.
    /// </summary>
    public class InfluxClient
    {
        private readonly string url;
        private readonly string org;
        private readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        private string user, password;

        public InfluxClient(string url, string org)
        {
            this.url = url.TrimEnd('/');
            this.org = org;
        }

        public void AuthToken(string token)
        {
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", token);
        }

        /// <summary>
        /// Signs in (POST /api/v2/signin) before the next request; the session cookie then
        /// authorises the requests after it.
        /// </summary>
        public void AuthPassword(string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        public async Task<Stream> QueryStreamAsync(string flux)
        {
            var body = new JObject
            {
                ["query"] = flux,
                ["type"] = "flux",
                ["dialect"] = new JObject { ["header"] = true, ["annotations"] = new JArray("datatype", "group", "default") }
            };
            var request = new HttpRequestMessage(HttpMethod.Post, $"{url}/api/v2/query?org={Uri.EscapeDataString(org)}")
            {
                Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json")
            };
            request.Headers.Accept.ParseAdd("application/csv");
            HttpResponseMessage response = await SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            return await response.Content.ReadAsStreamAsync();
        }

        public async Task WriteAsync(string bucket, string lineProtocol)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, $"{url}/api/v2/write?org={Uri.EscapeDataString(org)}&bucket={Uri.EscapeDataString(bucket)}&precision=ns")
            {
                Content = new StringContent(lineProtocol, Encoding.UTF8, "text/plain")
            };
            (await SendAsync(request, HttpCompletionOption.ResponseContentRead)).Dispose();
        }

        /// <summary>
        /// Adds up the storage_shard_disk_size gauges of the server's /metrics (bytes on disk).
        /// </summary>
        public async Task<string> GetStorageInfoAsync()
        {
            HttpResponseMessage response = await SendAsync(new HttpRequestMessage(HttpMethod.Get, url + "/metrics"), HttpCompletionOption.ResponseContentRead);
            double bytes = 0;
            foreach (string line in (await response.Content.ReadAsStringAsync()).Split('\n'))
            {
                if (line.StartsWith("storage_shard_disk_size"))
                    bytes += double.Parse(line.Substring(line.LastIndexOf(' ') + 1), CultureInfo.InvariantCulture);
            }
            return $"Data on disk: {bytes / 1048576:F2} MiB";
        }

        private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completion)
        {
            if (user != null)
            {
                var signin = new HttpRequestMessage(HttpMethod.Post, url + "/api/v2/signin");
                signin.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
                user = null;
                (await SendAsync(signin, HttpCompletionOption.ResponseContentRead)).Dispose();
            }
            HttpResponseMessage response = await http.SendAsync(request, completion);
            if (!response.IsSuccessStatusCode)
            {
                string message = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException($"InfluxDB {(int)response.StatusCode} {response.ReasonPhrase}: {message}");
            }
            return response;
        }
    }
}
