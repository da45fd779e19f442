// Stand-in for the MPRO switch console (see MproSwitch.csproj): the console line over TCP on 127.0.0.1 and
// what the switch does with each command, over its state file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MproSwitch
{
    public sealed class MproSwitchConsoleStandIn : IDisposable
    {
        public const string InvalidCommand = "*** Error: Invalid command";

        private readonly TcpListener _listener;
        private readonly string _file;
        private readonly string _factoryState;
        private readonly object _lock = new object();
        private JObject _state;

        public MproSwitchConsoleStandIn(int port, string stateFile)
        {
            _file = stateFile;
            _factoryState = File.ReadAllText(stateFile);
            _state = JObject.Parse(_factoryState);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>The commands received, in order, for whoever runs the stand-in.</summary>
        public List<string> Commands { get; } = new List<string>();

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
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

        /// <summary>Echoes every character; a CR ends the line, which is answered and followed by the prompt.</summary>
        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var line = new StringBuilder();
                try
                {
                    int b;
                    while ((b = stream.ReadByte()) >= 0)
                    {
                        stream.WriteByte((byte)b);
                        if (b != '\r')
                        {
                            line.Append((char)b);
                            continue;
                        }
                        string answer = Execute(line.ToString().Trim());
                        line.Clear();
                        var output = Encoding.ASCII.GetBytes("\n" + (answer.Length > 0 ? answer.Replace("\n", "\r\n") + "\r\n" : "\r\n") + ">");
                        stream.Write(output, 0, output.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        public string Execute(string command)
        {
            if (command.Length == 0)
            {
                return "";
            }
            lock (_lock)
            {
                Commands.Add(command);
                var parts = command.Split(new[] { ' ' }, 2);
                var argument = parts.Length > 1 ? parts[1].Trim() : "";
                var info = (JObject)_state["info"];
                var ports = ((JArray)_state["ports"]).Cast<JObject>().ToList();
                switch (parts[0])
                {
                    case "swinfo":
                        return string.Join("\n",
                            "MAC Address : " + info["mac"], "IP Address : " + info["ip"], "Subnet Mask : " + info["subnet"],
                            "Gateway : " + info["gateway"], "WebCode Version : " + info["webCode"], "username : " + info["username"],
                            "password : " + info["password"], "serial number : " + info["serial"], "model name : " + info["model"]);
                    case "lan":
                        return "Port State Mode FlowCtrl Speed TxPkts RxPkts\n" + string.Join("\n", ports.Select(p => string.Format("{0}: {1} {2} {3} {4} {5} {6}",
                            p["number"], Enabled(p["enabled"]), p["mode"], Enabled(p["flowControl"]), p["speed"], p["tx"], p["rx"])));
                    case "poe":
                        return string.Join("\n", ports.Select(p => (bool)p["poe"] && (double)p["power"] > 0
                            ? string.Format(CultureInfo.InvariantCulture, "Port {0}: enabled, {1:0.0}V, {2:0.0}mA, {3:0.0}W, {4}, {5}, {6}",
                                p["number"], (double)p["voltage"], (double)p["current"], (double)p["power"], (bool)p["overloaded"] ? "Yes" : "No", p["poeMode"], p["poeClass"])
                            : string.Format("Port {0}: {1}, --", p["number"], Enabled(p["poe"]))));
                    case "mac":
                        // The port number takes two columns, then ':' and the learned MAC (nothing when none).
                        return string.Join("\n", ports.Select(p => string.Format("Port {0,-2}:{1}", p["number"], (string)p["mac"])));
                    case "swbind":
                        return string.Join("\n", ports.Select(p => p["binding"].Type == JTokenType.Null
                            ? string.Format("port {0}:disable", p["number"])
                            : string.Format("port {0}: enable\n mac :{1}", p["number"], string.Join(" ", ((string)p["binding"]).Split(':').Select(x => x.ToLowerInvariant())))));
                    case "onmac":
                    {
                        // onmac PORT.B.B.B.B.B.B, the MAC in dotted decimal bytes.
                        var values = argument.Split('.');
                        var port = values.Length == 7 ? FindPort(ports, values[0]) : null;
                        if (port == null)
                        {
                            return InvalidCommand;
                        }
                        port["binding"] = string.Join(":", values.Skip(1).Select(v => byte.Parse(v).ToString("X2")));
                        return Save("MAC binding enabled");
                    }
                    case "offmac":
                    {
                        var port = argument.StartsWith("p") ? FindPort(ports, argument.Substring(1)) : null;
                        if (port == null)
                        {
                            return InvalidCommand;
                        }
                        port["binding"] = null;
                        return Save("MAC binding disabled");
                    }
                    case "setip": return Set(info, "ip", argument);
                    case "setmask": return Set(info, "subnet", argument);
                    case "setgw": return Set(info, "gateway", argument);
                    case "resernum": return Set(info, "serial", argument);
                    case "remodel": return Set(info, "model", argument);
                    case "rename": return Set(info, "username", argument);
                    case "repass": return Set(info, "password", argument);
                    case "loaddefault":
                        _state = JObject.Parse(_factoryState);
                        return Save("Load default OK");
                    case "reboot":
                        return "Rebooting...";
                    default:
                        return InvalidCommand;
                }
            }
        }

        private static string Enabled(JToken value) => (bool)value ? "enabled" : "disabled";

        private static JObject FindPort(List<JObject> ports, string number) => ports.FirstOrDefault(p => p["number"].ToString() == number);

        private string Set(JObject info, string name, string value)
        {
            if (value.Length == 0)
            {
                return InvalidCommand;
            }
            info[name] = value;
            return Save("OK");
        }

        private string Save(string answer)
        {
            File.WriteAllText(_file, _state.ToString(Formatting.Indented));
            return answer;
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
