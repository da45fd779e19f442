// Stand-in for the switch (see SwitchServer.csproj): the switch's state and what its API does with it.
// The HTTP API and the UDP bridge both come here: GET/get reads a node of the object tree, PUT/set merges
// the body into it, DELETE/delete removes it; a few objects (port, users, registration, certificate,
// audit log, factory default, reboot) have their own rules. Every change is saved to the state file and
// written to the audit log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SwitchServer
{
    /// <summary>An answer: HTTP status, and a JSON body or plain text.</summary>
    public sealed class SwitchAnswer
    {
        public int Status;
        public JToken Json;
        public string Text;

        public static SwitchAnswer Ok(JToken json) => new SwitchAnswer { Status = 200, Json = json };
        public static SwitchAnswer Error(int status, string message) =>
            new SwitchAnswer { Status = status, Json = new JObject { ["status"] = status, ["message"] = message } };
    }

    public sealed class SwitchState
    {
        private readonly string _file;
        private readonly string _factoryState;
        private readonly object _lock = new object();
        private JObject _state;

        public SwitchState(string file)
        {
            _file = file;
            _factoryState = File.ReadAllText(file);
            _state = JObject.Parse(_factoryState);
        }

        private JObject Api => (JObject)_state["api"];
        private JObject Passwords => (JObject)_state["passwords"];

        public string PasswordOf(string username)
        {
            lock (_lock)
                return (string)Passwords[username ?? ""];
        }

        public SwitchAnswer Get(string path, string user, JToken body)
        {
            lock (_lock)
            {
                if (path == "admin/audit")
                    return AuditLog(body);
                JToken node = Node(path, false);
                return node == null ? SwitchAnswer.Error(404, "No object at " + path) : SwitchAnswer.Ok(node.DeepClone());
            }
        }

        public SwitchAnswer Set(string path, string user, JToken body)
        {
            lock (_lock)
            {
                if (path == "admin/audit")
                    return AuditLog(body);
                SwitchAnswer answer;
                switch (path)
                {
                    case "overview/port": answer = SetPort(body as JObject); break;
                    case "admin/security": answer = SetUser(body as JObject); break;
                    case "admin/register": answer = Replace("admin/register", body); break;
                    case "https/certificate": answer = GenerateCertificate(body as JObject); break;
                    case "admin/default":
                        _state = JObject.Parse(_factoryState);
                        answer = Done();
                        break;
                    case "admin/reboot": answer = Done(); break;
                    default: answer = Merge(path, body as JObject); break;
                }
                return Changed("PUT", path, user, body, answer);
            }
        }

        public SwitchAnswer Delete(string path, string user, JToken body)
        {
            lock (_lock)
            {
                SwitchAnswer answer;
                if (path == "admin/security")
                {
                    string username = (string)body?["username"];
                    if (username == null || Passwords[username] == null)
                        answer = SwitchAnswer.Error(404, "No such user");
                    else
                    {
                        Passwords.Remove(username);
                        ((JArray)Node("admin/security/users", true)).Where(u => (string)u == username).ToList().ForEach(u => u.Remove());
                        answer = Done();
                    }
                }
                else
                {
                    JToken node = Node(path, false);
                    if (node == null)
                        answer = SwitchAnswer.Error(404, "No object at " + path);
                    else
                    {
                        node.Parent.Remove();
                        answer = Done();
                    }
                }
                return Changed("DELETE", path, user, body, answer);
            }
        }

        private static SwitchAnswer Done() => SwitchAnswer.Ok(new JObject { ["status"] = 0 });

        /// <summary>The node at a slash-separated path of the object tree, made (as empty objects) if asked.</summary>
        private JToken Node(string path, bool create)
        {
            JToken node = Api;
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parent = node as JObject;
                if (parent == null)
                    return null;
                node = parent[name];
                if (node == null)
                {
                    if (!create)
                        return null;
                    node = parent[name] = new JObject();
                }
            }
            return node;
        }

        private SwitchAnswer Merge(string path, JObject body)
        {
            if (body == null)
                return SwitchAnswer.Error(400, "A JSON object is expected");
            var node = Node(path, true) as JObject;
            if (node == null)
                return SwitchAnswer.Error(400, path + " is not an object");
            node.Merge(body, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            return Done();
        }

        private SwitchAnswer Replace(string path, JToken body)
        {
            int split = path.LastIndexOf('/');
            ((JObject)Node(path.Substring(0, split), true))[path.Substring(split + 1)] = body;
            return Done();
        }

        private SwitchAnswer SetPort(JObject port)
        {
            var ports = Node("overview/ports", false) as JArray;
            var existing = ports?.OfType<JObject>().FirstOrDefault(p => (int?)p["number"] == (int?)port?["number"]);
            if (existing == null)
                return SwitchAnswer.Error(404, "No such port");
            foreach (var property in port.Properties().Where(p => p.Value.Type != JTokenType.Null))
                existing[property.Name] = property.Value;
            return Done();
        }

        /// <summary>{username, password}: adds a user; {username, password, newPassword}: changes its password.</summary>
        private SwitchAnswer SetUser(JObject body)
        {
            string username = (string)body?["username"];
            string password = (string)body?["password"];
            string newPassword = (string)body?["newPassword"];
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return SwitchAnswer.Error(400, "username and password are required");
            if (newPassword != null)
            {
                if ((string)Passwords[username] != password)
                    return SwitchAnswer.Error(403, "The password is wrong");
                Passwords[username] = newPassword;
                if (username == "admin")
                    Node("admin/system", true)["defaultPassword"] = false;
                return Done();
            }
            if (Passwords[username] != null)
                return SwitchAnswer.Error(409, "The user exists");
            Passwords[username] = password;
            var users = Node("admin/security", true)["users"] as JArray;
            if (users == null)
                Node("admin/security", true)["users"] = users = new JArray();
            users.Add(username);
            return Done();
        }

        /// <summary>A CSR makes a new self-signed certificate record for its subject.</summary>
        private SwitchAnswer GenerateCertificate(JObject csr)
        {
            if (string.IsNullOrEmpty((string)csr?["commonName"]))
                return SwitchAnswer.Error(400, "commonName is required");
            string subject = string.Format("CN={0}, O={1}, C={2}", csr["commonName"], csr["organization"], csr["country"]);
            var https = (JObject)Node("https", true);
            https["certificate"] = new JObject
            {
                ["subject"] = subject,
                ["issuer"] = subject,
                ["serialNumber"] = Guid.NewGuid().ToString("N").Substring(0, 16),
                ["signatureAlgorithm"] = "sha256WithRSAEncryption",
                ["validFrom"] = DateTime.UtcNow.Date,
                ["validTo"] = DateTime.UtcNow.Date.AddYears(1),
                ["version"] = 3
            };
            https["keyMatchesCertificate"] = https["key"] != null;
            return Done();
        }

        /// <summary>Entries after the asked start time, each as timestamp, user, verb, object, mime type, parameters, blank line.</summary>
        private SwitchAnswer AuditLog(JToken body)
        {
            DateTime? start = body?["startTime"]?.Type == JTokenType.Date ? (DateTime?)body["startTime"] : null;
            var text = new StringBuilder();
            foreach (JObject entry in (JArray)_state["audit"])
            {
                // Whole seconds, as served.
                var time = (DateTime)entry["timestamp"];
                time = time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond));
                if (start.HasValue && time <= start.Value.ToUniversalTime())
                    continue;
                text.Append(time.ToString("yyyy-MM-ddTHH:mm:ssZ")).Append('\n');
                foreach (string field in new[] { "username", "verb", "objectName", "mimeType", "parameters" })
                    text.Append((string)entry[field]).Append('\n');
                text.Append('\n');
            }
            return new SwitchAnswer { Status = 200, Text = text.ToString() };
        }

        private SwitchAnswer Changed(string verb, string path, string user, JToken body, SwitchAnswer answer)
        {
            if (answer.Status != 200)
                return answer;
            var parameters = body?.DeepClone();
            foreach (var secret in new[] { "password", "newPassword" })
                (parameters as JObject)?.Remove(secret);
            ((JArray)_state["audit"]).Add(new JObject
            {
                ["timestamp"] = DateTime.UtcNow,
                ["username"] = user,
                ["verb"] = verb,
                ["objectName"] = path,
                ["mimeType"] = "application/json",
                ["parameters"] = parameters?.ToString(Formatting.None) ?? ""
            });
            File.WriteAllText(_file, _state.ToString(Formatting.Indented));
            return answer;
        }
    }
}
