using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;

using Obvavia.LLII_Core.Util;
using Obvavia.Update.Util;

namespace Obvavia.LLII_Core
{
	/// <summary>
	/// Drives the connection via D2XXPort
	/// </summary>
	public class D2XXConnection : IConnection, IDisposable
	{
		#region Private Members

		private D2XXPort _port;
        private object _lock;
		private bool m_Syncing;
		private bool m_Reconnecting;

		#endregion

		#region Events

		/// <summary>
		/// Called when an attempt is made to write a line, or if line if erased by this device. 
		///  The first parameter is the line written, and the second is if the line is volitile
		/// </summary>
		public event Action<string, bool> Print;

		/// <summary>
		/// Clears the timeout counter for a successful operation
		/// </summary>
		public event Action TimeoutClear;
		
		#endregion

		#region Public Members

        /// <summary>
        /// Gets the port description
        /// </summary>
        public string Port
        {
            get
            {
                return _port.PortName;
            }
        }

        /// <summary>
        /// Creates a new D2XXConnection
        /// </summary>
        /// <param name="port"> D2XXPort to drive the connection from</param>
		public D2XXConnection(D2XXPort port)
		{
			_port = port;

			_port.ReadTimeout = 500;
			_port.WriteTimeout = 500;

            _lock = new object();
            DontDispose = false;
            m_Syncing = false;
            m_Reconnecting = false;

            // Check if port is open
            if (!_port.IsOpen())
            {
                throw new ArgumentException("Port is not open");
            }

            // Set the latency to 2ms
            if (_port.Latency != 2)
            {
                _port.Latency = 2;
            }
		}

		/// <summary>
		/// Gets the description of the device
		/// </summary>
		/// <returns>Description of device</returns>
		public string Description()
		{
			return _port.Description;
		}

		/// <summary>
		/// Sets the baud rate of the device's connection
		/// </summary>
		/// <param name="baud">Baud rate</param>
		/// <returns>True on success, false otherwise</returns>
		public bool Baud(int baud)
		{
			lock (_lock)
			{
				_port.BaudRate = (uint)baud;
				return true;
			}			
		}

		/// <summary>
		/// Sends a line of text to the device's communication port; ignores the response
		/// </summary>
		/// <param name="line">Line of text to send</param>
		public void SendLine(string line)
		{
			if (m_Syncing)
			{
                throw new TimeoutException(this.Port + ": Syncing");
			}

            lock (_lock)
            {
                try
                {
                	if (m_Reconnecting) 
					{
						return;					
					}		
					
					
					string responce = _port.WriteReadLine(line);

                    if (this.Print != null)
                    {
                        this.Print(line + "\t\t" + responce, false);
                    }

                    if (this.TimeoutClear != null)
                    {
                        this.TimeoutClear();
                    }
                }
                catch (TimeoutException tex)
                {
                    if (this.Print != null)
                    {
                        this.Print(line, false);
                    }

                    Core.Log("Timeout Exception: " + tex.Message); 
                }
                catch (IOException)
                {
                    throw new TimeoutException(this.Port + ": Port is not open");
                }
                catch (Exception ex)
				{
					if (this.Print != null)
					{
						this.Print(line, false);
					}

                    Core.Log("Send Line Exception");
                    Core.Log("Port: " + this.Port);
                    Core.Log("Line: " + line);
                    Core.Log("Type: " + ex.GetType().Name);
                    Core.Log("Message: " + ex.Message);
				    
                    // Get a lock on the syncing flag
                    Sync();

                    throw new TimeoutException(this.Port + ": Other exception", ex);
                }
            }
        }

        /// <summary>
        /// Sends a cumulative string command, ignoring the responce. The values are written with US decimals
        /// </summary>
        /// <param name="command">Command to send</param>
        /// <param name="args">Arguments on the end of the command, separated by \t</param>
        public void SendValuesUS(string command, params double[] args)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(command);

            for (int i = 0; i < args.Count(); i++)
            {
                builder.Append("\t");
                builder.Append(args[i].To_US_String());
            }

            this.SendLine(builder.ToString());
        }

