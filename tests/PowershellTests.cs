using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Valrator.Libraries.Powershell;
using Xunit;

namespace Valrator.Tests {
    /// <summary> Scripts run through PSUtility on the PowerShell stand-in, over a copy of its state file. </summary>
    public class PowershellTests : IDisposable {
        private readonly string statePath = Path.Combine(Path.GetTempPath(), "powershell-" + Guid.NewGuid().ToString("N") + ".json");

        public PowershellTests() {
            // Scripts change the state, so each test works on its own copy and leaves the file in
            // the output directory untouched.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "powershell-state.json"), statePath);
            Environment.SetEnvironmentVariable("POWERSHELL_STATE_FILE", statePath);
        }

        public void Dispose() {
            Environment.SetEnvironmentVariable("POWERSHELL_STATE_FILE", null);
            File.Delete(statePath);
        }

        [Fact]
        public void ScriptReturnsItsObjects() {
            // The Windows Defender status script's shape, as DeviceService reads it.
            var line = PSUtility.Invoke(@"
$response = [PSCustomObject] @{ success = $false; message = $null; data = $null }
$defenderService = Get-Service windefend
if ($defenderService.Status -ne 'Running') { $response.message = ""Service is $($defenderService.Status)""; return $response }
$defenderOptions = Get-MpComputerStatus
$response.data = [PSCustomObject] @{ AntivirusEnabled = $defenderOptions.AntivirusEnabled }
$response.success = $true
return $response");

            Assert.False(line.Result.Error);
            var output = line.Result.Output.Single();
            // With ?., a missing property gives null, and Convert.ToBoolean(null) is false, so the
            // assertion fails instead of throwing.
            Assert.True(Convert.ToBoolean(output.Properties["success"]?.Value));
            var data = (PSObject)output.Properties["data"].Value;
            Assert.True(Convert.ToBoolean(data.Properties["AntivirusEnabled"].Value));
        }

        [Fact]
        public void StaticAddressScriptChangesTheAdapter() {
            // The network settings' static-address script: the adapter is found by its description.
            var line = PSUtility.Invoke(@"
$description = 'Broadcom NetXtreme Gigabit Ethernet #2'
$ip = '127.0.0.7'
$cidr = 8
$gateway = '127.0.0.1'
$dns = @()
if ('127.0.0.53') { $dns += '127.0.0.53' }
if ('') { $dns += '' }
$adapters = (Get-NetAdapter | ? {$_.InterfaceDescription -eq $description})
if ($adapters) {
	$adapter = $adapters[0]
	$adapter | New-NetIPAddress -AddressFamily IPv4 -IPAddress $ip -PrefixLength $cidr -DefaultGateway $gateway
	$adapter | Set-DnsClientServerAddress -ServerAddresses $dns
}");
            // Read back after the script; the adapter that was found by its description carries
            // the alias "NIC2".
            var configuration = PSUtility.Invoke("Get-NetIPConfiguration", ExecutionType.Command).Result.Output
                .Single(c => (string)c.Properties["InterfaceAlias"].Value == "NIC2");

            Assert.False(line.Result.Error);
            var address = (PSObject)((object[])configuration.Properties["IPv4Address"].Value).Single();
            Assert.Equal("127.0.0.7", address.Properties["IPAddress"].Value);
            Assert.Equal("127.0.0.1", ((PSObject)configuration.Properties["IPv4DefaultGateway"].Value).Properties["NextHop"].Value);
            // '' is false in a PowerShell if, so the empty server is skipped and only one DNS
            // server remains.
            Assert.Equal(new object[] { "127.0.0.53" }, (object[])configuration.Properties["DNSServer"].Value);
        }

        [Fact]
        public void ScriptErrorsAreReadFromTheErrorStream() {
            var line = PSUtility.Invoke("Get-NetFirewallRule -DisplayName 'Monitor'");

            Assert.True(line.Result.Error);
            // The failure comes through the error stream while the call still completes; nothing
            // is thrown.
            Assert.True(line.Result.HasCompleted);
            Assert.Contains("'Get-NetFirewallRule' is not recognized", line.Result.ConcatExceptionMessages());
        }
    }
}
