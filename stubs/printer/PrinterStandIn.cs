// Stands in for the ZPL label and kiosk printer on the network. It listens on 127.0.0.1, appends
// every byte it receives to an output file, and answers the printer's queries from its own state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Printer
{
    public class PrinterStandIn
    {
        const string STX = "\u0002", ETX = "\u0003";
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        // The queries answered. One starting with "~" is answered as soon as it arrives and taken out
        // of the stream; one starting with "^" when the format (... ^XZ) holding it is complete. The
        // answer is built from the text the query came in: the query itself, or its whole format.
        readonly Dictionary<string, Func<string, string>> queries;

        readonly string outputFile, stateFile;
        readonly object gate = new object();
        readonly List<TcpClient> clients = new List<TcpClient>();
        HashSet<string> flags = new HashSet<string>();
        string stateText;
        TcpListener listener;
        bool running;
        int formatsReceived;

        /// <summary>Port 0 takes a free port; Port holds the one in use after Start.</summary>
        public int Port { get; private set; }

        public PrinterStandIn(int port, string outputFile, string stateFile)
        {
            Port = port;
            this.outputFile = outputFile;
            this.stateFile = stateFile;
            queries = new Dictionary<string, Func<string, string>>
            {
                { "~HS", HostStatus },
                { "~HQES", ErrorStatus },
                { "^HB", BarcodeBox.Answer },
            };
        }

        public void Start()
        {
            lock (gate)
            {
                running = true;
                ReadStateFile();
                if (!Has("offline"))
                    Listen();
            }
            if (stateFile != null)
                new Thread(WatchStateFile) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            lock (gate)
            {
                running = false;
                if (listener != null)
                    listener.Stop();
                foreach (TcpClient client in clients)
                    client.Close();
                clients.Clear();
            }
        }

        /// <summary>
        /// Sets the flags named in the text (words apart by spaces, commas or lines) and clears the
        /// rest: paperout headopen paused offline ribbonout labelwaiting bufferfull corruptram
        /// undertemp overtemp cutterfault nearend. Offline refuses connections and leaves open ones
        /// silent: what comes in is dropped and no query is answered.
        /// </summary>
        public void SetState(string text)
        {
            lock (gate)
            {
                bool wasOffline = Has("offline");
                flags = new HashSet<string>(text.ToLowerInvariant().Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                if (running && wasOffline && !Has("offline"))
                    Listen();
                if (running && !wasOffline && Has("offline"))
                    listener.Stop();
            }
        }

        bool Has(string flag)
        {
            lock (gate)
                return flags.Contains(flag);
        }

        void Listen()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, Port);
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            listener = l;
            new Thread(() => Accept(l)) { IsBackground = true }.Start();
        }

        void Accept(TcpListener l)
        {
            try
            {
                while (true)
                {
                    TcpClient client = l.AcceptTcpClient();
                    lock (gate)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped: offline or Stop.
            }
        }

        void Serve(TcpClient client)
        {
            string pending = "";
            byte[] buffer = new byte[4096];
            try
            {
                NetworkStream stream = client.GetStream();
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    string answer;
                    lock (gate)
                    {
                        if (Has("offline"))
                            continue;
                        using (FileStream output = new FileStream(outputFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                            output.Write(buffer, 0, read);
                        pending += Latin1.GetString(buffer, 0, read);
                        answer = Answer(ref pending);
                    }
                    byte[] reply = Latin1.GetBytes(answer);
                    stream.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception)
            {
                // The connection was closed by either side.
            }
            client.Close();
        }

        // Takes the queries and complete formats out of pending, in the order they came, and
        // returns the answers.
        string Answer(ref string pending)
        {
            StringBuilder answer = new StringBuilder();
            while (true)
            {
                int end = pending.IndexOf("^XZ", StringComparison.Ordinal);
                string query = null;
                int at = -1;
                foreach (string q in queries.Keys)
                {
                    int i = q.StartsWith("~") ? pending.IndexOf(q, StringComparison.Ordinal) : -1;
                    if (i >= 0 && (at < 0 || i < at))
                    {
                        at = i;
                        query = q;
                    }
                }
                if (query != null && (end < 0 || at < end))
                {
                    pending = pending.Remove(at, query.Length);
                    answer.Append(queries[query](query));
                    continue;
                }
                if (end < 0)
                    break;
                string format = pending.Substring(0, end + 3);
                pending = pending.Substring(end + 3);
                formatsReceived++;
                foreach (KeyValuePair<string, Func<string, string>> q in queries)
                    if (q.Key.StartsWith("^") && format.Contains(q.Key))
                        answer.Append(q.Value(format));
            }
            return answer.ToString();
        }

        string Flag(string flag)
        {
            return Has(flag) ? "1" : "0";
        }

        // ~HS: three strings, each STX ... ETX CR LF. Counted over the whole reply with its CR LF
        // kept, the flags stand at 5 paper out, 7 pause, 18 buffer full, 28 corrupt RAM, 30 under
        // temperature, 32 over temperature, 43 head up, 45 ribbon out and 53 label waiting; 14-16
        // hold the count of formats received.
        string HostStatus(string query)
        {
            return STX + "030," + Flag("paperout") + "," + Flag("paused") + ",1218," + (formatsReceived % 1000).ToString("000") + ","
                + Flag("bufferfull") + ",0,0,000," + Flag("corruptram") + "," + Flag("undertemp") + "," + Flag("overtemp") + ETX + "\r\n"
                + STX + "001,0," + Flag("headopen") + "," + Flag("ribbonout") + ",1,0,6," + Flag("labelwaiting") + ",00000000,0,000" + ETX + "\r\n"
                + STX + "1234,0" + ETX + "\r\n";
        }

        // ~HQES: the error and warning groups "v 00000000 hhhhhhhh", v 1 when any bit is set. Errors:
        // 1 paper out, 2 ribbon out, 4 head open, 8 cutter fault, 10 head over temperature, 10000
        // paused. Warnings: 8 paper near end.
        string ErrorStatus(string query)
        {
            int errors = Bit("paperout", 0x1) | Bit("ribbonout", 0x2) | Bit("headopen", 0x4) | Bit("cutterfault", 0x8)
                | Bit("overtemp", 0x10) | Bit("paused", 0x10000);
            int warnings = Bit("nearend", 0x8);
            return STX + "\r\n  PRINTER STATUS\r\n   ERRORS:         " + Group(errors) + "\r\n   WARNINGS:       " + Group(warnings)
                + "\r\n" + ETX + "\r\n";
        }

        int Bit(string flag, int bit)
        {
            return Has(flag) ? bit : 0;
        }

        static string Group(int bits)
        {
            return (bits != 0 ? "1" : "0") + " 00000000 " + bits.ToString("X8");
        }

        void ReadStateFile()
        {
            if (stateFile == null || !File.Exists(stateFile))
                return;
            string text = File.ReadAllText(stateFile);
            if (text != stateText)
            {
                stateText = text;
                SetState(text);
            }
        }

        void WatchStateFile()
        {
            while (running)
            {
                Thread.Sleep(100);
                try
                {
                    lock (gate)
                        if (running)
                            ReadStateFile();
                }
                catch (IOException)
                {
                    // Being rewritten: read again next time.
                }
            }
        }
    }
}
