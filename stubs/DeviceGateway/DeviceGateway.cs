// Stand-in for the network gateway that Records finds and drives (a device: no software of it can
// be had). It answers the UDP discovery on port 1082 (the reply that ParseDeviceFields reads) and
// the TCP command channel on MainForm4.CommandPort with the codes that Records' dispatchers
// DispatchCommand2 and DispatchStatusCommand handle: for a job code it sends the job's "ready"
// code, waits for the PC's messages of that step, then sends the "done" code. Files go through
// the SFTP server of the machine, not through this; the packages the PC uploads there are unpacked
// in the gateway's configuration tree (Folder), where later jobs read them back. Run: mono
// DeviceGateway.exe [address [status]] (127.0.0.1 unless given; Enter ends it), or start it
// in-process with new DeviceGateway().Start().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using App.Strings;
using ICSharpCode.SharpZipLib.Tar;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using Records;

namespace Stubs
{
    public class DeviceGateway : IDisposable
    {
        public const int DiscoveryPort = 1082;

        // Discovery is read on every address, so that a broadcast reaches each gateway on this
        // machine, and answered from the gateway's own address, which the PC lists.
        private readonly UdpClient discovery = new UdpClient();

        private readonly UdpClient answers;

        private readonly TcpListener commands;

        /// <summary>The gateway's own address: 127.0.0.1, or another loopback address for a second one.</summary>
        public readonly IPAddress Address;

        private readonly DateTime started = DateTime.Now;

        public DeviceGateway() : this(IPAddress.Loopback)
        {
        }

        public DeviceGateway(IPAddress address)
        {
            Address = address;
            discovery.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            discovery.Client.Bind(new IPEndPoint(IPAddress.Any, DiscoveryPort));
            answers = new UdpClient(new IPEndPoint(address, 0));
            commands = new TcpListener(address, MainForm4.CommandPort);
        }

        // Job code -> ("ready", "done"), from the branches of DispatchCommand2 and
        // DispatchStatusCommand.
        private readonly Dictionary<string, string[]> replies = new Dictionary<string, string[]>
        {
            { StringTable.LookupString994(), new[] { StringTable.LookupString856(), StringTable.LookupString857() } },
            { StringTable.LookupString995(), new[] { StringTable.LookupString858(), StringTable.LookupString859() } },
            { StringTable.LookupString1048(), new[] { StringTable.LookupString860(), StringTable.LookupString861() } },
            { StringTable.LookupString996(), new[] { StringTable.LookupString862(), StringTable.LookupString863() } },
            { StringTable.LookupString357(), new[] { StringTable.LookupString361(), StringTable.LookupString362() } },
            { StringTable.LookupString1002(), new[] { StringTable.LookupString864(), StringTable.LookupString865() } },
            { StringTable.LookupString1003(), new[] { StringTable.LookupString866(), StringTable.LookupString867() } },
            { StringTable.LookupString650(), new[] { StringTable.LookupString868(), StringTable.LookupString869() } },
            { StringTable.LookupString884(), new[] { StringTable.LookupString871(), StringTable.LookupString872() } },
            { StringTable.LookupString1004(), new[] { StringTable.LookupString873(), StringTable.LookupString874() } },
            { StringTable.LookupString1005(), new[] { StringTable.LookupString876(), StringTable.LookupString877() } },
            { StringTable.LookupString1078(), new[] { StringTable.LookupString878(), StringTable.LookupString879() } },
            { StringTable.LookupString901(), new[] { StringTable.LookupString886(), StringTable.LookupString887() } },
            { StringTable.LookupString997(), new[] { StringTable.LookupString888(), StringTable.LookupString889() } },
            { StringTable.LookupString998(), new[] { StringTable.LookupString890(), StringTable.LookupString891() } },
            { StringTable.LookupString999(), new[] { StringTable.LookupString892(), StringTable.LookupString893() } },
            { StringTable.LookupString1000(), new[] { StringTable.LookupString894(), StringTable.LookupString895() } },
            { StringTable.LookupString1001(), new[] { StringTable.LookupString896(), StringTable.LookupString897() } },
            { StringTable.LookupString1053(), new[] { StringTable.LookupString898(), StringTable.LookupString899() } },
            // J17's upload of the update file, taken on the '7' replies in update mode.
            { StringTable.LookupString1036(), new[] { StringTable.LookupString860(), StringTable.LookupString861() } },
        };

