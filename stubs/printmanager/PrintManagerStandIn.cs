// Stands in for the remote print manager server (RemoteServerName:RemotePortNo). The service
// object only connects to it to learn that it is there, so this listens on 127.0.0.1, accepts
// each connection, counts it and closes it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.PrintManager
{
    public class PrintManagerStandIn
    {
        TcpListener listener;
        int connections;

        /// <summary>Port 0 takes a free port; Port holds the one in use after Start.</summary>
        public int Port { get; private set; }

        /// <summary>The connections accepted so far.</summary>
        public int Connections => Volatile.Read(ref connections);

        public PrintManagerStandIn(int port)
        {
            Port = port;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Interlocked.Increment(ref connections);
                    client.Close();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }
    }
}
