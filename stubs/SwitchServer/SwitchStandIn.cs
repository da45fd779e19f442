// Stand-in for the switch (see SwitchServer.csproj): the HTTP API with Digest authentication (realm
// "switch", MD5, qop=auth) and the switch end of the UDP command bridge, on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SwitchServer
{
    public sealed class SwitchStandIn : IDisposable
    {
        public const string Realm = "switch";
        private const int BridgeHeaderSize = 20;
        private const int BridgeMaxPayload = 1452;

        private readonly HttpListener _http = new HttpListener();
        private readonly UdpClient _bridge;
        private readonly string _nonce = Guid.NewGuid().ToString("N");
        private readonly Dictionary<string, List<byte[]>> _partialCommands = new Dictionary<string, List<byte[]>>();

        public SwitchState State { get; }
        public string Url { get; }
        public int BridgePort => ((IPEndPoint)_bridge.Client.LocalEndPoint).Port;

        /// <summary>url, when given, is where the API answers instead (e.g. https://127.0.0.3:8443/, as an endpoint switch).</summary>
        public SwitchStandIn(int httpPort, int bridgePort, string stateFile, string url = null)
        {
            State = new SwitchState(stateFile);
            Url = url ?? string.Format("http://127.0.0.1:{0}/", httpPort);
            _http.Prefixes.Add(Url);
            _bridge = new UdpClient(new IPEndPoint(IPAddress.Loopback, bridgePort));
        }

        public void Start()
        {
            _http.Start();
            new Thread(ServeHttp) { IsBackground = true, Name = "switch http" }.Start();
            new Thread(ServeBridge) { IsBackground = true, Name = "switch bridge" }.Start();
        }

        public void Dispose()
        {
            try { _http.Close(); } catch (ObjectDisposedException) { }
            _bridge.Close();
        }

        // ---------------------------------------------------------------- HTTP API

        private void ServeHttp()
        {
            while (_http.IsListening)
            {
                HttpListenerContext context;
                try { context = _http.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();

                string user = Authenticate(request);
                if (user == null)
                {
                    response.AddHeader("WWW-Authenticate", string.Format("Digest realm=\"{0}\", qop=\"auth\", nonce=\"{1}\", algorithm=MD5", Realm, _nonce));
                    Write(response, SwitchAnswer.Error(401, "Unauthorized"));
                    return;
                }

                string path = request.Url.AbsolutePath.Trim('/');
                if (!path.StartsWith("api/"))
                {
                    Write(response, SwitchAnswer.Error(404, "Not found"));
                    return;
                }
                path = path.Substring(4);
                JToken json = string.IsNullOrWhiteSpace(body) ? null : JToken.Parse(body);

                switch (request.HttpMethod)
                {
                    case "GET": Write(response, State.Get(path, user, json)); break;
                    case "PUT": Write(response, State.Set(path, user, json)); break;
                    case "DELETE": Write(response, State.Delete(path, user, json)); break;
                    default: Write(response, SwitchAnswer.Error(405, "Method not allowed")); break;
                }
            }
            catch (Exception e)
            {
                try { Write(response, SwitchAnswer.Error(500, e.Message)); } catch (Exception) { }
            }
        }

        /// <summary>The user whose Digest answer is right for this request, else null.</summary>
        private string Authenticate(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
                return null;
            var fields = ParseDigest(header.Substring(7));
            fields.TryGetValue("username", out string user);
            string password = State.PasswordOf(user);
            if (password == null || !fields.TryGetValue("nonce", out string nonce) || nonce != _nonce
                || !fields.TryGetValue("uri", out string uri) || !fields.TryGetValue("response", out string answer))
                return null;

            string ha1 = Md5(user + ":" + Realm + ":" + password);
            string ha2 = Md5(request.HttpMethod + ":" + uri);
            string expected = fields.TryGetValue("qop", out string qop)
                ? Md5(string.Join(":", ha1, nonce, fields["nc"], fields["cnonce"], qop, ha2))
                : Md5(ha1 + ":" + nonce + ":" + ha2);
            return string.Equals(expected, answer, StringComparison.OrdinalIgnoreCase) ? user : null;
        }

        private static Dictionary<string, string> ParseDigest(string text)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int i = 0;
            while (i < text.Length)
            {
                while (i < text.Length && (text[i] == ' ' || text[i] == ','))
                    i++;
                int equals = text.IndexOf('=', i);
                if (equals < 0)
                    break;
                string name = text.Substring(i, equals - i).Trim();
                i = equals + 1;
                string value;
                if (i < text.Length && text[i] == '"')
                {
                    int close = text.IndexOf('"', i + 1);
                    value = text.Substring(i + 1, close - i - 1);
                    i = close + 1;
                }
                else
                {
                    int comma = text.IndexOf(',', i);
                    if (comma < 0)
                        comma = text.Length;
                    value = text.Substring(i, comma - i).Trim();
                    i = comma;
                }
                fields[name] = value;
            }
            return fields;
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        private static void Write(HttpListenerResponse response, SwitchAnswer answer)
        {
            response.StatusCode = answer.Status;
            response.ContentType = answer.Text != null ? "text/plain" : "application/json";
            byte[] bytes = Encoding.UTF8.GetBytes(answer.Text ?? answer.Json.ToString(Formatting.None));
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        // ---------------------------------------------------------------- UDP bridge

        // Header, big-endian: session u32, message sequence u32, packet sequence u32, total packets u32,
        // payload length u16, command u8, return type u8. JSON commands carry "path\0[json\0]".
        private const byte CommandGetJson = 0x02, CommandSetJson = 0x03, CommandResetToFactoryDefault = 0x07,
            CommandReboot = 0x08, CommandDeleteJson = 0x0b, CommandEncrypted = 0x80;
        private const byte ReturnText = 0x00, ReturnJson = 0x01;

        private void ServeBridge()
        {
            while (true)
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram;
                try { datagram = _bridge.Receive(ref client); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                if (datagram.Length < BridgeHeaderSize)
                    continue;
                try
                {
                    byte[] command = Collect(datagram, client);
                    if (command != null)
                        Reply(datagram, client, Run(datagram[18], command));
                }
                catch (Exception e)
                {
                    Reply(datagram, client, SwitchAnswer.Error(500, e.Message));
                }
            }
        }

        private static uint ReadUInt32(byte[] bytes, int offset) =>
            (uint)(bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3]);

        private static void WriteUInt32(byte[] bytes, int offset, uint value)
        {
            bytes[offset] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }

        /// <summary>The whole command once its last packet is in, else null.</summary>
        private byte[] Collect(byte[] datagram, IPEndPoint client)
        {
            uint packetSequence = ReadUInt32(datagram, 8);
            uint totalPackets = ReadUInt32(datagram, 12);
            int length = Math.Min(datagram[16] << 8 | datagram[17], datagram.Length - BridgeHeaderSize);
            byte[] payload = new byte[length];
            Array.Copy(datagram, BridgeHeaderSize, payload, 0, length);
            if (totalPackets <= 1)
                return payload;

            string key = client + "/" + ReadUInt32(datagram, 0) + "/" + ReadUInt32(datagram, 4);
            if (!_partialCommands.TryGetValue(key, out var parts))
                _partialCommands[key] = parts = new List<byte[]>(new byte[totalPackets][]);
            if (packetSequence < totalPackets)
                parts[(int)packetSequence] = payload;
            if (parts.Any(p => p == null))
                return null;
            _partialCommands.Remove(key);
            return parts.SelectMany(p => p).ToArray();
        }

        private SwitchAnswer Run(byte commandType, byte[] command)
        {
            if ((commandType & CommandEncrypted) != 0)
                return SwitchAnswer.Error(400, "This switch has no encryption key");

            string[] parts = Encoding.UTF8.GetString(command).Split('\0');
            string path = parts[0];
            JToken body = parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1]) ? JToken.Parse(parts[1]) : null;
            const string user = "bridge";
            switch (commandType)
            {
                case CommandGetJson: return State.Get(path, user, body);
                case CommandSetJson: return State.Set(path, user, body);
                case CommandDeleteJson: return State.Delete(path, user, body);
                case CommandResetToFactoryDefault: return State.Set("admin/default", user, null);
                case CommandReboot: return State.Set("admin/reboot", user, null);
                default: return SwitchAnswer.Error(501, "Command not supported by this switch");
            }
        }

        /// <summary>Answers with the request's session, sequence and command, as text or JSON.</summary>
        private void Reply(byte[] request, IPEndPoint client, SwitchAnswer answer)
        {
            string text = answer.Text ?? answer.Json.ToString(Formatting.None);
            byte[] data = Encoding.UTF8.GetBytes(text);
            uint totalPackets = (uint)Math.Max(1, (data.Length + BridgeMaxPayload - 1) / BridgeMaxPayload);
            for (uint i = 0; i < totalPackets; i++)
            {
                int length = Math.Min(BridgeMaxPayload, data.Length - (int)i * BridgeMaxPayload);
                byte[] datagram = new byte[BridgeHeaderSize + length];
                Array.Copy(request, 0, datagram, 0, 8);
                WriteUInt32(datagram, 8, i);
                WriteUInt32(datagram, 12, totalPackets);
                datagram[16] = (byte)(length >> 8);
                datagram[17] = (byte)length;
                datagram[18] = request[18];
                datagram[19] = answer.Text != null ? ReturnText : ReturnJson;
                Array.Copy(data, (int)i * BridgeMaxPayload, datagram, BridgeHeaderSize, length);
                _bridge.Send(datagram, datagram.Length, client);
            }
        }
    }
}
