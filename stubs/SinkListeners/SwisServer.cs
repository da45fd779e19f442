// Stand-in for the SolarWinds Information Service (SWIS) REST API, over HTTPS on 127.0.0.1 with Basic
// authentication, holding alert definitions (Orion.AlertConfigurations) in memory: SWQL "SELECT cols FROM
// Orion.AlertConfigurations [WHERE col LIKE 'pattern']", Invoke Import/Export, DELETE by swis:// URI and
// BulkDelete. One request per connection (Connection: close).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SinkListeners
{
    /// <summary>One imported alert definition.</summary>
    public class AlertConfiguration
    {
        public int AlertID { get; set; }
        public string Name { get; set; }
        public string Severity { get; set; }
        public string Xml { get; set; }
    }

    public sealed class SwisServer : IDisposable
    {
        public const int DefaultPort = 17778;
        private const string BasePath = "/SolarWinds/InformationService/v3/Json/";

        private readonly TcpListener listener;
        private readonly X509Certificate2 certificate = StandInCertificate.Load();
        private readonly string authorization;
        private readonly object gate = new object();
        private int nextId = 1;

        public SwisServer(int port, string username, string password)
        {
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(AcceptLoop);
        }

        public List<AlertConfiguration> AlertConfigurations { get; } = new List<AlertConfiguration>();

        private async Task AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream()))
            {
                try
                {
                    ssl.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                    var (method, target, headers, body) = ReadRequest(ssl);
                    int status;
                    string answer;
                    if (!headers.TryGetValue("authorization", out var auth) || auth != authorization)
                        (status, answer) = (401, "{\"Message\":\"Unauthorized\"}");
                    else
                    {
                        try { (status, answer) = Handle(method, target, body); }
                        catch (Exception ex) { (status, answer) = (400, JsonConvert.SerializeObject(new { Message = ex.Message })); }
                    }
                    Console.WriteLine($"swis {method} {target} -> {status}");
                    byte[] content = Encoding.UTF8.GetBytes(answer ?? "");
                    string head = $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\nContent-Type: application/json\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    ssl.Write(headBytes, 0, headBytes.Length);
                    ssl.Write(content, 0, content.Length);
                    ssl.Flush();
                }
                catch (IOException) { }
                catch (System.Security.Authentication.AuthenticationException) { }
            }
        }

        private static (string, string, Dictionary<string, string>, string) ReadRequest(Stream stream)
        {
            var head = new List<byte>();
            while (head.Count < 4 || !(head[head.Count - 4] == '\r' && head[head.Count - 3] == '\n' && head[head.Count - 2] == '\r' && head[head.Count - 1] == '\n'))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new IOException("Connection closed.");
                head.Add((byte)b);
            }
            var lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var requestLine = lines[0].Split(' ');
            var headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2)).ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p[1].Trim());
            var body = new byte[headers.TryGetValue("content-length", out var length) ? int.Parse(length) : 0];
            for (int read = 0; read < body.Length;)
            {
                int n = stream.Read(body, read, body.Length - read);
                if (n <= 0)
                    throw new IOException("Connection closed.");
                read += n;
            }
            return (requestLine[0], requestLine[1], headers, Encoding.UTF8.GetString(body));
        }

        private (int, string) Handle(string method, string target, string body)
        {
            if (!target.StartsWith(BasePath))
                return (404, null);
            string path = target.Substring(BasePath.Length);
            lock (gate)
            {
                // Only GET Query with the SWQL in the query string is served here. SWIS also takes
                // POST Query with a JSON body, which gets a 404 from this stub.
                if (method == "GET" && path.StartsWith("Query?query="))
                    return (200, Query(Uri.UnescapeDataString(path.Substring("Query?query=".Length).Replace('+', ' '))).ToString());
                if (method == "POST" && path == "Invoke/Orion.AlertConfigurations/Import")
                    return (200, Import((string)JArray.Parse(body)[0]).ToString());
                if (method == "POST" && path == "Invoke/Orion.AlertConfigurations/Export")
                {
                    int id = (int)JArray.Parse(body)[0];
                    return (200, JsonConvert.SerializeObject(AlertConfigurations.Single(a => a.AlertID == id).Xml));
                }
                if (method == "DELETE")
                    return Delete(new[] { Uri.UnescapeDataString(path) });
                if (method == "POST" && path == "BulkDelete")
                    return Delete(JObject.Parse(body)["uris"].Values<string>());
            }
            return (404, null);
        }

        private JObject Query(string swql)
        {
            // Only "SELECT cols FROM Orion.AlertConfigurations", with at most one LIKE condition,
            // is parsed. Real SWQL also takes other entities, operators, joins and ORDER BY; here
            // those throw and come back as 400.
            var match = Regex.Match(swql, @"^\s*SELECT\s+(?<cols>.+?)\s+FROM\s+(?<entity>[\w.]+)(\s+WHERE\s+(?<field>\w+)\s+LIKE\s+'(?<pattern>[^']*)')?\s*$", RegexOptions.IgnoreCase);
            if (!match.Success || !string.Equals(match.Groups["entity"].Value, "Orion.AlertConfigurations", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Unsupported SWQL: " + swql);
            var columns = match.Groups["cols"].Value.Split(',').Select(c => c.Trim()).ToList();
            IEnumerable<JObject> rows = AlertConfigurations.Select(a => JObject.FromObject(a));
            if (match.Groups["field"].Success)
            {
                var like = new Regex("^" + Regex.Escape(match.Groups["pattern"].Value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                rows = rows.Where(r => like.IsMatch((string)r[match.Groups["field"].Value] ?? ""));
            }
            return new JObject { ["results"] = new JArray(rows.Select(r => new JObject(columns.Select(c => new JProperty(c, r[c]))))) };
        }

        private JObject Import(string xml)
        {
            var definition = XDocument.Parse(xml).Root;
            var ns = definition.Name.Namespace;
            var configuration = new AlertConfiguration
            {
                AlertID = nextId++,
                Name = (string)definition.Element(ns + "Name"),
                Severity = (string)definition.Element(ns + "Severity"),
                Xml = xml,
            };
            AlertConfigurations.Add(configuration);
            return new JObject { ["AlertId"] = configuration.AlertID, ["Name"] = configuration.Name, ["MigrationMessage"] = null };
        }

        private (int, string) Delete(IEnumerable<string> swisUris)
        {
            foreach (var uri in swisUris)
            {
                var match = Regex.Match(uri, @"^swis://[^/]+/Orion/Orion\.AlertConfigurations/AlertID=(?<id>\d+)$");
                if (!match.Success || AlertConfigurations.RemoveAll(a => a.AlertID == int.Parse(match.Groups["id"].Value)) == 0)
                    return (404, null);
            }
            return (200, null);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
