/*
 * Talks to an MPRO PoE switch over a serial console by sending case-sensitive text commands and
 * parsing the replies into MPROSwitchInfo and MPROSwitchPortInfo objects. Every command goes
 * through ReadResponse. It writes the command one byte at a time, waiting for each echo, then
 * reads up to the '>' prompt and turns an invalid-command reply into InvalidOperationException.
 * The port opens lazily on first use, and opening takes a static lock that Dispose releases, so
 * instances on different threads take turns on the console. GetSwitchInfo chains the swinfo, lan,
 * poe and mac commands and merges the per-port results by port number. A static 30-second cache
 * sits in front of it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Valrator.Libraries.CoreFramework;
using System.IO.Ports;

namespace Valrator.Libraries.Monitoring.Switch {
	public class MPROSwitchInterface : IDisposable {

		private static readonly Logger log = Logger.GetCurrentClassLogger();
		/// <summary>
		/// Shared by all instances: Open enters it when it first opens a port and Dispose exits it,
		/// so a second instance on another thread blocks in Open until the first is disposed.
		/// Monitor ownership is per thread, so Dispose must run on the thread that opened the port
		/// to release it.
		/// </summary>
		private static readonly object syncLock = new object();

		// !! Note !!
		// Commands are CaSe-sensitive!

		public static readonly string ErrorInvalidCommandResponse = "*** Error: Invalid command";

		public MPROSwitchInterface() {
			// The port name comes from the MproSwitchPort app setting, falling back to COM1, at
			// 19200 baud, 8 data bits, no parity and one stop bit. Nothing is opened here: the
			// first write or read opens the port and takes the lock. The 5000 ms read timeout
			// bounds ReadLines and each echo wait in WriteByte.
			this.serialPort = new MPROSwitchConsole(System.Configuration.ConfigurationManager.AppSettings["MproSwitchPort"] ?? "COM1", 19200, Parity.None, 8, StopBits.One) {
				NewLine = "\r", // Only CR needed to trigger responses --> Environment.NewLine,
				ReadTimeout = 5000,			// ms
				WriteTimeout = 2000,		// ms
			};
		}

		/// <summary>
		/// Static cache shared by every caller of GetCachedSwitchInfo; lastRefresh records when it
		/// was last filled.
		/// </summary>
		private static MPROSwitchInfo cachedSwitchInfo = null;
		private static DateTime? lastRefresh = null;
		private static readonly TimeSpan refreshInterval = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Gets the current switch info. Reads from an in-memory cache and only
		/// updates that cache when it is more than 30 seconds old.
		/// </summary>
		/// <returns></returns>
		public static MPROSwitchInfo GetCachedSwitchInfo() {
			// Refreshes when nothing is cached or the last refresh is older than refreshInterval.
			// If it was filled at t=0 s, a call at t=29 s returns the cache and a call at t=31 s
			// reads the switch again.
			if(cachedSwitchInfo == null || !lastRefresh.HasValue || lastRefresh < DateTime.Now - refreshInterval) {
				// The short-lived instance is disposed right after the read, which closes the port
				// and releases the lock. If GetSwitchInfo throws, the cache and lastRefresh keep
				// their old values and the exception reaches the caller.
				using(var switchInterface = new MPROSwitchInterface()) {
					log.Log(LogLevel.Trace, "Refreshing cached MPRO switch info.");
					cachedSwitchInfo = switchInterface.GetSwitchInfo();
					lastRefresh = DateTime.Now;
				}
			}

			return cachedSwitchInfo;
		}

		/// <summary>
		/// Gets the specified port from the cached switch info.
		/// </summary>
		/// <param name="portNumber">The 1-based port number.</param>
		/// <returns>The port found on the switch.</returns>
		/// <remarks>Port 1 is the first port an is usually the uplink port.</remarks>
		public static MPROSwitchPortInfo GetCachedSwitchPort(int portNumber) {
			// Matches on the Number parsed from the switch replies, so portNumber is 1-based as
			// the switch prints it; a missing port throws instead of returning null.
			var port = GetCachedSwitchInfo().PortInfo.FirstOrDefault(p => p.Number == portNumber);
			if(port == null) {
				throw new InvalidOperationException("The MPRO switch does not have port: " + portNumber);
			}
			return port;
		}

		/// <summary>
		/// Reads and parses info from the switch using the 'swinfo' command.
		/// </summary>
		/// <returns>A new 'MPROSwitchInfo' object.</returns>
		public MPROSwitchInfo GetSwitchInfo() {
			string response = null;

			try {
				// Commands run in the order swinfo, lan, poe, then mac. Each reply is read up to
				// its prompt before the next command is written.
				response = this.ReadResponse("swinfo");
				MPROSwitchInfo switchInfo = this.ParseSwitchInfoResponse(response);
				var lanInfo = this.GetLanInfo();
				var poeInfo = this.GetPoeInfo();
				var macs = this.GetDetectedMacs();

				// LAN entries form the base, and PoE and detected-MAC fields are copied onto them
				// by port number. PortCount is therefore the count of distinct port numbers seen
				// across the three replies.
				switchInfo.PortInfo = this.MergePortInfos(lanInfo, poeInfo, macs);
				switchInfo.PortCount = switchInfo.PortInfo.Count;

				return switchInfo;
			}
			catch(System.IO.IOException) {
				// Serial I/O failures propagate without logging.
				throw;
			}
			catch(Exception ex) {
				// Only the swinfo reply is logged here, with the password masked. A read timeout
				// leaves response null, and ParseSwitchInfoResponse then throws on it and ends up
				// here.
				log.Log(LogLevel.Error, ex, "Could not get switch info: " + HideSecrets(response));
				throw;
			}
		}

		/// <summary>
		/// Runs the same swinfo read and parse as GetSwitchInfo but skips the lan, poe and mac
		/// commands, so PortInfo and PortCount stay as a new MPROSwitchInfo leaves them.
		/// </summary>
		public MPROSwitchInfo GetBasicSwitchInfo() {
			string response = null;

			try {
				response = this.ReadResponse("swinfo");
				return this.ParseSwitchInfoResponse(response);
			}
			catch(System.IO.IOException) {
				throw;
			}
			catch(Exception ex) {
				log.Log(LogLevel.Error, ex, "Could not get MPRO switch info: " + HideSecrets(response));
				throw;
			}
		}

		internal MPROSwitchInfo ParseSwitchInfoResponse(string response) {
			MPROSwitchInfo switchInfo = new MPROSwitchInfo();

			// Each 'Key: value' line is split on ':'. Lines with more than one colon give more
			// than two parts and are skipped, so a MAC value is picked up only when written with
			// dots.
			var lines = response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

			foreach(var line in lines) {
				if(line.IndexOf(":") >= 0) {
					var pair = line.Split(':');
					if(pair.Length == 2) {
						var key = pair[0].Trim();
						var value = pair[1].Trim();

						// Expected values
						if(key.StartsWith("MAC")) {
							// Keys match by case-sensitive prefix, tested top to bottom, so the
							// first branch that fits wins. A value such as 'aa.bb.cc.dd.ee.ff'
							// becomes 'AA:BB:CC:DD:EE:FF'.
							switchInfo.MacAddress = value.ToUpper().Replace(".", ":");
						}
						else if(key.StartsWith("IP")) {
							switchInfo.IPAddress = value;
						}
						else if(key.StartsWith("Subnet")) {
							switchInfo.Subnet = value;
						}
						else if(key.StartsWith("Gateway")) {
							switchInfo.Gateway = value;
						}
						else if(key.StartsWith("WebCode")) {
							switchInfo.FirmwareVersion = value;
						}
						else if(key.StartsWith("username")) {
							switchInfo.Username = value;
						}
						else if(key.StartsWith("password")) {
							// Only a lowercase 'password' key lands here; HideSecrets masks the
							// same line before a reply is logged.
							switchInfo.Password = value;
						}
						else if(key.StartsWith("serial")) {
							switchInfo.SerialNumber = value.ToUpper();
						}
						else if(key.StartsWith("model")) {
							switchInfo.ModelName = value.ToUpper();
						}
					}
				}
			}

			return switchInfo;
		}

		#region Command Response Methods

		public void SetSerialNumber(string serialNumber) {
			// Null or empty input is ignored and no command is sent.
			if(serialNumber.IsNullOrEmpty()) {
				return;
			}

			this.ReadResponse("resernum " + serialNumber);
		}

		public void SetModelNumber(string modelNumber) {
			if(modelNumber.IsNullOrEmpty()) {
				return;
			}

			this.ReadResponse("remodel " + modelNumber);
		}

		public void SetUsername(string username, string password) {
			// Both values must be non-empty, otherwise neither command is sent; rename is always
			// sent before repass.
			if(username.IsNullOrEmpty() || password.IsNullOrEmpty()) {
				return;
			}

			this.ReadResponse("rename " + username);
			this.ReadResponse("repass " + password);
		}

		public void SetSwitchIP(IPAddress ipAddress) {
			if(ipAddress == null) { throw new ArgumentNullException("ipAddress"); }
			var message = string.Format("setip {0}", ipAddress);
			this.ReadResponse(message);

		}

		public void SetSwitchSubnet(IPAddress ipAddress) {
			if(ipAddress == null) { throw new ArgumentNullException("ipAddress"); }
			var message = string.Format("setmask {0}", ipAddress);
			this.ReadResponse(message);
		}

		public void SetSwitchGateway(IPAddress ipAddress) {
			if(ipAddress == null) { throw new ArgumentNullException("ipAddress"); }
			var message = string.Format("setgw {0}", ipAddress);
			this.ReadResponse(message);

		}

		public void LoadSwitchDefaults() {
			this.ReadResponse("loaddefault");
		}

		public void RebootSwitch() {
			this.ReadResponse("reboot");
		}

		#endregion

		#region Runtime Settings

		public List<MPROSwitchPortInfo> GetDetectedMacs() {
			// Sends a discovery packet through DeviceDiscovery and waits 250 ms before asking the
			// switch for its MAC table with 'mac'.
			new DeviceDiscovery().SendDiscoveryPacket();
			System.Threading.Thread.Sleep(250);
			var response = this.ReadResponse("mac");
			return this.ParseDetectedMacsResponse(response);
		}

		internal List<MPROSwitchPortInfo> ParseDetectedMacsResponse(string response) {
			if(response == null) {
				return new List<MPROSwitchPortInfo>();
			}

			var portInfos = new List<MPROSwitchPortInfo>();
			var lines = response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			var prefix = "Port ";
			foreach(var line in lines) {
				if(line.StartsWith(prefix)) {
					// Takes the two characters after 'Port ' and drops a trailing colon. 'Port 3:
					// 00:11:22:33:44:55' gives '3', and a two-digit port gives '10'. The MAC text
					// is read from three characters further on.
					var portString = line.Substring(prefix.Length, 2).TrimEnd(':');
					var macString = line.Substring(prefix.Length+3);	// 3 = ": "

					int portInt = 0;
					if(int.TryParse(portString, out portInt)) {
						var portInfo = new MPROSwitchPortInfo();
						portInfo.Number = portInt;
						// An empty MAC, or one longer than the 17 characters of
						// 'XX:XX:XX:XX:XX:XX', is stored as null; other values are upper-cased.
						portInfo.MacAddress = String.IsNullOrEmpty(macString) || macString.Length > 17 ? null : macString.ToUpper();
						portInfos.Add(portInfo);
					}
				}
			}
			return portInfos;
		}

		public List<MPROSwitchPortInfo> GetMacBinding() {
			try {
				// In the 'swbind' reply only enabled ports carry a MAC, so the loop below fills
				// the others from the detected-MAC table.
				var response = this.ReadResponse("swbind");
				var portInfos = this.ParseMacBindingListResponse(response);

				// Fill in the MAC address field for disabled 
				// bindings from the detected MAC's.
				var detectedMacs = this.GetDetectedMacs();
				foreach(var pi in portInfos) {
					if(string.IsNullOrEmpty(pi.MacAddress)) {
						var dpi = detectedMacs.FirstOrDefault(p => p.Number == pi.Number);
						if(dpi != null) {
							pi.MacAddress = dpi.MacAddress;
						}
					}
				}

				return portInfos;
			}
			catch(InvalidOperationException ioe) {
				// ReadResponse raises InvalidOperationException when the reply equals the
				// invalid-command text. It is rewrapped here with the firmware requirement and
				// keeps the original as the inner exception.
				throw new InvalidOperationException("The command is invalid. Requires minimum firmware '150611' to run.", ioe);
			}
		}

		public void SetMacBinding(List<MPROSwitchPortInfo> portInfos) {
			if(portInfos == null) {
				throw new ArgumentNullException("portInfos");
			}

			var sw = Stopwatch.StartNew();

			// Sorting makes ports get written in ascending number order.
			portInfos = portInfos.OrderBy(pi => pi.Number).ToList();
			// The current bindings are read first, which also runs MAC discovery inside
			// GetMacBinding. ToDictionary throws if the switch lists a port number twice.
			var currentInfos = this.GetMacBinding().ToDictionary(pi => pi.Number);
			// Only ports that the switch lists and that differ according to
			// MPROSwitchPortInfo.Equals are written. Requested ports the switch does not list are
			// skipped without error.
			var diffInfos = portInfos.Where(pi => currentInfos.ContainsKey(pi.Number) && !pi.Equals(currentInfos[pi.Number])).ToList();

			foreach(var portInfo in diffInfos) {
				this.SetMacBindingPort(portInfo);
			}

			log.Log(LogLevel.Info, "Set MAC binding for {0} ports in {1}ms.", diffInfos.Count, sw.ElapsedMilliseconds);
		}

		public void SetMacBindingPort(MPROSwitchPortInfo portInfo) {
			if(portInfo == null) {
				throw new ArgumentNullException("portInfo");
			}

			try {
				if(portInfo.MacBindingEnabled) {
					// Enabling needs a MAC; an empty one throws ArgumentException before anything
					// is sent.
					if(string.IsNullOrEmpty(portInfo.MacAddress)) {
						throw new ArgumentException("MAC Address must be set to enable MAC binding on this port. Port: " + portInfo.Number);
					}

					var macBytes = StringToByteArray(portInfo.MacAddress);
					// The MAC goes out as decimal byte values joined by dots. '01:02:0A:0B:10:FF'
					// on port 3 gives 'onmac 3.1.2.10.11.16.255'.
					var portNumberDotMacAddress = string.Join(".", macBytes);
					var message = string.Format("onmac {0}.{1}", portInfo.Number, portNumberDotMacAddress);
					log.Log(LogLevel.Info, "Enabling MAC binding on port {0} for MAC address {1}. Command: {2}", portInfo.Number, String.Join(":", macBytes.Select(b => b.ToString("X2"))), message);
					var response = this.ReadResponse(message);
				}
				else {
					// Disabling addresses the port with a 'p' prefix, for example 'offmac p3', and
					// sends no MAC.
					var message = string.Format("offmac p{0}", portInfo.Number);
					log.Log(LogLevel.Info, "Disabling MAC binding on port {0}. Command: {1}", portInfo.Number, message);
					var response = this.ReadResponse(message);
				}
			}
			catch(InvalidOperationException ioe) {
				// Same rewrap as in GetMacBinding: the switch's invalid-command reply becomes a
				// message naming the firmware requirement.
				throw new InvalidOperationException("The command is invalid. Requires minimum firmware '15011' to run.", ioe);
			}
		}

		internal List<MPROSwitchPortInfo> ParseMacBindingListResponse(string response) {
			if(response == null) {
				return new List<MPROSwitchPortInfo>();
			}
			else {
				var portInfos = new List<MPROSwitchPortInfo>();
				var lines = response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				for(int i = 0; i < lines.Length; i++) {
					var pair = lines[i].Split(':');
					// Only lines whose first part starts with lowercase 'port' begin an entry. The
					// ' mac :' lines are consumed by the enabled branch below instead.
					if(pair[0].StartsWith("port")) {
						/*
						 port 1:disable
						 port 2:disable
						 port 3:disable
						 port 4:disable
						 port 5:disable
						 port 6:disable
						 port 7: enable
						  mac :00 25 4c d9 25 e0
						 port 8:disable
						 */
						var numberString = pair[0].Substring("port ".Length).Trim();
						int number = 0;
						if(int.TryParse(numberString, out number)) {
							var info = new MPROSwitchPortInfo();
							info.Number = number;
							// The comparison ignores case, so "enable" in lowercase matches
							// "Enable".
							info.MacBindingEnabled = pair[1].Trim().StartsWith("Enable", StringComparison.OrdinalIgnoreCase);
							if(info.MacBindingEnabled) {
								// An enabled port's MAC sits on the next line, so the index moves
								// to it and the loop will not visit it again. Spaces are removed
								// and the text upper-cased, so '00 25 4c d9 25 e0' becomes
								// '00254CD925E0'.
								i++;
								var macAddress = lines[i].Substring(" mac :".Length);
								info.MacAddress = macAddress.Replace(" ", "").ToUpper();
							}
							portInfos.Add(info);
						}
					}
				}
				return portInfos;
			}
		}

		#endregion

		#region Port Info

		public List<MPROSwitchPortInfo> GetLanInfo() {
			string response = null;

			try {
				response = this.ReadResponse("lan");
				return this.ParseLanResponse(response);
			}
			catch(Exception ex) {
				// Parse errors and serial failures are logged with the raw reply and rethrown, and
				// GetSwitchInfo logs them again.
				log.Log(LogLevel.Error, ex, "Could not get MPRO switch LAN info: " + response);
				throw;
			}
		}

		internal List<MPROSwitchPortInfo> ParseLanResponse(string response) { 
			if(response == null) {
				return new List<MPROSwitchPortInfo>();
			}
			else {
				var portInfos = new List<MPROSwitchPortInfo>();
				var lines = response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				foreach(var line in lines) {
					// A port row splits into tokens like '1: enabled auto enabled 100fdx <tx>
					// <rx>'. Rows whose first token does not end with ':' are ignored, and a port
					// row with fewer than seven tokens throws IndexOutOfRangeException.
					var values = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if(values[0].EndsWith(":")) {
						var numberString = values[0].Trim(':');
						int number = 0;
						if(int.TryParse(numberString, out number)) {
							var portInfo = new MPROSwitchPortInfo(number);
							portInfo.Enabled = values[1] == "enabled"; //	Expected: "enabled/disabled/unexpected"
							portInfo.Mode = values[2]; //					Expected: "auto.../unexpected..."
							portInfo.FlowControl = values[3] == "enabled"; //	Expected: "enabled.../unexpected..."
							// int.Parse throws on a non-numeric count, which aborts the whole
							// parse.
							portInfo.TxPackets = int.Parse(values[5]);
							portInfo.RxPackets = int.Parse(values[6]);

							// Only f, d and x are trimmed from both ends, so '100fdx' gives 100
							// and LinkSpeed 100,000,000. A token that still fails to parse leaves
							// LinkSpeed unset.
							var sTemp = values[4].Trim('f', 'd', 'x');
							long tmp = 0;
							if(Int64.TryParse(sTemp, out tmp)) {
								portInfo.LinkSpeed = (long)tmp * 1000000;
							}

							portInfos.Add(portInfo);
						}
					}
				}
				return portInfos;
			}
		}

		public List<MPROSwitchPortInfo> GetPoeInfo() {
			string response = null;

			try {
				response = this.ReadResponse("poe");
				return this.ParsePoeResponse(response);
			}
			catch(Exception ex) {
				log.Log(LogLevel.Error, ex, "Could not get MPRO switch PoE info: " + response);
				throw;
			}
		}

		internal List<MPROSwitchPortInfo> ParsePoeResponse(string response) {
			if(response == null) {
				return new List<MPROSwitchPortInfo>();
			}
			else {
				var portInfos = new List<MPROSwitchPortInfo>();
				var lines = response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				foreach(var line in lines) {
					var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					// Trailing commas are stripped from every token, so 'enabled,' compares equal
					// to 'enabled'.
					parts = parts.Select(s => s.TrimEnd(',')).ToArray();
					if(parts[0] == "Port") {
						var numberString = parts[1].Trim(':');
						int number = 0;
						if(int.TryParse(numberString, out number)) {
							var portInfo = new MPROSwitchPortInfo(number);
							portInfo.PoEEnabled = parts[2] == "enabled";    //	Expected: "enabled/disabled/unexpected..."
							// 'AT' is the mode kept for ports whose reading columns show '--'.
							// Those ports keep voltage, current, power and class at whatever
							// MPROSwitchPortInfo starts with.
							portInfo.PoEMode = "AT";
							if(parts[3] != "--") {
								// "Port 3: enabled, 55.4V, 119.0mA, 6.6W, No, AT, 1, feedback..."
								var voltageString = parts[3].TrimEnd('V');
								// Strips the unit from the current, so "119.0mA" becomes 119.0,
								// which is in milliamps. The parse uses the invariant culture.
								var currentString = parts[4].TrimEnd('m', 'A');
								var powerString = parts[5].TrimEnd('W');
								portInfo.PoEVoltage = double.Parse(voltageString, System.Globalization.CultureInfo.InvariantCulture);
								portInfo.PoECurrent = double.Parse(currentString, System.Globalization.CultureInfo.InvariantCulture);
								portInfo.PoEPower = double.Parse(powerString, System.Globalization.CultureInfo.InvariantCulture);
								// With the sample line above, overloaded is false because the
								// token is 'No', the mode is 'AT' and the class is 1. int.Parse
								// throws if the class token is not a plain integer.
								portInfo.PoEOverloaded = parts[6] != "No";	//	Expected: "No/disabled/unexpected..."
								portInfo.PoEMode = parts[7];				//	Expected: "AT/unexpected..."
								portInfo.PoEClass = int.Parse(parts[8]);	//	Expected: "0/1/2..."
							}
							portInfos.Add(portInfo);
						}
					}
				}
				return portInfos;
			}
		}

		/// <summary>
		/// Builds one entry per port number. LAN entries go in first; each PoE or MAC entry then
		/// either adds a port missing so far or has its fields copied onto the existing object,
		/// which changes the lanInfo items themselves. A null list counts as empty, and duplicate
		/// numbers within lanInfo make ToDictionary throw.
		/// </summary>
		private List<MPROSwitchPortInfo> MergePortInfos(List<MPROSwitchPortInfo> lanInfo, List<MPROSwitchPortInfo> poeInfo, List<MPROSwitchPortInfo> macInfo) {
			lanInfo = lanInfo ?? new List<MPROSwitchPortInfo>();
			poeInfo = poeInfo ?? new List<MPROSwitchPortInfo>();
			macInfo = macInfo ?? new List<MPROSwitchPortInfo>();

			var portInfos = lanInfo.ToDictionary(p => p.Number);

			foreach(var pi in poeInfo) {
				if(!portInfos.ContainsKey(pi.Number)) {
					portInfos[pi.Number] = pi;
				}
				else {
					var p = portInfos[pi.Number];
					p.PoEEnabled = pi.PoEEnabled;
					p.PoEMode = pi.PoEMode;
					p.PoEVoltage = pi.PoEVoltage;
					p.PoECurrent = pi.PoECurrent;
					p.PoEPower = pi.PoEPower;
					p.PoEOverloaded = pi.PoEOverloaded;
					p.PoEClass = pi.PoEClass;
				}
			}

			foreach(var mi in macInfo) {
				if(!portInfos.ContainsKey(mi.Number)) {
					portInfos[mi.Number] = mi;
				}
				else {
					var p = portInfos[mi.Number];
					p.MacBindingEnabled = mi.MacBindingEnabled;
					p.MacAddress = mi.MacAddress;
				}
			}

			return portInfos.Values.ToList();
		}

		#endregion

		#region Test Data
		/// <summary>
		/// Builds a fixed eight-port switch description without touching the serial port. Ports 1
		/// to 4 are up at 100 Mbps with MACs, ports 5 to 8 are down with no MAC, and every port has
		/// PoE enabled in AT mode with zero readings.
		/// </summary>
		public static MPROSwitchInfo GetFakeSwitchInfo() {
			var switchInfo = new MPROSwitchInfo {
				SerialNumber = "RZ008M001024X",
				ModelName = "R-MPRO8-I7-4T-X",
				FirmwareVersion = "1.0.0",
				PortCount = 8,
				IPAddress = "192.168.1.10",
				Subnet = "255.255.255.0",
				Gateway = "0.0.0.0",
				MacAddress = "D8:EB:97:B6:4F:C4"
			};

			var portInfo1 = new MPROSwitchPortInfo(1, false, "60:9A:A4:00:08:03") {
				Enabled = true,
				Mode = "auto",
				FlowControl = false,
				LinkSpeed = 100 * 1000000,	// Mbps
				TxPackets = 0,
				RxPackets = 0,

				PoEEnabled = true,
				PoEMode = "AT",
				PoEClass = 0,
				PoEVoltage = 0,
				PoECurrent = 0,
				PoEPower = 0
			};

			var portInfo2 = new MPROSwitchPortInfo(2, false, "60:9A:A4:00:08:D4") {
				Enabled = true,
				Mode = "auto",
				FlowControl = false,
				LinkSpeed = 100 * 1000000,	// Mbps
				TxPackets = 0,
				RxPackets = 0,

				PoEEnabled = true,
				PoEMode = "AT",
				PoEClass = 0,
				PoEVoltage = 0,
				PoECurrent = 0,
				PoEPower = 0
			};

			var portInfo3 = new MPROSwitchPortInfo(3, false, "60:9A:A4:00:08:D5") {
				Enabled = true,
				Mode = "auto",
				FlowControl = false,
				LinkSpeed = 100 * 1000000,	// Mbps
				TxPackets = 0,
				RxPackets = 0,

				PoEEnabled = true,
				PoEMode = "AT",
				PoEClass = 0,
				PoEVoltage = 0,
				PoECurrent = 0,
				PoEPower = 0
			};

			var portInfo4 = new MPROSwitchPortInfo(4, false, "60:9A:A4:00:09:0B") {
				Enabled = true,
				Mode = "auto",
				FlowControl = false,
				LinkSpeed = 100 * 1000000,	// Mbps
				TxPackets = 0,
				RxPackets = 0,

				PoEEnabled = true,
				PoEMode = "AT",
				PoEClass = 0,
				PoEVoltage = 0,
				PoECurrent = 0,
				PoEPower = 0
			};

			var portInfo5 = new MPROSwitchPortInfo(5, false, null) {
				Enabled = false,
				Mode = "auto",
				FlowControl = false,
				LinkSpeed = 0,
				TxPackets = 0,
				RxPackets = 0,

				PoEEnabled = true,
				PoEMode = "AT",
				PoEClass = 0,
				PoEVoltage = 0,
				PoECurrent = 0,
				PoEPower = 0
			};
			
			var portInfo6 = new MPROSwitchPortInfo(6, false, null) {
				Enabled = false,
				Mode = "auto",
				FlowControl = false,
				LinkSpeed = 0,
				TxPackets = 0,
				RxPackets = 0,

				PoEEnabled = true,
				PoEMode = "AT",
				PoEClass = 0,
				PoEVoltage = 0,
				PoECurrent = 0,
				PoEPower = 0
			};
			
			var portInfo7 = new MPROSwitchPortInfo(7, false, null) {
				Enabled = false,
				Mode = "auto",
				FlowControl = false,
				LinkSpeed = 0,
				TxPackets = 0,
				RxPackets = 0,

				PoEEnabled = true,
				PoEMode = "AT",
				PoEClass = 0,
				PoEVoltage = 0,
				PoECurrent = 0,
				PoEPower = 0
			};

			var portInfo8 = new MPROSwitchPortInfo(8, false, null) {
				Enabled = false,
				Mode = "auto",
				FlowControl = false,
				LinkSpeed = 0,
				TxPackets = 0,
				RxPackets = 0,

				PoEEnabled = true,
				PoEMode = "AT",
				PoEClass = 0,
				PoEVoltage = 0,
				PoECurrent = 0,
				PoEPower = 0
			};

			switchInfo.PortInfo.Add(portInfo1);
			switchInfo.PortInfo.Add(portInfo2);
			switchInfo.PortInfo.Add(portInfo3);
			switchInfo.PortInfo.Add(portInfo4);
			switchInfo.PortInfo.Add(portInfo5);
			switchInfo.PortInfo.Add(portInfo6);
			switchInfo.PortInfo.Add(portInfo7);
			switchInfo.PortInfo.Add(portInfo8);
			
			return switchInfo;
		}
		#endregion

		#region Misc

		/// <summary>
		/// Drops '-', '.', ':' and space separators, then converts each pair of hex digits, so
		/// 'AA-BB-CC-DD-EE-FF' gives {170,187,204,221,238,255}. An odd digit count makes the last
		/// Substring run past the end and throw, and a non-hex digit makes Convert.ToByte throw.
		/// </summary>
		private static byte[] StringToByteArray(string hex) {
			hex = hex.Replace("-", "").Replace(".", "").Replace(":", "").Replace(" ", "");
			return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
		}

		/// <summary>
		/// Masks the rest of any 'password:' line, so 'password: abc' becomes 'password: ***'. The
		/// second pattern has no Multiline option, so it matches only when the whole text is a
		/// single 'repass' command, which is what WriteLine logs.
		/// </summary>
		private static string HideSecrets(string text) {
			if(text == null) {
				return null;
			}
			text = Regex.Replace(text, @"(password\s*:)[^\r\n]*", "$1 ***");
			return Regex.Replace(text, @"^repass\s.*$", "repass ***");
		}

		#endregion


		#region Serial Port Logic

		/// <summary>
		/// Opens the port only if it is closed, taking the lock first and holding it until Dispose.
		/// IsOpen must already be true when ReadResponse("") runs, because that call goes back
		/// through WriteLine and Open. It sends a bare CR and reads through the first '&gt;'
		/// prompt, so any text before that prompt is consumed before a real command is sent.
		/// </summary>
		private void Open() {
			if(!this.serialPort.IsOpen) {
				System.Threading.Monitor.Enter(syncLock);

				this.serialPort.Open();
				this.ReadResponse("");
			}
		}

		/// <summary>
		/// Every command passes through here: a write with echo check, then a read to the prompt.
		/// Only a reply exactly equal to ErrorInvalidCommandResponse after trimming raises; a null
		/// reply from a timeout is returned to the caller.
		/// </summary>
		private string ReadResponse(string command) {
			this.WriteLine(command);
			var response = this.ReadLines();

			//if string response is equal to ErrorInvalidCommandResponse then throw an invalid command exception
			if(response == ErrorInvalidCommandResponse) {
				throw new InvalidOperationException("The command is invalid: " + command);
			}
			return response;
		}

		private string ReadLines() {
			var sw = Stopwatch.StartNew();

			try {
				this.Open();

				// We shouldn't need to know all the different response formats,
				// because our calls to serialPort.Write(...) will give us all
				// data up to and including '>' --> we just want to remove the
				// leading '\r', and it looks like we can just trim away the tail.
				var response = this.serialPort.ReadTo(">");
				// Removing CRs and trimming lets ReadResponse compare the reply directly with
				// ErrorInvalidCommandResponse.
				var responseFixed = response.Replace("\r", "").Trim();

				log.Log(LogLevel.Trace, "Serial Port: Read {0} bytes ({1} fixed) in {2}ms.", this.serialPort.Encoding.GetByteCount(response), this.serialPort.Encoding.GetByteCount(responseFixed), sw.ElapsedMilliseconds);
				return responseFixed;
			}
			catch(TimeoutException) {
				// A read timeout is logged and turned into a null reply instead of an exception.
				log.Log(LogLevel.Warn, "Serial Port: Read timed out after {0}ms.", sw.ElapsedMilliseconds);
				return null;
			}
		}

		private void WriteLine(string data) {
			var sw = Stopwatch.StartNew();

			try {
				this.Open();

				// A null command becomes an empty line, which Open uses to prompt the switch. The
				// CR is appended only if missing, so text that already ends in one is sent
				// unchanged.
				var line = data ?? string.Empty;
				if(!line.EndsWith(this.serialPort.NewLine)) {
					line += this.serialPort.NewLine;
				}

				var bytes = this.serialPort.Encoding.GetBytes(line);
				for(int i = 0; i < bytes.Length; i++) {
					this.WriteByte(bytes[i]);
				}

				var ms = sw.ElapsedMilliseconds;
				// bytes.Length is at least one because the line always ends in the CR, so the
				// per-character figure never divides by zero; it is whole milliseconds.
				log.Log(LogLevel.Trace, "Serial Port: Wrote {0} bytes in {1}ms ({2:n0}ms/char): {3}", bytes.Length, ms, ms / bytes.Length, HideSecrets(data).Replace("\r", "\\r").Replace("\n", "\\n"));
			}
			catch(System.IO.IOException) {
				throw;
			}
			catch(Exception ex) {
				// Any failure other than IOException is only logged, and ReadResponse still goes
				// on to read a reply.
				log.Log(LogLevel.Warn, ex, string.Format("Serial Port: Failed to write data ({0} bytes) in {1}ms: {2}", data.Length, sw.ElapsedMilliseconds, HideSecrets(data).Replace("\r", "\\r").Replace("\n", "\\n")));
			}
		}

		/// <summary>
		/// This method is slow but more reliable than just writing bytes with the 
		/// serial port. We write one byte at a time and wait for the switch to echo 
		/// back our character. Then we write the next char. I've seen long times 
		/// with a bunch of retries when using the MPROTestApp.exe on the switch 
		/// tool kit: (33ms average per char).
		/// </summary>
		/// <param name="data">Data bytes to send.</param>
		private void WriteByte(byte data) {
			var temp = new byte[] { data };
			var sw = Stopwatch.StartNew();
			int read = -1;
			int tries = 0;

			// There is no limit on tries: the loop ends only when the byte read back equals the
			// one sent. A timeout resets read to -1, and an echo of a different byte also causes
			// the same byte to be sent again.
			while(read != data) {
				try {
					this.serialPort.Write(temp, 0, 1);
					read = this.serialPort.ReadByte();
				}
				catch(TimeoutException) {
					read = -1;
					log.Log(LogLevel.Warn, "Serial Port: Timed out while writing char '{0}' (0x{1:x2}), retrying...", (char)data, data);
				}
				tries++;
			}

			// tries is 1 after a clean first echo, so only bytes that needed a resend are logged.
			if(tries > 1) {
				log.Log(LogLevel.Info, "Serial Port: Took {0} tries to write char '{1}' (0x{2:x2}) in {3}ms", tries, (char)data, data, sw.ElapsedMilliseconds);
			}
		}

		/// <summary>
		/// Set to null by Dispose.
		/// </summary>
		private MPROSwitchConsole serialPort;

		public void Dispose() {
			if(this.serialPort != null) {
				this.serialPort.Dispose();
				this.serialPort = null;
			}

			// Exits once for every time this thread entered, since Monitor is re-entrant. It has
			// no effect on a thread that never opened a port.
			while(System.Threading.Monitor.IsEntered(syncLock)) {
				System.Threading.Monitor.Exit(syncLock);
			}

			GC.SuppressFinalize(this);
		}

		#endregion
	}

}