        /// <summary>
        /// Internal sendline/getline
        /// </summary>
        /// <param name="line">Line to send</param>
        /// <param name="volitile">Mark if the line could be erased on new line</param>
        /// <param name="print">Marks if we should print the request</param>
        /// <returns>Responce, TimeoutException if no responce</returns>
        public string SendLineGetLineCore(string line, bool volitile, bool print)
        {
            string responce = "";
            
            lock (_lock)
            {
                if (m_Reconnecting)
				{
					return "";
				}
             
                try
                {
                    responce = _port.WriteReadLine(line);
                    if (print && this.Print != null)
                    {
                        this.Print(line + "\t\t" + responce, volitile);
                    }

                    if (this.TimeoutClear != null)
                    {
                        this.TimeoutClear();
                    }
                }
                catch (TimeoutException)
                {
                    if (print && this.Print != null)
                    {
                        this.Print(line, false);
                    }

                    Core.Log(this.Port + ": Timeout");
                    throw new TimeoutException(this.Port + ": Device timed out");
                }
                catch (IOException)
                {
                    throw new TimeoutException(this.Port + ": Port is not open");
                }
                catch (Exception ex)
                {
                    if (print && this.Print != null)
                    {
                        this.Print(line, false);
                    }

                    Core.Log("Send Line Get Line Core Exception");
                    Core.Log("Port: " + this.Port);
                    Core.Log("Line: " + line);
                    Core.Log("Type: " + ex.GetType().Name);
                    Core.Log("Message: " + ex.Message);

                    // Get a lock on the syncing flag
                    Sync();

                    throw new TimeoutException(this.Port + ": Other exception", ex);
                }
            }
            
            return responce;
        }


        public virtual Position SendLineGetPosition(string line)
        {
            string[] parts = SendLineGetLine(line).Split();

            Position p =  new Position();
            
            if (parts.Count() >= 3)
            {
                p.X = Convert.ToDouble(parts[0], CultureInfo.InvariantCulture);
                p.Y = Convert.ToDouble(parts[1], CultureInfo.InvariantCulture);
                p.Z = Convert.ToDouble(parts[2], CultureInfo.InvariantCulture);
            }

            return p;
        }

		/// <summary>
		/// Sends a line to the device, returns a line back
		/// NOTE: Line is tagged as volitile
		/// </summary>
		/// <param name="line">Line of text to send</param>
		/// <returns>Line of text from device</returns>
        public string SendLineGetLineVolitile(string line)
        {
            return SendLineGetLineCore(line, true, true);
        }

		/// <summary>
		/// Sends a line to the device, returns the response
		/// </summary>
		/// <param name="line">Line of text to send</param>
		/// <returns>Line of text from device</returns>
		public string SendLineGetLine(string line)
		{
            return SendLineGetLineCore(line, false, true);
		}

		/// <summary>
		/// Sends a line to the device, returns a double
		/// </summary>
		/// <param name="line">Line of text to send</param>
		/// <returns>double representation of the response</returns>
		/// <seealso cref="SendLineGetLine(string)"/>
		public double SendLineGetDouble(string line)
		{
			return Convert.ToDouble(SendLineGetLine(line), CultureInfo.InvariantCulture);
		}
		
        public Int32 SendLineGetInt32(string line)
        {
            return Convert.ToInt32(SendLineGetLine(line), CultureInfo.InvariantCulture);
        }

        public UInt32 SendLineGetUInt32(string line)
        {
            return Convert.ToUInt32(SendLineGetLine(line), CultureInfo.InvariantCulture);
        }

		/// <summary>
		/// Sends a line to the device, returns a boolean
		/// </summary>
		/// <param name="line">Line of text to send</param>
		/// <returns>boolean of the response</returns>
		/// <seealso cref="SendLineGetLine(string)"/>
		public bool SendLineGetBoolean(string line)
		{
			if (this.SendLineGetDouble(line) == 0)
			{
				return false;
			}
			
            return true;
		}