        // Requests that join the job code and the key without a separator: code -> the job whose
        // replies they get (J17's download of the devices' results before the update, answered
        // with the download replies, as the upload in update mode takes the '7' ones).
        private readonly Dictionary<string, string> joined = new Dictionary<string, string>
        {
            { StringTable.LookupString1531(), StringTable.LookupString996() },
        };

        /// <summary>
        /// What the gateway reports of itself to the version request (LS1566 + key + version):
        /// its parts as "key#value", after its own address, which names the definition. The update
        /// (J17) takes a part with a value, the companion tool (J20) the flags set to True.
        /// </summary>
        public Dictionary<string, string> Parts = new Dictionary<string, string>
        {
            { StringTable.LookupString1567(), "" },
            { StringTable.LookupString1568(), "1.0" },
            { StringTable.LookupString1612(), "True" },
            { StringTable.LookupString1613(), "False" },
            { StringTable.LookupString1614(), "False" },
        };

        /// <summary>
        /// The PC's message that ends the step of a job whose step is an SFTP transfer; the done
        /// code follows it, after the packages received are installed.
        /// </summary>
        private readonly Dictionary<string, string> stepEnds = new Dictionary<string, string>
        {
            { StringTable.LookupString1004(), StringTable.LookupString932() },
            { StringTable.LookupString1002(), StringTable.LookupString1128() },
            { StringTable.LookupString995(), StringTable.LookupString1123() },
            { StringTable.LookupString357(), StringTable.LookupString366() },
            { StringTable.LookupString997(), StringTable.LookupString903() },
            { StringTable.LookupString998(), StringTable.LookupString905() },
            { StringTable.LookupString999(), StringTable.LookupString907() },
            { StringTable.LookupString1000(), StringTable.LookupString909() },
            { StringTable.LookupString1001(), StringTable.LookupString911() },
            { StringTable.LookupString1053(), StringTable.LookupString913() },
        };

        // Settings jobs whose packages carry certificates, which the gateway installs and drops.
        private readonly string[] certificateJobs = { StringTable.LookupString997(), StringTable.LookupString998(), StringTable.LookupString999(), StringTable.LookupString1000(), StringTable.LookupString1001(), StringTable.LookupString1053() };

        /// <summary>
        /// The gateway's own files: the folder of its SFTP account (the first entry of
        /// SftpProfiles.json beside this program). The packages the PC uploads there (tar, or zip)
        /// are unpacked into its configuration tree, the subfolder LookupString930, where the PC
        /// reads them back; null: none.
        /// </summary>
        public string Folder = ReadProfileFolder();

        /// <summary>
        /// Field 0 of the discovery reply; it carries the family marker, the marker of the
        /// family's SFTP profile, the device type whose port names the workbooks' check knows
        /// (J12) and the marker of the devices whose settings package J14 edits.
        /// </summary>
        public string Model = "GW-" + StringTable.LookupString388() + "-" + StringTable.LookupString1012() + "-" + StringTable.LookupString1242() + "-" + StringTable.LookupString989();

        /// <summary>The requests received on the command channel ("job code, separator, key").</summary>
        public readonly List<string> Requests = new List<string>();

        /// <summary>
        /// Held while a step's packages are unpacked. Mono refuses to write a file that another
        /// handle of the same process holds open, so a reader in the process that starts the
        /// stand-in takes it to read the tree whole.
        /// </summary>
        public readonly object Installing = new object();

