// Stand-in for the network gateway that Records finds and drives (a device: no software of it can
// be had). It answers the UDP discovery on port 1082 and the TCP command channel on
// MainForm4.CommandPort as protocol.md describes: for a job code it sends the job's "ready" code,
// waits for the PC's messages of that step, then sends the "done" code. Files go through the SFTP
// server of the machine, not through this; the packages the PC uploads there are unpacked in the
// gateway's folder (Folder), where later jobs read them back. Run: mono DeviceGateway.exe (Enter
// ends it), or start it in-process with new DeviceGateway().Start().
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

        private readonly UdpClient discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, DiscoveryPort));

        private readonly TcpListener commands = new TcpListener(IPAddress.Loopback, MainForm4.CommandPort);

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
        };

        /// <summary>
        /// The PC's message that ends the step of a job whose step is an SFTP transfer; the done
        /// code follows it. Other jobs end their step when the PC stays quiet.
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

        public void Start()
        {
            commands.Start();
            new Thread(AnswerDiscovery) { IsBackground = true }.Start();
            new Thread(AcceptCommands) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            discovery.Close();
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
                        string reply = string.Join("$", Model, "gateway", "127.0.0.1", "1.0", "8000", "");
                        byte[] data = Encoding.UTF8.GetBytes(reply);
                        discovery.Send(data, data.Length, sender);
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
                string[] codes = null;
                foreach (KeyValuePair<string, string[]> job in replies)
                {
                    if (request != null && request.Split(new[] { StringTable.LookupString71() }, StringSplitOptions.None)[0] == job.Key)
                    {
                        codes = job.Value;
                    }
                }
                if (codes == null)
                {
                    // Unknown job: the device-side error of DispatchCommand2 ('0').
                    Send(client, StringTable.LookupString875());
                }
                else
                {
                    // The "ready" code carries the model, which the J4 handshake and the report
                    // handlers read as the argument.
                    Send(client, codes[0] + StringTable.LookupString71() + Model);
                    // The step ends when the PC has sent something and then stays quiet.
                    DateTime started = DateTime.Now;
                    string job = request.Split(new[] { StringTable.LookupString71() }, StringSplitOptions.None)[0];
                    string message = Read(client, 120000);
                    if (stepEnds.TryGetValue(job, out string end))
                    {
                        while (message != null && !message.Contains(end))
                        {
                            message = Read(client, 120000);
                        }
                        Install(started, certificateJobs.Contains(job));
                    }
                    else if (message != null)
                    {
                        while (Read(client, 2000) != null)
                        {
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

        // Settings jobs whose packages carry certificates, which the gateway installs and drops.
        private readonly string[] certificateJobs = { StringTable.LookupString997(), StringTable.LookupString998(), StringTable.LookupString999(), StringTable.LookupString1000(), StringTable.LookupString1001(), StringTable.LookupString1053() };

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
            foreach (string file in Directory.GetFiles(Folder).Where(file => File.GetLastWriteTime(file) >= since.AddSeconds(-1)))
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
                    using (ZipFile archive = ZipFile.Read(file))
                    {
                        archive.ExtractAll(tree, ExtractExistingFileAction.OverwriteSilently);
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

        public static void Main()
        {
            using (DeviceGateway gateway = new DeviceGateway())
            {
                gateway.Start();
                Console.WriteLine("Device gateway stand-in: UDP " + DiscoveryPort + ", TCP " + MainForm4.CommandPort + ". Enter ends it.");
                Console.ReadLine();
            }
        }
    }
}
