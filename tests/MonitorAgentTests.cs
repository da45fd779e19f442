using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Valrator.Libraries.CoreFramework;
using Valrator.Monitor.MonitorAgent;
using Xunit;
using static Valrator.Tests.TestSupport;

namespace Valrator.Tests
{
    /// <summary>
    /// The agent as its service host starts it: kernel, modules, services and the web API on
    /// https://+:18128/ (the certificate made as run.sh makes it), against the cloud/sink stand-in.
    /// Its settings files live beside the test assembly, so it runs in the "AgentFiles" collection.
    /// </summary>
    [Collection("AgentFiles")]
    public class MonitorAgentTests
    {
        private static readonly string[] AgentFiles = { "MonitorAgent.json", "Monitoring.json", "Unit.json", "License.json", "Activation.json" };

        [Fact]
        public async Task MonitorAgent_AnswersOnceRunning_ReloadsOnRequest_AndStops()
        {
            var root = RepositoryRoot();
            MakeCertificate(18128);
            // SSDP discovery would multicast its search from every adapter with multicast groups once the services start
            // (Mono lists none today); holding UDP port 1900 keeps its listeners from binding, so nothing leaves this machine.
            using (var ssdp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            using (var standIn = StartCloudSink(Path.Combine(root, "Valrator.Monitor.MonitorAgent", "cloudsink-run-seed.json")))
            using (var client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true }) { BaseAddress = new Uri("https://localhost:18128/") })
            {
                ssdp.Bind(new IPEndPoint(IPAddress.Any, 1900));
                File.WriteAllText(AgentFile("MonitorAgent.json"), new JObject { ["sinkApiUri"] = standIn.SinkUri.ToString(), ["cloudUri"] = standIn.CloudUri.ToString(), ["cloudApiUri"] = standIn.CloudUri.ToString() }.ToString());
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("user:any")));

                var agent = new MonitorAgent();
                var reloaded = new TaskCompletionSource<bool>();
                agent.StatusChanged += (sender, e) => { if (e.Status == StatusLevel.Reloaded) reloaded.TrySetResult(true); };
                try
                {
                    agent.Start();

                    // A ready endpoint: it answers once the agent is Running.
                    var settings = await client.GetAsync("api/settings");
                    Assert.Equal(HttpStatusCode.OK, settings.StatusCode);
                    Assert.True((bool)JObject.Parse(await settings.Content.ReadAsStringAsync())["reportingEnabled"]);

                    var netlinkBefore = NetlinkSockets();
                    Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync("api/unit/reload")).StatusCode);
                    Assert.Same(reloaded.Task, await Task.WhenAny(reloaded.Task, Task.Delay(TimeSpan.FromSeconds(30))));
                    Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/settings")).StatusCode);
                    // The reload keeps Mono's NetworkChange socket: one closed behind its handle is closed again by
                    // its finalizer, by then under another socket's descriptor number (the web API's listener).
                    Assert.Equal(netlinkBefore, NetlinkSockets());

                    agent.Stop();
                    await Assert.ThrowsAnyAsync<HttpRequestException>(() => client.GetAsync("api/settings"));
                }
                finally
                {
                    agent.Dispose();
                    DeleteAgentFiles(AgentFiles);
                }
            }
        }

        /// <summary>The netlink sockets bound to this process, each marked "closed" once it holds no descriptor of them.</summary>
        private static string[] NetlinkSockets()
        {
            var open = Directory.GetFiles("/proc/self/fdinfo").Select(file =>
            {
                try { return File.ReadAllLines(file).FirstOrDefault(line => line.StartsWith("ino:"))?.Substring(4).Trim(); }
                catch (IOException) { return null; }
            }).ToList();
            var pid = Process.GetCurrentProcess().Id.ToString();
            return File.ReadAllLines("/proc/net/netlink").Skip(1).Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields[2] == pid).Select(fields => open.Contains(fields[9]) ? fields[9] : fields[9] + " closed").ToArray();
        }
    }
}
