/*
 * Defines a base for line-based links to a device: subclasses supply the port I/O, and this class
 * adds a locked request/reply exchange, typed parsing of replies, resynchronisation and
 * reconnection. Every send goes through SendLineGetLineCore. It clears pending input, writes one
 * line and reads one reply, then raises NewConnectionLine for display and TimeoutClear on success.
 * A failed exchange starts Sync, which calls back into SendLineGetLineCore; the _Syncing flag
 * stops that from recursing. Reconnect probes the device at 9600 baud, asks it to change speed,
 * then checks for a known reply at 38400.
 */
using System;
using Obvavia.LLII_Core.Util;
using FTD2XX_NET;

namespace Obvavia.LLII_Core
{
    public abstract class Connection
    {
        public abstract string Port { get; }

        public abstract bool Baud(int baud);

        public abstract void WriteLine(string line);

        public abstract string ReadLine();

        public abstract void ResetConnection();

        public abstract void Close();

        public abstract void ClearInBuffer();

        public abstract void ClearOutBuffer();       

        protected bool _Reconnecting;

        protected bool _Syncing;

        /// <summary>
        /// Serialises exchanges so two callers' write/read pairs never interleave. C# locks are
        /// reentrant, so Sync can run inside the catch below on the same thread.
        /// </summary>
        private object _Lock;

        public Connection()
        {
            _Syncing = false;
            _Lock = new object();
        }

        public event EventHandler<ConnectionLineEventArgs> NewConnectionLine;

        public event EventHandler<EventArgs> TimeoutClear;

        protected void OnNewConnectionLine(string line, bool vTile)
        {
            if (NewConnectionLine != null)
                NewConnectionLine(this, new ConnectionLineEventArgs(line, vTile));
        }

        protected string SendLineGetLineCore(string line, bool volitile, bool print)
        {
            lock (_Lock)
            {
                // While the reconnect flag is set, no I/O happens and callers get an empty string,
                // which typed callers then try to parse.
                if (_Reconnecting) return "";
                // Drops stale input so the next read returns the reply to this line, not leftover
                // bytes.
                ClearInBuffer();
                try
                {
                    WriteLine(line);
                    string reply = ReadLine();
                    // The printed form is the command and reply joined by two tabs.
                    if (print) OnNewConnectionLine(line + "\t\t" + reply, volitile);
                    if (TimeoutClear != null) TimeoutClear(this, new EventArgs());
                    return reply;
                }
                catch
                {
                    // On failure the command is reported alone, a resync runs unless one is
                    // already running, and the original exception still reaches the caller.
                    OnNewConnectionLine(line, false);
                    if (!_Syncing) Sync();
                    throw;
                }
            }
        }

        public void SendLine(string line)
        {
            SendLineGetLineCore(line, false, true);
        }

        public string SendLineGetLine(string line)
        {
            return SendLineGetLineCore(line, false, true);
        }

        public string SendLineGetLineNoPrint(string line)
        {
            return SendLineGetLineCore(line, false, false);
        }

        public string SendLineGetLineVolitile(string line)
        {
            return SendLineGetLineCore(line, true, true);
        }

        public bool SendLineGetAck(string line)
        {
            string reply = SendLineGetLine(line);
            // Only an exact "A" counts as acknowledged; any other reply, including an empty one,
            // gives false.
            if (reply == "A") return true;
            return false;
        }

        public T SendLineGet<T>(string line, bool vTile = false)
        {
            return TypeConvert.FromStringTo<T>(SendLineGetLineCore(line, vTile, true));
        }

        public Position SendLineGetPosition(string line)
        {
            return SendLineGet<Position>(line);
        }

        public double SendLineGetDouble(string line)
        {
            return SendLineGet<double>(line);
        }

        public int SendLineGetInt32(string line)
        {
            return SendLineGet<int>(line);
        }

        public UInt32 SendLineGetUInt32(string line)
        {
            return SendLineGet<UInt32>(line);
        }

        public bool SendLineGetBoolean(string line)
        {
            return SendLineGet<bool>(line);
        }

        /// <summary>
        /// Repeats reset-and-probe with a rising counter until the reply starts with 'E', echoes
        /// the expected token, or an exception occurs. For example, the third try sends "&gt;
        /// SYNC2" and succeeds on the reply "SYNC2".
        /// </summary>
        public void Sync()
        {
            _Syncing = true;
            int count = 0;
            while (_Syncing)
            {
                try
                {
                    ResetConnection();
                    string resp;
                    // A failure here is not resynced again because _Syncing is true. It is
                    // rethrown and caught below, which ends the loop. An empty reply makes resp[0]
                    // throw, which also ends it.
                    resp = SendLineGetLineCore("> " + "SYNC" + count.ToString(), true, true);
                    if (resp[0] == 'E')
                    {
                        _Syncing = false;
                        Core.Log("Unable to Sync. Continue Anyway");
                    }
                    else
                    {
                        if (resp.Equals("SYNC" + count.ToString()))
                        {
                            _Syncing = false;
                            Core.Log("Sync Successful");
                        }
                        else Core.Log("Sync failed");
                    }
                }
                catch { _Syncing = false; }
                finally { count++; }
            }
        }

        public bool Reconnecting()
        {
            return _Reconnecting;
        }

        public void SetReconnecting(bool value)
        {
            _Reconnecting = value;
        }

        public bool Reconnect()
        {
            Core.Log(this.Port + ": Trying to reconnect");
            try
            {
                try
                {
                    // Errors in the 9600 stage are logged and swallowed, so the 38400 check always
                    // runs. If _Reconnecting is set, every exchange returns "" and the method
                    // returns false.
                    ClearBuffers();
                    Baud(9600);
                    // The reply to the first probe is discarded; only the second reply decides
                    // which baud command to send.
                    SendLineGetLineCore("W8KE", false, false); //Sometimes we have to send some stuff
                    string test = SendLineGetLineCore("W8KE", false, false);
                    if (test == "E,3" || test == "COMMAND NOT FOUND")
                    {
                        Core.Log(this.Port + ": Preliminary reconnect (OLD)");
                        SendLineGetLineCore("BAUD 38", false, false);
                    }
                    else if (test == "E,1")
                    {
                        Core.Log(this.Port + ": Preliminary reconnect (NEW)");
                        SendLineGetLineCore("BAUD 38400", false, false);                        
                    }
                }
                catch { Core.Log(this.Port + ": Failed to connect (9600)"); }
                try
                {
                    Baud(38400);
                    SendLineGetLineCore("W8KE", false, false); //Sometimes we have to send some stuff
                    string test = SendLineGetLineCore("OBVAVIA", false, false);
                    // True only for these three replies; any other reply, or an exception, falls
                    // through to false.
                    if (test == "Y519" || test == "E,3" || test == "COMMAND NOT FOUND")
                    {
                        Core.Log(this.Port + ": Reconnected");
                        return true;
                    }
                }
                catch { Core.Log(this.Port + ": Failed to connect (38400)"); }
                return false;
            }
            catch
            {
                Core.Log(this.Port + ": Failed to connect");
                return false;
            }
        }

        public void ClearBuffers()
        {
            ClearInBuffer();
            ClearOutBuffer();
        }
    }
}
