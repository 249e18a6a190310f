/*
 * Treats a serial port as a command-and-reply line channel: each command is written as ASCII
 * ending in a carriage return, and one reply line is read back. Connect opens the port with fixed
 * settings. Reconnect probes at 9600 baud before reopening at 38400, and Sync realigns replies by
 * echo. Every exchange, and Reconnect, runs under _Lock, and the send methods skip the device
 * while m_Reconnecting is set. SendLineGetLineCore turns each failure during the exchange into a
 * TimeoutException. Print and TimeoutClear report each exchange to listeners.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Globalization;
using Obvavia.LLII_Core.Util;
using Obvavia.Update.Util;
using Parity = System.IO.Ports.Parity;
using StopBits = System.IO.Ports.StopBits;

namespace Obvavia.LLII_Core
{
	public class DirectConnection : IConnection
	{
		/// <summary>
		/// Raised with the command and its reply joined by two tabs, or with the command alone when
		/// no reply came; the bool marks a volatile line.
		/// </summary>
		public event Action<string, bool> Print;
		/// <summary>
		/// Raised after each exchange that got a reply.
		/// </summary>
		public event Action TimeoutClear;

		private SerialPort m_Serial;
		/// <summary>
		/// Set from outside through SetReconnecting; while true, SendLine returns without sending
		/// and SendLineGetLineCore returns an empty string.
		/// </summary>
		public bool m_Reconnecting;
		/// <summary>
		/// True while Sync loops; SendLine throws TimeoutException instead of sending meanwhile.
		/// </summary>
		private bool m_Syncing;
		/// <summary>
		/// Taken by every exchange and by Reconnect, so a command and its reply stay paired to one
		/// caller at a time.
		/// </summary>
		private object _Lock = new object ( );

		/// <summary>
		/// Port name and baud from the constructor, used only by the parameterless Connect.
		/// </summary>
		private string tport;
		private int tbaud;

		public DirectConnection ()
		{
			m_Serial = null;
		}

		public DirectConnection (string port, int baud)
		{
			m_Serial = null;
			tport = port;
			tbaud = baud;
		}

		/// <summary>
		/// Needs a port created by a Connect call first; m_Serial is null until then.
		/// </summary>
		public virtual string Port
		{
			get { return m_Serial.PortName; }
		}

		/// <summary>
		/// Returns false without creating a port when the name is blank or the baud is zero;
		/// otherwise m_Serial is replaced even if opening then fails.
		/// </summary>
		public virtual bool Connect ()
		{
			if (!String.IsNullOrWhiteSpace (tport) && tbaud != 0)
			{
				// NewLine "\r" is the terminator BaseWriteLine appends and BaseReadLine waits for;
				// the 600 ms ReadTimeout limits each byte read.
				m_Serial = new SerialPort (tport)
				{
					BaudRate = tbaud,
					Parity = Parity.None,
					StopBits = StopBits.One,
					NewLine = "\r",
					ReadTimeout = 600,
					WriteTimeout = 250

				};
				try
				{
					m_Serial.Open ( );
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Same settings as Connect() but with the given port and baud, unchecked; an open failure
		/// returns false.
		/// </summary>
		public virtual bool Connect (string port, int baud)
		{
			m_Serial = new SerialPort (port)
			{
				BaudRate = baud,
				Parity = Parity.None,
				StopBits = StopBits.One,
				NewLine = "\r",
				ReadTimeout = 600,
				WriteTimeout = 250

			};
			try
			{
				m_Serial.Open ( );

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns false if the port name no longer appears among the system's ports, if the final
		/// handshake reply is unexpected, or on any exception.
		/// </summary>
		public virtual bool Reconnect ()
		{
			//Wait and lock code
			lock (_Lock)
			{
				try
				{
					if (!SerialPort.GetPortNames ( ).Contains (m_Serial.PortName))
					{
						Core.Log (m_Serial.PortName + ": Unplugged");

						return false;
					}
					if (m_Serial.IsOpen)
					{
						m_Serial.Close ( );
					}

					m_Serial.Dispose ( );
					//----------------------------------IF OLD FIRMWARE VERSION RESET BAUD TO 38400----------------//
					if (Connect (m_Serial.PortName, 9600))
					{
						try
						{
							if (m_Serial.IsOpen)
							{
								m_Serial.BaseWriteLine ("W8KE");
								// SerialPort.ReadLine also stops at NewLine and honours
								// ReadTimeout.
								string result = m_Serial.ReadLine ( );
								// The reply picks the baud command form; any other reply sends
								// nothing, and a failure here is swallowed, so the 38400 attempt
								// below still runs.
								if (result == "E,3" || result == "COMMAND NOT FOUND")
								{
									Core.Log (m_Serial.PortName + ": Preliminary reconnect (OLD)");
									m_Serial.BaseWriteLine ("BAUD 38");
								}
								else if (result == "E,1")
								{
									Core.Log (m_Serial.PortName + ": Preliminary reconnect (NEW)");
									m_Serial.BaseWriteLine ("BAUD 38400");
								}
							}
						}
						catch
						{
							;
						}
						finally
						{
							// Closed so the Connect call below can reopen the same port name.
							if (m_Serial.IsOpen)
								m_Serial.Close ( );
						}
					}

					if (Connect (m_Serial.PortName, 38400))
					{
						if (m_Serial.IsOpen)
						{
							try
							{
								// The first reply is read and discarded; only the reply to the
								// second command decides success.
								m_Serial.BaseWriteLine ("W8KE");
								m_Serial.BaseReadLine ( );
								m_Serial.BaseWriteLine ("OBVAVIA");
								string Response = m_Serial.BaseReadLine ( );
								// Any of these three replies counts as reconnected; any other
								// reply falls through to return false.
								if (Response == "Y519" || Response == "E,3" || Response == "COMMAND NOT FOUND")
								{
									Core.Log (m_Serial.PortName + ": Reconnected");
									return true;
								}
							}
							catch
							{
								return false;
							}
						}
					}
					return false;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Sends "&gt; SYNC" plus a rising counter until the device echoes "SYNC" with the same
		/// counter; "&gt; SYNC2" must be answered by "SYNC2". An 'E' reply ends the loop, as do any
		/// exception and Core.HasClosed.
		/// </summary>
		public virtual void Sync ()
		{
			if (Core.HasClosed)
				return;

			m_Syncing = true;
			for (int i = 0; m_Syncing; ++i)
			{
				if (Core.HasClosed)
					return;
				try
				{
					// Clearing both buffers drops stale replies, so the line read next answers
					// this attempt.
					m_Serial.DiscardInBuffer ( );
					m_Serial.DiscardOutBuffer ( );
					m_Serial.BaseWriteLine ("> SYNC" + i);
					string result = m_Serial.BaseReadLine ( );
					// An error reply ends the loop, but it is still printed, and the echo check
					// below logs "Sync failed".
					if (result [0] == 'E')
					{
						m_Syncing = false;
						Core.Log ("Unable to Sync. Continue Anyway");
					}
					if (Print != null)
						Print.Invoke ("> SYNC" + i + "\t\t" + result, false);

					if (result.Equals ("SYNC" + i))
					{
						m_Syncing = false;
						Core.Log ("Sync Successful");
					}
					else
					{
						Core.Log ("Sync failed");
					}
				}
				catch (System.ArgumentOutOfRangeException e)
				{
					Core.Log (e.ToString ( ));
					break;
				}
				catch (System.TimeoutException e)
				{
					Core.Log (e.ToString ( ));
					break;
				}
				catch (Exception e)
				{
					Core.Log (e.ToString ( ));
					break;
				}
			}
		}

		/// <summary>
		/// Reopens on the same port name at the given baud, replacing m_Serial.
		/// </summary>
		public virtual bool Baud (int baud)
		{
			lock (m_Serial)
			{
				if (m_Serial.IsOpen)
				{
					m_Serial.Close ( );
				}
				string port = m_Serial.PortName;

				if (Connect (port, baud))
				{
					return true;
				}
				return false;
			}
		}

		public Boolean Reconnecting ()
		{
			return m_Reconnecting;
		}

		public void SetReconnecting (bool value)
		{
			m_Reconnecting = value;
		}

		protected void AsPrint (string line, bool vol = false)
		{
			if (Print != null)
				Print.Invoke (line, vol);
		}

		protected void AsTimeoutClear ()
		{
			if (TimeoutClear != null)
				TimeoutClear.Invoke ( );
		}

		/// <summary>
		/// Reports the reply through Print and TimeoutClear but does not return it, and connects on
		/// first use. Timeouts and I/O errors are logged and answered with Sync instead of being
		/// thrown. A null line, a closed port and other errors become TimeoutException.
		/// </summary>
		public virtual void SendLine (string line)
		{
			if (m_Serial == null)
			{
				Connect ( );
			}
			if (m_Syncing)
			{
				throw new System.TimeoutException (Port + ": Syncing");
			}
			lock (_Lock)
			{
				try
				{
					if (m_Reconnecting)
					{
						return;
					}
					else
					{
						m_Serial.BaseWriteLine (line);

						string result = m_Serial.BaseReadLine ( );

						if (Print != null)
							Print.Invoke (line + "\t\t" + result, false);

						if (TimeoutClear != null)
							TimeoutClear.Invoke ( );
					}
				}
				catch (ArgumentNullException)
				{
					if (Print != null)
						Print.Invoke (line, false);
					Core.Log (Port + ": Trying to send null");
					throw new System.TimeoutException (Port + ": Trying to send null");
				}
				catch (InvalidOperationException)
				{
					if (Print != null)
						Print.Invoke (line, false);
					throw new System.TimeoutException (Port + ": Port not open");
				}
				catch (System.ArgumentOutOfRangeException e)
				{
					if (Print != null)
						Print.Invoke (line, false);
					Core.Log ("Timeout Exception: " + e.Message);
					Sync ( );
				}
				catch (System.TimeoutException e)
				{
					if (Print != null)
						Print.Invoke (line, false);
					Core.Log ("Timeout Exception: " + e.Message);
					Sync ( );
				}
				catch (IOException e)
				{
					// An IOException is not printed, and once Core.HasClosed is true it is
					// swallowed without logging or Sync.
					if (!Core.HasClosed)
					{
						Core.Log ("Send Line Exception");
						Core.Log ("Port: " + Port);
						Core.Log ("Line: " + line);
						Core.Log ("Type: " + e.GetType ( ).Name);
						Core.Log ("Message: " + e.Message);
						Sync ( );
					}
				}
				catch (Exception e)
				{
					if (Print != null)
						Print.Invoke (line, false);
					Core.Log ("Send Line Exception");
					Core.Log ("Port: " + Port);
					Core.Log ("Line: " + line);
					Core.Log ("Type: " + e.GetType ( ).Name);
					Core.Log ("Message: " + e.Message);
					Sync ( );
					throw new System.TimeoutException (Port + ": Other exception", e);
				}
			}
		}

		/// <summary>
		/// Appends each value after a tab using To_US_String, so two values give command, tab,
		/// first, tab, second; the reply is not returned.
		/// </summary>
		public void SendValuesUS (string command, params double[] args)
		{
			StringBuilder sb = new StringBuilder ( );
			sb.Append (command);
			for (int i = 0; i < args.Count ( ); ++i)
			{
				sb.Append ("\t");
				sb.Append (args [i].To_US_String ( ));
			}
			SendLine (sb.ToString ( ));
		}

		public virtual string SendLineGetLine (string line)
		{
			return this.SendLineGetLineCore (line, false, true);
		}

		public virtual Position SendLineGetPosition (string line)
		{
			// Split() with no arguments splits on whitespace. A reply with fewer than three fields
			// returns a new Position with its fields unset, and extra fields are ignored. "1.5 -2
			// 0.25" gives X 1.5, Y -2, Z 0.25.
			var responce = this.SendLineGetLine (line).Split ( );
			var pos = new Position ( );
			if (responce.Count ( ) >= 3)
			{
				pos.X = Convert.ToDouble (responce [0], CultureInfo.InvariantCulture);
				pos.Y = Convert.ToDouble (responce [1], CultureInfo.InvariantCulture);
				pos.Z = Convert.ToDouble (responce [2], CultureInfo.InvariantCulture);
			}
			return pos;
		}

		public virtual string SendLineGetLineNoPrint (string line)
		{
			return this.SendLineGetLineCore (line, false, false);
		}

		public virtual string SendLineGetLineVolitile (string line)
		{
			return this.SendLineGetLineCore (line, true, true);
		}

		/// <summary>
		/// Backs the SendLineGetLine variants. volitile is passed on to Print, and print only
		/// suppresses the Print event. Unread input is discarded first, so the line read belongs to
		/// this command; an IOException there is only logged, and a closed port throws.
		/// </summary>
		public string SendLineGetLineCore (string line, bool volitile, bool print)
		{
			if (m_Serial == null)
			{
				Connect ( );
			}
			lock (_Lock)
			{
				// An empty string here means the device was skipped during reconnecting, not that
				// it sent an empty reply.
				if (m_Reconnecting)
					return "";
				try
				{
					m_Serial.DiscardInBuffer ( );
				}
				catch (IOException)
				{
					Core.Log (Port + ": Unable to clear In Buffer");
					;
				}
				catch (InvalidOperationException)
				{
					throw new System.TimeoutException (Port + ": Unable to clear In Buffer port not open");
				}
				try
				{
					m_Serial.BaseWriteLine (line);

					var result = m_Serial.BaseReadLine ( );

					if (print && Print != null)
						Print.Invoke (line + "\t\t" + result, volitile);
					if (TimeoutClear != null)
						TimeoutClear.Invoke ( );

					return result;
				}
				catch (ArgumentOutOfRangeException)
				{
					if (print && Print != null)
						Print.Invoke (line, false);
					Core.Log (Port + ": Timeout");
					throw new System.TimeoutException (Port + ": Device timed out");
				}
				catch (TimeoutException)
				{
					if (print && Print != null)
						Print.Invoke (line, false);
					Core.Log (Port + ": Timeout");
					throw new System.TimeoutException (Port + ": Device timed out");
				}
				catch (ArgumentNullException)
				{
					if (print && Print != null)
						Print.Invoke (line, false);
					Core.Log (Port + ": Trying to send null");
					Sync ( );
					throw new System.TimeoutException (Port + ": Trying to send null");
				}
				catch (InvalidOperationException)
				{
					if (print && Print != null)
						Print.Invoke (line, false);
					Sync ( );
					throw new System.TimeoutException (Port + ": Port not open");
				}
				catch (Exception e)
				{
					if (print && Print != null)
						Print.Invoke (line, false);
					Core.Log (e.Message);
					Sync ( );
					throw new System.TimeoutException (Port + ": Other exception", e);
				}
			}
		}

		public double SendLineGetDouble (string line)
		{
			return Convert.ToDouble (SendLineGetLine (line), CultureInfo.InvariantCulture);
		}

		public int SendLineGetInt32 (string line)
		{
			return Convert.ToInt32 (SendLineGetLine (line), CultureInfo.InvariantCulture);
		}

		public uint SendLineGetUInt32 (string line)
		{
			return Convert.ToUInt32 (SendLineGetLine (line), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Any nonzero number is true; a non-numeric reply throws from the conversion.
		/// </summary>
		public bool SendLineGetBoolean (string line)
		{
			var result = SendLineGetDouble (line);
			if (result == 0.0)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Only the exact reply "A" counts as acknowledged.
		/// </summary>
		public Boolean SendLineGetAck (string line)
		{
			var result = SendLineGetLine (line);
			if (result == "A")
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reads a reply without writing; the lock keeps it from interleaving with a send.
		/// </summary>
		public string ReadLine ()
		{
			lock (_Lock)
			{
				return m_Serial.BaseReadLine ( );
			}
		}

		/// <summary>
		/// A bool reply is parsed as a UInt16 in the current culture, so "0" is false and "1" or
		/// "2" is true. Strings pass through, and other types are converted with en-US culture.
		/// </summary>
		public T SendLineGet<T> (string line) where T : IConvertible
		{
			var toret_type = typeof (T);
			if (toret_type.Equals (typeof (bool)))
			{
				var text = SendLineGetLine (line);
				var result = Convert.ToUInt16 (text);
				return (T)(object)(result != 0);
			}
			if (toret_type.Equals (typeof (string)))
			{
				var data = SendLineGetLine (line);
				return (T)(object)data;
			}
			return (T)Convert.ChangeType (SendLineGetLine (line), typeof (T), new CultureInfo ("en-US"));
		}

		public void Close ()
		{
			if (m_Serial != null)
				m_Serial.Close ( );
		}

		/// <summary>
		/// Closes under _Lock, so an exchange in progress finishes first.
		/// </summary>
		public void Dispose ()
		{
			lock (_Lock)
			{
				Close ( );
			}
		}

		/// <summary>
		/// Unlike the send methods, takes no lock.
		/// </summary>
		public void ClearBuffers ()
		{
			m_Serial.DiscardInBuffer ( );
			m_Serial.DiscardOutBuffer ( );
		}
	}
}
