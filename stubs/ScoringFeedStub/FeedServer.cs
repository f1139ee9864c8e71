// STAND-IN for the scoring app's in-venue TCP feed, which can't be had here. It is not the real
// scoring app: a small TCP server on 127.0.0.1 that reads the client's parameters line, sends a
// ping, then each line of its feed files whose type was asked for, then a ping every few seconds
// until the client leaves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ScoringFeedStub
{
    public class FeedServer
    {
        private readonly TcpListener listener;
        private readonly List<string> lines = new List<string>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        public int PauseMs = 300;
        public int PingMs = 3000;

        public FeedServer(int port, IEnumerable<string> feedFiles)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            foreach (string file in feedFiles)
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    if (line.Trim() != "") { lines.Add(line.Trim()); }
                }
            }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 7677;
            List<string> files = new List<string>();
            for (int i = 1; i < args.Length; i++) { files.Add(args[i]); }
            if (files.Count == 0)
            {
                files.AddRange(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.jsonl"));
            }
            new FeedServer(port, files).Start();
            Console.WriteLine("Scoring app feed stand-in listening on 127.0.0.1:" + port + " with " + string.Join(", ", files));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Thread t = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    lock (clients) { clients.Add(client); }
                    Thread c = new Thread(() => Serve(client));
                    c.IsBackground = true;
                    c.Start();
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>Stops listening and drops every client, as a scoring app that quits.</summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient c in clients) { c.Close(); }
                clients.Clear();
            }
        }

        /// <summary>"ev" in the parameters asks for messages of type "events".</summary>
        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream);
                StreamWriter writer = new StreamWriter(stream);
                writer.AutoFlush = true;
                JObject parameters = JObject.Parse(reader.ReadLine());
                List<string> types = new List<string>();
                foreach (string type in ((string)parameters["types"] ?? "").Split(','))
                {
                    types.Add(type.Trim() == "ev" ? "events" : type.Trim());
                }
                Console.WriteLine("Client asked for: " + string.Join(",", types));
                writer.WriteLine(Ping());
                foreach (string line in lines)
                {
                    if (types.Contains((string)JObject.Parse(line)["type"]))
                    {
                        Thread.Sleep(PauseMs);
                        writer.WriteLine(line);
                    }
                }
                while (client.Connected)
                {
                    Thread.Sleep(PingMs);
                    writer.WriteLine(Ping());
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Client left: " + e.Message);
            }
            finally
            {
                client.Close();
                lock (clients) { clients.Remove(client); }
            }
        }

        private static string Ping()
        {
            return "{\"type\":\"ping\",\"timestamp\":\"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\"}";
        }
    }
}
