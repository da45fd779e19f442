using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;

namespace Valrator.Libraries.Monitoring.Switch {
	/// <summary>
	/// The MPRO switch's console line: the serial port it is named by (e.g. "COM1"), or, when the
	/// name is "host:port", a TCP connection to a console server there. Mono cannot open a pseudo
	/// terminal as a serial port, so a console stand-in is reached over TCP.
	/// </summary>
	public class MPROSwitchConsole : IDisposable {
		private readonly SerialPort serialPort;
		private readonly string host;
		private readonly int port;
		private TcpClient tcpClient;
		private NetworkStream stream;

		public MPROSwitchConsole(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits) {
			var separator = portName.LastIndexOf(':');
			if(separator > 0 && int.TryParse(portName.Substring(separator + 1), out this.port)) {
				this.host = portName.Substring(0, separator);
			}
			else {
				this.serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
			}
		}

		public string NewLine { get; set; } = "\n";
		public int ReadTimeout { get; set; } = SerialPort.InfiniteTimeout;
		public int WriteTimeout { get; set; } = SerialPort.InfiniteTimeout;
		public Encoding Encoding => this.serialPort?.Encoding ?? Encoding.ASCII;
		public bool IsOpen => this.serialPort?.IsOpen ?? this.tcpClient != null;

		public void Open() {
			if(this.serialPort != null) {
				this.serialPort.NewLine = this.NewLine;
				this.serialPort.ReadTimeout = this.ReadTimeout;
				this.serialPort.WriteTimeout = this.WriteTimeout;
				this.serialPort.Open();
				return;
			}
			this.tcpClient = new TcpClient(this.host, this.port) { ReceiveTimeout = this.ReadTimeout, SendTimeout = this.WriteTimeout };
			this.stream = this.tcpClient.GetStream();
		}

		public void Write(byte[] buffer, int offset, int count) {
			if(this.serialPort != null) {
				this.serialPort.Write(buffer, offset, count);
				return;
			}
			this.stream.Write(buffer, offset, count);
		}

		/// <summary>
		/// Throws TimeoutException when nothing arrives within ReadTimeout, as the serial port does.
		/// </summary>
		public int ReadByte() {
			if(this.serialPort != null) {
				return this.serialPort.ReadByte();
			}
			try {
				return this.stream.ReadByte();
			}
			catch(IOException ex) when(ex.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut) {
				throw new TimeoutException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Reads up to the value and returns what came before it.
		/// </summary>
		public string ReadTo(string value) {
			if(this.serialPort != null) {
				return this.serialPort.ReadTo(value);
			}
			var text = string.Empty;
			while(!text.EndsWith(value)) {
				var b = this.ReadByte();
				if(b < 0) {
					throw new IOException("The MPRO switch console closed the connection.");
				}
				text += this.Encoding.GetString(new[] { (byte)b });
			}
			return text.Substring(0, text.Length - value.Length);
		}

		public void Dispose() {
			this.serialPort?.Dispose();
			this.stream?.Dispose();
			this.tcpClient?.Close();
			this.tcpClient = null;
		}
	}
}
