using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Obvavia.LLII_Server
{
    /// <summary>
    /// Text command server: listens on TCP, reads one command per line, answers it from
    /// <see cref="_Commands"/> with one line. Each client is served on its own thread.
    /// </summary>
    public class CommandServer
    {
        private readonly ServerOptions _Options;
        private readonly List<TcpClient> _Clients = new List<TcpClient>();
        private TcpListener _Listener;

        /// <summary>
        /// The top command table, set by the derived server.
        /// </summary>
        protected CommandTable _Commands;

        public CommandServer(ServerOptions options)
        {
            _Options = options;
        }

        /// <summary>
        /// Starts listening and accepting clients.
        /// </summary>
        public void Start()
        {
            _Listener = new TcpListener(_Options.Address, _Options.Port);
            _Listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "CommandServer" }.Start();
        }

        /// <summary>
        /// Stops listening and drops the clients.
        /// </summary>
        public void Stop()
        {
            _Listener?.Stop();
            lock (_Clients)
            {
                foreach (var client in _Clients)
                {
                    client.Close();
                }
                _Clients.Clear();
            }
        }

        private void Accept()
        {
            var listener = _Listener;
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (_Clients)
                    {
                        _Clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "CommandServer client" }.Start();
                }
            }
            catch (SocketException)
            {
                // listener stopped
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            // Numbers are answered as commands read them, with a decimal point, whatever the machine's culture
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream))
                using (var writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true })
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        writer.WriteLine(_Commands.ProcessCommand(new CommandData(line)));
                    }
                }
            }
            catch (IOException)
            {
                // client gone
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (_Clients)
                {
                    _Clients.Remove(client);
                }
                client.Close();
            }
        }
    }
}
