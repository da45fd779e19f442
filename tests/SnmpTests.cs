using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Snmp;
using Valrator.Libraries.Snmp.SnmpModelAccess;
using Xunit;

namespace Valrator.Tests {
    /// <summary> Debian's snmpd on 127.0.0.1 at a free port, with a v2c community, two v3 users and the switch objects the tests read. </summary>
    public sealed class SnmpAgentFixture : IDisposable {
        public const string Community = "valrator";
        public const string ModelOid = "1.3.6.1.4.1.32298.2.2.96";
        private readonly string directory = Path.Combine(Path.GetTempPath(), "snmpd-" + Guid.NewGuid().ToString("N"));
        private readonly Process agent;

        public IPEndPoint Endpoint { get; }

        public SnmpAgentFixture() {
            int port;
            // Binding UDP port 0 yields a free port, which is released again for snmpd to bind.
            using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
                probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                port = ((IPEndPoint)probe.LocalEndPoint).Port;
            }
            Endpoint = new IPEndPoint(IPAddress.Loopback, port);
            // SNMP_PERSISTENT_DIR points here, so the keys of the v3 users are kept in this
            // directory and deleted with it.
            Directory.CreateDirectory(Path.Combine(directory, "persist"));
            File.WriteAllLines(Path.Combine(directory, "snmpd.conf"), new[] {
                $"rocommunity {Community} 127.0.0.1",
                $"sysobjectid .{ModelOid}",
                "sysdescr Test switch", "syslocation Rack 4", "sysname sw1",
                "createUser shauser SHA shaauth-pass AES shapriv-pass", "rouser shauser priv",
                "createUser md5user MD5 md5auth-pass DES md5priv-pass", "rouser md5user priv",
                // One LLDP neighbour on local port 5, remote index 2: MAC chassis id, bridge and router capabilities.
                "override .1.0.8802.1.1.2.1.4.1.1.4.0.5.2 integer 4",
                "override .1.0.8802.1.1.2.1.4.1.1.5.0.5.2 octet_str 0x2460810a0b0c",
                "override .1.0.8802.1.1.2.1.4.1.1.9.0.5.2 octet_str camera-7",
                "override .1.0.8802.1.1.2.1.4.1.1.12.0.5.2 octet_str 0x2800",
                // CNGE3FE8MSPOE objects at the OIDs of stubs/ComNetMibs/CN-CNGE3FE8MSPOE-MIB.mib; routes 0.0.0.0/0 and 192.168.1.0/24.
                $"override .{ModelOid}.1.1 octet_str 2.1.0",
                $"override .{ModelOid}.2.1 unsigned 25",
                $"override .{ModelOid}.3.0 integer 1",
                $"override .{ModelOid}.5.0 octet_str 10.0.0.53",
                $"override .{ModelOid}.6.0.0.0.0.0.192.168.1.1 integer 1",
                $"override .{ModelOid}.6.192.168.1.0.24.0.0.0.0 integer 1",
                "override .1.3.6.1.4.1.32298.2.2.93.1.1 octet_str 3.0.2",
                // CNGE20FX4TX16MS MAC table rows 1 and 2 (type 2 is static).
                "override .1.3.6.1.4.1.32298.2.2.52.1.1 octet_str 00:11:22:33:44:55",
                "override .1.3.6.1.4.1.32298.2.2.52.2.1 integer 1",
                "override .1.3.6.1.4.1.32298.2.2.52.3.1 octet_str GE5",
                "override .1.3.6.1.4.1.32298.2.2.52.4.1 integer 2",
                "override .1.3.6.1.4.1.32298.2.2.52.1.2 octet_str 66:77:88:99:aa:bb",
                "override .1.3.6.1.4.1.32298.2.2.52.2.2 integer 20",
                "override .1.3.6.1.4.1.32298.2.2.52.3.2 octet_str GE7",
                "override .1.3.6.1.4.1.32298.2.2.52.4.2 integer 1",
            });
            // -f keeps snmpd in the foreground, so the started process is the agent that Kill
            // stops, and -C reads only this config file.
            var start = new ProcessStartInfo("/usr/sbin/snmpd",
                $"-f -C -c {Path.Combine(directory, "snmpd.conf")} -Lf {Path.Combine(directory, "snmpd.log")} udp:127.0.0.1:{port}") { UseShellExecute = false };
            start.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = Path.Combine(directory, "persist");
            start.EnvironmentVariables["MIBS"] = "";
            agent = Process.Start(start);
            // Polls with a 200 ms timeout until snmpd answers; the 51st timeout, or any timeout
            // after snmpd has exited, propagates.
            for (var attempt = 0; ; attempt++) {
                try {
                    Messenger.Get(VersionCode.V2, Endpoint, new OctetString(Community), new[] { new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.2.0")) }, 200);
                    break;
                } catch (Lextm.SharpSnmpLib.Messaging.TimeoutException) when (attempt < 50 && !agent.HasExited) {
                }
            }
        }

        public void Dispose() {
            if (!agent.HasExited) agent.Kill();
            // Waiting for the exit makes sure snmpd no longer writes into the directory before it
            // is deleted.
            agent.WaitForExit();
            agent.Dispose();
            Directory.Delete(directory, true);
        }
    }

    /// <summary> Valrator.Libraries.Snmp: MIB names, model lookup by sysObjectID and per-model reads against a real agent. </summary>
    public class SnmpTests : IClassFixture<SnmpAgentFixture> {
        private readonly SnmpAgentFixture agent;
        private readonly OidReferenceService oidReference = new OidReferenceService(Logger.GetLogger(typeof(SnmpTests)));