		/// <summary>
		/// Send a line to the device, returns a boolean
		/// </summary>
		/// <param name="line">Line of text to send</param>
		/// <returns>boolean of the response</returns>
		/// <seealso cref="SendLineGetLine(string)"/>
		public bool SendLineGetAck(string line)
		{
			if (this.SendLineGetLine(line) == "A")
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Sends a line of text to the device without printing it
		/// </summary>
		/// <param name="line">Text to send</param>
		/// <returns>Repsonce from device</returns>
        /// <seealso cref="SendLineGetLine(string)"/>
		public string SendLineGetLineNoPrint(string line)
		{
            return SendLineGetLineCore(line, false, false);
		}

		/// <summary>
		/// Simply reads a response from the device. Useful in situations where
		///  no text need be sent (response was stimulated by an external, non-human
		///  event).
		/// </summary>
		/// <returns>The response from the device</returns>
		public string ReadLine()
		{
			return _port.ReadLine();
		}

        /// <summary>
        /// Sends a line of text to the device and returns a value as the specified type
        /// </summary>
        /// <typeparam name="T">Type to return</typeparam>
        /// <param name="line">Text to send to device</param>
        /// <returns>Text received from device as the specified type</returns>
        public T SendLineGet<T>(string line) where T : IConvertible
		{
            Type type = typeof(T);
			
			// Booleans are sent as numbers: 0 is false, all else is true
			if (type.Equals(typeof(bool)))
			{
				return (T)(object)(Convert.ToUInt16(SendLineGetLine(line)) != 0 ? true : false);
			}
			else if (type.Equals(typeof(string)))
			{
				return (T)(object)SendLineGetLine(line);
			}
			else
			{
				return (T)Convert.ChangeType(SendLineGetLine(line), typeof(T), new CultureInfo("en-US"));
			}
        }

        /// <summary>
        /// Determines if this connection is in the process of reconnecting
        /// </summary>
        /// <returns>True if reconnecting, false otherwise</returns>
        public bool Reconnecting()
        {
            return m_Reconnecting;
        }

        public void SetReconnecting(bool value)
        {
            m_Reconnecting = value;
        }

		/// <summary>
		/// attempts to restablish a connection with this device after it has been unplugged and then plugged back in.
		/// </summary>
		/// <returns></returns>
		public bool Reconnect()
		{
			try
			{
				// Attempt to Reconnect on old settings
				try
				{
					_port.DiscardBuffers();
					_port.ResetDevice();

					// Baud is reset to 9600 by resetting the device
					_port.BaudRate = 9600;

					// We try twice because for some reason, after a reset the first request fails
					_port.WriteReadLine("W8KE");
					string responce = _port.WriteReadLine("W8KE");

					// Newer devices respond with E,3
					// Older devices respond with command not found
					if (responce == "E,3" || responce == "COMMAND NOT FOUND")
					{
						Core.Log(_port.PortName + ": Preliminary reconnect (OLD)");
						_port.WriteReadLine("BAUD 38");
					}
					else if (responce == "E,1")
					{
                        Core.Log(_port.PortName + ": Preliminary reconnect (NEW)");
                        _port.WriteReadLine("BAUD 38400");
					}
				}
				catch 
				{ 
					// Failure to reconnect will lead to a hard reconnect
				}
				
				// Attempt to Reconnect
                try
                {
					_port.BaudRate = 38400;
					_port.WriteReadLine("W8KE");
					var responce = _port.WriteReadLine("OBVAVIA");
					
					// Old devices respond with Y519
					// New devices respond with E,3
					// Really old devices respond with COMMAND NOT FOUND
					if (responce == "Y519" || responce == "E,3" || responce == "COMMAND NOT FOUND")
                    {
                        Core.Log(_port.PortName + ": Reconnected");
                        // We are successfully reconnected
						return true;
                    }
                }
                catch
                {
	                // Failure to reconnect will lead to windows "rescanning for hardware changes"
                }

                return false;
			}
			catch
			{
				return false;
			}
        }

        public bool DontDispose
        {
            get;
            set;
        }

        /// <summary>
        /// Closes the connection, cleanly releases resources
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        public void Close()
        {
            if (!this.DontDispose)
            {
                _port.Close();
            }
        }

        /// <summary>
        /// Calling this method will lock the class so that no other calls can be made until a successful
        /// response occurs. Note you must still handle the exceptions as usual in all other methods
        /// </summary>
        public void Sync()
        {
            m_Syncing = true;

            // Some number that we inc every time, so we don't used an old request. 
            //  Will wrap around, so a bit of bad luck an old request could finsh between
            //  when we start syncing and it finishes.
            // We try to mitigate this risk by purging the buffers right before we send our sync request
            int i = 0;

            // While not synced...
            while (m_Syncing)
            {
                try
                {
                    if (Core.HasClosed)
                    {
                        break;
                    }

                    _port.DiscardBuffers();
                    
                    // Do sync
                    var responce = _port.WriteReadLine("> SYNC" + i);
                    if (this.Print != null)
                    {
                        this.Print("> SYNC" + i + "\t\t" + responce, false);
                    }

                    if (responce.Equals("SYNC" + i)) 
                    {
                        // Yay we are synced!
                        m_Syncing = false;
                        Core.Log("Sync Successful");
                    }
                    else
                    {
                        // NOTE: We just didn't get the correct response, we didn't time out.
                        Core.Log("Sync failed");
                    }
                }
                catch
                {
                    // No answer: stop syncing, the caller's timeout leads to a reconnect
                    m_Syncing = false;
                }
                finally
                {
                    i++;
                }
            }
        }

        public D2XXPort GetD2XXPort()
        {
            return _port;
        }

        public void ClearBuffers()
        {
            _port.DiscardBuffers();
        }
		#endregion
    }
}
