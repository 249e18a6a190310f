/*
 * Wraps a D2XX port so that a card search can probe it: the port is opened with short timeouts,
 * each command gets one reply line, and numeric replies are parsed with a fixed culture.
 * SendGetString carries every exchange. Send, SendGetNumber and SendResponseEquals all go through
 * it, so each call updates the last sent and last reply and appends a line to the log buffer.
 * SetLog can swap that buffer for a shared one, and Connection hands the same port object on to a
 * D2XXConnection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Obvavia.LLII_Core.Find {
	/// <summary>
	/// Looks for a card on an FTDI device through the D2XX driver.
	/// </summary>
	class D2XXFindConnection : IFindConnection {
		/// <summary>
		/// The baud is taken from the port's current setting, so Baud() has a value before any
		/// ChangeBaud call.
		/// </summary>
		public D2XXFindConnection(D2XXPort port) {
			_Port = port;
			_baud = (int)port.BaudRate;

			_Logger = new StringBuilder();
		}

		public Boolean Open() {
			try {
				// An already open port is reused rather than reopened. The timeouts are set again
				// on every successful call, and any exception becomes a logged false.
				if (_Port.IsOpen() || _Port.Open()) {
					_Port.ReadTimeout = 100;
					_Port.WriteTimeout = 50;
					return true;
				}
				Log("Open: Unable to open " + _Port.Description);
				return false;
			} catch (Exception e) {
				Log(e.ToString());
				return false;
			}
		}

		public Boolean ChangeBaud(int baud) {
			// The new baud is stored before opening, so Baud() reports it even when Open fails and
			// the port rate is left unchanged.
			_baud = baud;
			if (!Open())
				return false;
			_Port.BaudRate = (uint)baud;
			// Buffers are discarded after the rate change so that bytes received at the old rate
			// are not read as the next reply.
			_Port.DiscardBuffers();
			return true;
		}

		public int Baud() {
			return _baud;
		}

		public Boolean IsInIgnoreList(List<string> ports) {
			if (ports == null)
				return false;
			// The list itself is the lock, so it is shared with any caller that locks the same
			// list while editing it.
			lock (ports) { return ports.Contains(_Port.PortName); }
		}

		public Boolean SendResponseEquals(string send, List<string> possibleResponses) {
			string result = null;
			if (!SendGetString(send, ref result))
				return false;
			// The reply must equal one entry exactly; a difference in case or trailing text means
			// no match.
			return possibleResponses.Contains(result);
		}

		public Boolean SendGetNumber(string send, ref Double result) {
			string res = null;
			if (!SendGetString(send, ref res))
				return false;
			try {
				// With en-US, "1.20" reads as 1.2 whatever the thread culture is. On failure the
				// logged reply is kept and result is left unchanged.
				result = Convert.ToDouble(res, new CultureInfo("en-US"));
				return true;
			} catch (FormatException fe) {
				Log("SN: " + res + " is not a valid Double (Sent: " + _Sent + ")");
				return false;
			} catch (OverflowException oe) {
				Log("SN: " + res + " overflowed (Sent: " + _Sent + ")");
				return false;
			}
		}

		public Boolean SendGetString(string send, ref string result) {
			try {
				// _Sent is set before the write so that the timeout and IO log lines name the
				// command that failed. Only those two exception types are caught; any other
				// propagates to the caller.
				_Sent = send;
				_Responce = _Port.WriteReadLine(send);
				Log(_Sent + "\t" + _Responce);

				result = _Responce;
				return true;
			} catch (TimeoutException t) {
				Log("S: No Responce (Sent: " + _Sent + ")");
				return false;
			} catch (IOException i) {
				Log("S: Port is not open");
				return false;
			}
		}

		public Boolean Send(string send) {
			string result = null;
			return SendGetString(send, ref result);
		}

		public string LastSent() {
			return _Sent;
		}

		public string LastResponce() {
			return _Responce;
		}

		/// <summary>
		/// Returns null only after SetLog was given null.
		/// </summary>
		public string Log() {
			if (_Logger != null)
				return _Logger.ToString();
			return null;
		}

		public void Log(string line) {
			// The three-space prefix indents these lines under whatever the shared log already
			// holds.
			_Logger.AppendLine(_Prefix + line);
		}

		public void SetLog(StringBuilder logger) {
			_Logger = logger;
		}

		public string Port() {
			return _Port.PortName;
		}

		/// <summary>
		/// Both this and ConnectionClose return a new D2XXConnection over the same port object,
		/// which stays open.
		/// </summary>
		public LLII_Core.IConnection Connection() {
			return new D2XXConnection(_Port);
		}

		public LLII_Core.IConnection ConnectionClose() {
			return new D2XXConnection(_Port);
		}

		public void Close() {
			_Port.Close();
		}

		private D2XXPort _Port;

		private StringBuilder _Logger;

		private string _Sent;
		private string _Responce;

		private int _baud;

		private const string _Prefix = "   ";
	}
}