        public SnmpTests(SnmpAgentFixture agent) {
            this.agent = agent;
        }

        /// <summary>
        /// Version "2" with the community only; all the v3 arguments are null.
        /// </summary>
        private SnmpModelAccess V2(string oidRoot) =>
            SnmpModelAccess.GetModelInfo(oidRoot, agent.Endpoint, "2", SnmpAgentFixture.Community, null, null, null, null, oidReference);

        [Fact]
        public void OidReferenceServiceTranslatesNamesBothWays() {
            Assert.Equal("1.3.6.1.2.1.1.1.0", oidReference.GetOid("SNMPV2-MIB::sysDescr.0").ToString());
            Assert.Equal("1.0.8802.1.1.2.1.4.1.1.9", oidReference.GetOid("LLDP-MIB::lldpRemSysName").ToString());
            Assert.Equal("IF-MIB::ifDescr.4", oidReference.GetName(new ObjectIdentifier("1.3.6.1.2.1.2.2.1.2.4")));
            Assert.ThrowsAny<Exception>(() => oidReference.GetOid("IF-MIB::ifNoSuchColumn"));
        }

        [Fact]
        public void SysObjectIdFindsTheModelDefinition() {
            var reply = SnmpModelAccess.SnmpGetRequest("2", agent.Endpoint, SnmpAgentFixture.Community, null, null, null, null,
                new[] { new Variable(oidReference.GetOid("SNMPV2-MIB::sysObjectID.0")) }, 2000);

            var definition = SnmpModelDefinition.GetSnmpModelDefinition(((ObjectIdentifier)reply.Single().Data).ToString());
            Assert.Equal("CNGE3FE8MSPOE", definition.Name);
            // The lookup takes the dotted form without a leading dot, which is the form the
            // reply's ToString gives.
            Assert.Null(SnmpModelDefinition.GetSnmpModelDefinition("." + SnmpAgentFixture.ModelOid));
        }

        [Fact]
        public void Cnge3ModelReadsItsSettingsOverV2c() {
            var model = V2(SnmpAgentFixture.ModelOid);

            Assert.Equal("CNGE3FE8MSPOE_ModelAccess", model.GetType().Name);
            Assert.Equal("2.1.0", model.GetFirmwareVersion());
            Assert.Equal("255.255.255.128", model.GetIpv4Mask());
            Assert.True(model.GetDhcpServerEnabled());
            Assert.Equal("10.0.0.53", model.GetDnsServer());
            Assert.Equal("192.168.1.1", model.GetGateway());
            Assert.Equal("Rack 4", model.GetSysLocation());
        }

        [Fact]
        public void Cnge20ModelJoinsItsMacTableColumns() {
            var table = new List<BridgeMacTableEntry>();
            V2("1.3.6.1.4.1.32298.2.2.52").GetMacTable(table);

            // The separators are dropped from the MAC, and the port names GE5 and GE7 become
            // ifIndex 5 and 7.
            Assert.Equal(new[] { "001122334455/1/5/3", "66778899aabb/20/7/1" },
                table.Select(e => $"{e.FdbAddress}/{e.VlanId}/{e.IfIndex}/{e.FdbStatus}"));
        }

        [Fact]
        public void Cnge11ModelReadsOverV3WithShaAndAes() {
            var model = SnmpModelAccess.GetModelInfo("1.3.6.1.4.1.32298.2.2.93", agent.Endpoint, "3", "shauser", "shaauth-pass", "shapriv-pass", "SHA", "AES", oidReference);

            Assert.Equal("3.0.2", model.GetFirmwareVersion());
        }

        [Fact]
        public void BaseModelWalksPortsAndNeighboursOverV3WithMd5AndDes() {
            // This sysObjectID gets the base model access, which reads the standard port and LLDP
            // tables.
            var model = SnmpModelAccess.GetModelInfo("1.3.6.1.4.1.9.6.1.95.10.6", agent.Endpoint, "3", "md5user", "md5auth-pass", "md5priv-pass", "MD5", "DES", oidReference);
            var ports = new List<BridgePortEntry>();
            var neighbours = new List<LldpNeighborsTableEntry>();
            model.GetPortTable(ports);
            model.GetLldpRemTable(neighbours);

            Assert.Equal("Test switch", model.GetSysDescription());
            var loopback = ports.Single(p => p.IfDescription == "lo");
            // The ports are the host's real interfaces; lo has ifType 24, softwareLoopback.
            Assert.Equal(24, loopback.IfType);
            Assert.Equal(1, loopback.IfAdminStatus);
            var neighbour = neighbours.Single();
            // The first capability byte 0x28 has the bridge and router bits set, which gives 40;
            // the port 5 is the local port in the OID index.
            Assert.Equal("2460810A0B0C/5/camera-7/40", $"{neighbour.MacAddress}/{neighbour.ArrivalPortIndex}/{neighbour.SysName}/{neighbour.SysCapEnabled}");
        }

        [Fact]
        public void VersionMustBeExactly2Or3() {
            // Only the strings "2" and "3" are accepted, so "2c" is refused even though it names
            // the v2c protocol.
            Assert.Throws<ArgumentException>(() => SnmpModelAccess.SnmpGetRequest("2c", agent.Endpoint, SnmpAgentFixture.Community, null, null, null, null, new Variable[0], 500));
        }
    }
}
