/*
 * Probes one named serial port through System.IO.Ports for the card finder. Each Send method
 * writes one CR-terminated line and reads one reply line, with short timeouts, and records the
 * last command and reply. Failures are logged and returned as false instead of thrown. Changing
 * the baud rebuilds and reopens the underlying SerialPort. ConnectionClose hands the port name and
 * baud to a DirectConnection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace Obvavia.LLII_Core.Find {
	class SerialFindConnection : IFindConnection {
		public SerialFindConnection(string port, int baud) {
			_port = port;
			_baud = baud;

			_Logger = new StringBuilder();
		}

		/// <summary>
		/// Builds a new port with 8 data bits, no parity, one stop bit and no handshake. The 100 ms
		/// read timeout makes a silent device fail quickly with a TimeoutException.
		/// </summary>
		void NewPort() {
			_Port = new SerialPort();
			_Port.PortName = _port;
			_Port.Parity = Parity.None;
			_Port.DataBits = 8;
			_Port.StopBits = System.IO.Ports.StopBits.One;
			_Port.Handshake = System.IO.Ports.Handshake.None;
			_Port.NewLine = "\r";
			_Port.ReadTimeout = 100;
			_Port.WriteTimeout = 50;
			_Port.BaudRate = _baud;
		}

		/// <summary>
		/// An already open port returns true, so calling Open twice is harmless.
		/// </summary>
		public Boolean Open() {

			try {
				if (_Port != null)
					if (_Port.IsOpen)
						return true;

				NewPort();

				_Port.Open();

				return true;
			} catch (UnauthorizedAccessException ua) {
				Log("Open: Unauthorized Access to " + _Port.PortName);
				return false;
			} catch (ArgumentOutOfRangeException ao) {
				Log("Open: Invalid port setup (" + ao.Message + ")");
				return false;
			} catch (ArgumentException a) {
				Log("Open: Invalid port type or name missing COM (" + _Port.PortName + ")");
				return false;
			} catch (System.IO.IOException ioe) {
				Log("Open: Invalid port state " + ioe.Message);
				return false;
			} catch (InvalidOperationException i) {
				Log("Open: Invalid operation");
				return false;
			} catch (Exception e) {
				Log(e.ToString());
				return false;
			}
		}

		/// <summary>
		/// The port is closed, rebuilt with the new rate and reopened. If _Port was never created,
		/// dereferencing it throws inside the try, so the call logs the error, returns false and
		/// leaves _baud unchanged.
		/// </summary>
		public Boolean ChangeBaud(int baud) {
			try {
				if (_Port.IsOpen)
					_Port.Close();

				_baud = baud;

				NewPort();

				_Port.Open();

				return true;
			} catch (UnauthorizedAccessException ua) {
				Log("CB: Unauthorized Access to " + _Port.PortName);
				return false;
			} catch (ArgumentOutOfRangeException ao) {
				Log("CB: Invalid port setup (" + ao.Message + ")");
				return false;
			} catch (ArgumentException a) {
				Log("CB: Invalid port type or name missing COM (" + _Port.PortName + ")");
				return false;
			} catch (System.IO.IOException ioe) {
				Log("CB: Invalid port state " + ioe.Message);
				return false;
			} catch (InvalidOperationException i) {
				Log("CB: Invalid operation");
				return false;
			} catch (Exception e) {
				Log(e.ToString());
				return false;
			}
		}

		public int Baud() {
			return _baud;
		}

		public Boolean IsInIgnoreList(List<string> ports) {
			if (ports == null)
				return false;
			// The lock matches the one Finder takes when it adds to this list from parallel loops.
			lock (ports) { return ports.Contains(_port); }
		}

		public Boolean SendResponseEquals(string send, List<string> possibleResponses) {
			try {
				_Port.WriteLine(send);
				_Sent = send;

				string result = _Port.ReadLine();

				_Responce = result;
				Log(_Sent + "\t" + _Responce);

				// The comparison is exact and case-sensitive. ReadLine removes the trailing CR.
				return possibleResponses.Contains(result);

			} catch (ArgumentNullException an) {
				Log("SR: Cannot send null string");
				return false;
			} catch (InvalidOperationException i) {
				Log("SR: Port is not open");
				return false;
			} catch (TimeoutException t) {
				Log("SR: No Responce (Sent: " + _Sent + ")");
				return false;
			} catch (Exception e) {
				Log(e.ToString());
				return false;
			}
		}

		public Boolean SendGetNumber(string send, ref Double result) {

			string res = "";
			try {
				_Port.WriteLine(send);
				_Sent = send;

				res = _Port.ReadLine();

				_Responce = res;
				Log(_Sent + "\t" + _Responce);

				// Parsing with en-US reads "1.05" as 1.05 whatever the system culture is.
				result = Convert.ToDouble(res, new CultureInfo("en-US"));
				return true;
			} catch (ArgumentNullException an) {
				Log("SN: Cannot send null string");
				return false;
			} catch (InvalidOperationException i) {
				Log("SN: Port is not open");
				return false;
			} catch (TimeoutException t) {
				Log("SN: No Responce (Sent: " + _Sent + ")");
				return false;
			} catch (FormatException fe) {
				Log("SN: " + res + " is not a valid Double (Sent: " + _Sent + ")");
				return false;
			} catch (OverflowException oe) {
				Log("SN: " + res + " overflowed (Sent: " + _Sent + ")");
				return false;
			} catch (Exception e) {
				Log("SN: " + e.ToString());
				return false;
			}
		}

		/// <summary>
		/// On failure result is not assigned, so Finder's answer stays null.
		/// </summary>
		public Boolean SendGetString(string send, ref string result) {

			string res = "";
			try {
				_Port.WriteLine(send);
				_Sent = send;

				res = _Port.ReadLine();

				_Responce = res;
				Log(_Sent + "\t" + _Responce);

				result = res;
				return true;
			} catch (ArgumentNullException an) {
				Log("SN: Cannot send null string");
				return false;
			} catch (InvalidOperationException i) {
				Log("SN: Port is not open");
				return false;
			} catch (TimeoutException t) {
				Log("SN: No Responce (Sent: " + _Sent + ")");
				return false;
			} catch (Exception e) {
				Log("SN: " + e.ToString());
				return false;
			}
		}

		/// <summary>
		/// A reply line is still read and logged. A device that does not answer makes this return
		/// false after the read timeout.
		/// </summary>
		public Boolean Send(string send) {
			try {
				_Port.WriteLine(send);
				_Sent = send;


				_Responce = _Port.ReadLine();
				Log(_Sent + "\t" + _Responce);

				return true;
			} catch (ArgumentNullException an) {
				Log("S: Cannot send null string");
				return false;
			} catch (InvalidOperationException i) {
				Log("S: Port is not open");
				return false;
			} catch (TimeoutException t) {
				Log("S: No Responce (Sent: " + _Sent + ")");
				return false;
			} catch (Exception e) {
				Log("S: " + e.ToString());
				return false;
			}
		}

		public string LastSent() {
			return _Sent;
		}

		public string LastResponce() {
			return _Responce;
		}

		public string Log() {
			if (_Logger != null)
				return _Logger.ToString();
			return null;
		}

		/// <summary>
		/// Lines are indented and go into whatever builder SetLog last installed, which during a
		/// search is the FindResult's log.
		/// </summary>
		public void Log(string line) {
			_Logger.AppendLine(_Prefix + line);
		}

		public void SetLog(StringBuilder logger) {
			_Logger = logger;
		}

		public string Port() {
			return _port;
		}

		public LLII_Core.IConnection Connection() {
			return new DirectConnection(_port, _baud);
		}

		/// <summary>
		/// The DirectConnection is created from the saved name and baud, and then the probe port is
		/// closed and disposed. This releases the port before the card object uses it.
		/// </summary>
		public LLII_Core.IConnection ConnectionClose() {

			DirectConnection d = new DirectConnection(_port, _baud);
			_Port.Close();
			_Port.Dispose();

			return d;
		}

		/// <summary>
		/// Any error while closing is ignored, so Close can be called on a port that was never
		/// opened.
		/// </summary>
		public void Close() {
			try {
				if (_Port != null)
					if (_Port.IsOpen)
						_Port.Close();
			} catch {
			}
		}

		private SerialPort _Port;

		private StringBuilder _Logger;

		private string _Sent;
		private string _Responce;

		private string _port;
		private int _baud;

		private const string _Prefix = "   ";
	}
}