        /// <summary>
        /// The certificate status that the status job (LS901) reports: per certificate kind
        /// (the keys MainForm and ConvertJsonSummary read) installed, valid, days left.
        /// </summary>
        public string Status = new Newtonsoft.Json.Linq.JObject
        {
            { StringTable.LookupString919(), new Newtonsoft.Json.Linq.JArray(1, 1, 200) },
            { StringTable.LookupString920(), new Newtonsoft.Json.Linq.JArray(1, 1, 200) },
            { StringTable.LookupString921(), new Newtonsoft.Json.Linq.JArray(1, 1, 200) },
            { StringTable.LookupString922(), new Newtonsoft.Json.Linq.JArray(1, 1, 200) },
            { StringTable.LookupString923(), new Newtonsoft.Json.Linq.JArray(1, 1, 200) },
            { StringTable.LookupString924(), new Newtonsoft.Json.Linq.JArray(1, 1, 200) },
            { StringTable.LookupString926(), new Newtonsoft.Json.Linq.JArray(1, 1, 200) },
        }.ToString(Newtonsoft.Json.Formatting.None);

        public void Start()
        {
            commands.Start();
            new Thread(AnswerDiscovery) { IsBackground = true }.Start();
            new Thread(AcceptCommands) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            discovery.Close();
            answers.Close();
            commands.Stop();
        }

