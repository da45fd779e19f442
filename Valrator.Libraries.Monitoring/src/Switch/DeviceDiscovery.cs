using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Valrator.Libraries.CoreFramework;

namespace Valrator.Libraries.Monitoring.Switch {
	/// <summary>
	/// Sends a WS-Discovery probe, which network cameras answer, so that the switch they hang on
	/// sees traffic from each of them and learns their MAC addresses. The probe goes to the
	/// endpoint in the app setting DeviceDiscoveryEndpoint ("address:port"), else to the
	/// WS-Discovery multicast group 239.255.255.250:3702.
	/// </summary>
	public class DeviceDiscovery {
		private static readonly Logger log = Logger.GetCurrentClassLogger();

		private const string ProbeTemplate =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
			"<e:Envelope xmlns:e=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:w=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\">" +
			"<e:Header><w:MessageID>uuid:{0}</w:MessageID><w:To e:mustUnderstand=\"true\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</w:To>" +
			"<w:Action e:mustUnderstand=\"true\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</w:Action></e:Header>" +
			"<e:Body><d:Probe /></e:Body></e:Envelope>";

		public void SendDiscoveryPacket() {
			try {
				var setting = ConfigurationManager.AppSettings["DeviceDiscoveryEndpoint"];
				var endpoint = string.IsNullOrEmpty(setting) ? "239.255.255.250:3702" : setting;
				var separator = endpoint.LastIndexOf(':');
				var target = new IPEndPoint(IPAddress.Parse(endpoint.Substring(0, separator)), int.Parse(endpoint.Substring(separator + 1)));
				var probe = Encoding.UTF8.GetBytes(string.Format(ProbeTemplate, Guid.NewGuid()));
				using(var client = new UdpClient()) {
					client.Send(probe, probe.Length, target);
				}
			}
			catch(Exception ex) {
				log.Log(LogLevel.Warn, ex, "Unable to send the device discovery packet.");
			}
		}
	}
}