        private void AnswerDiscovery()
        {
            try
            {
                while (true)
                {
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = discovery.Receive(ref sender);
                    if (request.Length == 2 && request[0] == 0x0A && request[1] == 0x60)
                    {
                        // model $ name $ address $ version $ web port $ mode, as ParseDeviceFields
                        // reads it; the PC appends the sender's address and the elapsed time.
                        string reply = string.Join("$", Model, "gateway", Address, "1.0", "8000", "");
                        byte[] data = Encoding.UTF8.GetBytes(reply);
                        answers.Send(data, data.Length, sender);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        private void AcceptCommands()
        {
            try
            {
                while (true)
                {
                    Socket client = commands.AcceptSocket();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(Socket client)
        {
            try
            {
                string request = Read(client, 10000);
                lock (Requests)
                {
                    Requests.Add(request);
                }
                string[] codes = null;
                foreach (KeyValuePair<string, string[]> job in replies)
                {
                    if (request != null && request.Split(new[] { StringTable.LookupString71() }, StringSplitOptions.None)[0] == job.Key)
                    {
                        codes = job.Value;
                    }
                }
                foreach (KeyValuePair<string, string> job in joined)
                {
                    if (request != null && request.StartsWith(job.Key))
                    {
                        codes = replies[job.Value];
                    }
                }
                if (request != null && request.StartsWith(StringTable.LookupString1566()))
                {
                    // The version request is answered with the job's own code and the definition.
                    string name = ((IPEndPoint)client.LocalEndPoint).Address.ToString();
                    Send(client, StringTable.LookupString1081() + StringTable.LookupString71() + name + StringTable.LookupString71() + string.Join(StringTable.LookupString71(), Parts.Select(part => part.Key + "#" + part.Value)));
                }
                else if (codes == null)
                {
                    // Unknown job: the device-side error of DispatchCommand2 ('0').
                    Send(client, StringTable.LookupString875());
                }
                else
                {
                    // The "ready" code carries the model, which the J4 handshake and the report
                    // handlers read as the argument. The J4 query's report has four fields, which
                    // ProcessReceivedMessages reads after the address: model, version, name and
                    // the seconds the gateway has been running. That of the status job is the status.
                    string report = codes[0] == StringTable.LookupString868() ? string.Join(StringTable.LookupString71(), Model, "1.0", "gateway", (int)(DateTime.Now - started).TotalSeconds) : Model;
                    Send(client, codes[0] + StringTable.LookupString71() + (codes[0] == StringTable.LookupString886() ? Status : report));
                    // The step ends when the PC has sent something and then stays quiet. A step
                    // that ends with the PC's acknowledgement after an SFTP transfer of its own
                    // (the '7' and '3' file steps, and those of stepEnds) waits for that, or for
                    // the PC to close.
                    DateTime stepStarted = DateTime.Now;
                    string job = request.Split(new[] { StringTable.LookupString71() }, StringSplitOptions.None)[0];
                    bool ends = stepEnds.TryGetValue(job, out string end);
                    string step = Read(client, 120000);
                    bool acknowledged = codes[0] == StringTable.LookupString860() || codes[0] == StringTable.LookupString862();
                    while (step != null && !(acknowledged && (step.Contains(StringTable.LookupString882()) || step.Contains(StringTable.LookupString932()))) && !(ends && step.Contains(end)))
                    {
                        string next = Read(client, acknowledged || ends ? 120000 : 2000);
                        step = next == null ? null : step + next;
                    }
                    if (ends)
                    {
                        lock (Installing)
                        {
                            Install(stepStarted, certificateJobs.Contains(job));
                        }
                    }
                    Send(client, codes[1]);
                }
                // Wait for the PC to close.
                Read(client, 10000);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Unpacks each package uploaded during the step into the configuration tree, as the
        /// gateway installs it. A certificate package is then removed; a settings package stays,
        /// as the package the PC downloads to edit (J14).
        /// </summary>
        private void Install(DateTime since, bool drop)
        {
            if (Folder == null || !Directory.Exists(Folder))
            {
                return;
            }
            string tree = Path.Combine(Folder, StringTable.LookupString930());
            // Oldest first, so that the newest package's files are the ones that stay.
            foreach (string file in Directory.GetFiles(Folder).Where(file => File.GetLastWriteTime(file) >= since).OrderBy(File.GetLastWriteTime))
            {
                if (file.EndsWith(StringTable.LookupString825()))
                {
                    using (Stream stream = File.OpenRead(file))
                    using (TarArchive archive = TarArchive.CreateInputTarArchive(stream, Encoding.UTF8))
                    {
                        archive.ExtractContents(tree);
                    }
                }
                else if (file.EndsWith(StringTable.LookupString824()))
                {
                    // A zip it cannot open (locked with a key it has not got, or damaged) stays
                    // in the folder as an uploaded file, as a plain file does.
                    try
                    {
                        using (ZipFile archive = ZipFile.Read(file))
                        {
                            archive.ExtractAll(tree, ExtractExistingFileAction.OverwriteSilently);
                        }
                    }
                    catch (ZipException)
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }
                if (drop)
                {
                    File.Delete(file);
                }
            }
        }

        private static string ReadProfileFolder()
        {
            string profiles = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SftpProfiles.json");
            return File.Exists(profiles) ? (string)JArray.Parse(File.ReadAllText(profiles))[0]["folder"] : null;
        }

        private static string Read(Socket client, int timeout)
        {
            byte[] buffer = new byte[1024];
            client.ReceiveTimeout = timeout;
            try
            {
                int count = client.Receive(buffer);
                return count > 0 ? Encoding.UTF8.GetString(buffer, 0, count) : null;
            }
            catch (SocketException)
            {
                return null;
            }
        }

        private static void Send(Socket client, string text)
        {
            client.Send(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>The arguments, if given, are the address and the certificate status (JSON) to report.</summary>
        public static void Main(string[] args)
        {
            using (DeviceGateway gateway = new DeviceGateway(IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1")))
            {
                if (args.Length > 1)
                {
                    gateway.Status = args[1];
                }
                gateway.Start();
                Console.WriteLine("Device gateway stand-in on " + gateway.Address + ": UDP " + DiscoveryPort + ", TCP " + MainForm4.CommandPort + ". Enter ends it.");
                Console.ReadLine();
            }
        }
    }
}
