// Stand-in for the arena server, and the Eds3 library's local address look-up. Started with
// `dotnet run --project stubs -- PORT`; it listens on this machine's loopback address only.
// On connect it sends the room's seed (one per run) and the player id (1, 2, 3 ...), then sends
// every line a connection sends to every connection, the sender included.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace com.middlemind.Eds3 {
    public class Eds3Server {
        private TcpListener listener = null;
        private int seed = 0;
        private int nextPlayerId = 1;
        private List<StreamWriter> writers = new List<StreamWriter>();

        public Eds3Server(int port) {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.seed = new System.Random().Next(1, 100000);
        }

        public static void Main(string[] args) {
            Eds3Server server = new Eds3Server(args.Length > 0 ? int.Parse(args[0]) : 50006);
            server.Start();
            Console.WriteLine("Eds3Server: listening on 127.0.0.1:" + server.GetPort() + ", room seed " + server.seed);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// This machine's address as text; the loopback address when none can be found.
        /// </summary>
        public static string GetLocalIPAddressStat() {
            try {
                foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName())) {
                    if (address.AddressFamily == AddressFamily.InterNetwork) {
                        return address.ToString();
                    }
                }
            } catch (Exception) {
            }
            return "127.0.0.1";
        }

        public void Start() {
            this.listener.Start();
            Thread thread = new Thread(this.Accept);
            thread.IsBackground = true;
            thread.Start();
        }

        public int GetPort() {
            return ((IPEndPoint)this.listener.LocalEndpoint).Port;
        }

        public void Stop() {
            this.listener.Stop();
            lock (this.writers) {
                foreach (StreamWriter writer in this.writers) {
                    writer.BaseStream.Close();
                }
                this.writers.Clear();
            }
        }

        private void Accept() {
            try {
                while (true) {
                    TcpClient client = this.listener.AcceptTcpClient();
                    StreamWriter writer = new StreamWriter(client.GetStream());
                    lock (this.writers) {
                        writer.WriteLine(this.seed);
                        writer.WriteLine(this.nextPlayerId++);
                        writer.Flush();
                        this.writers.Add(writer);
                    }
                    Thread thread = new Thread(() => this.Relay(client, writer));
                    thread.IsBackground = true;
                    thread.Start();
                }
            } catch (Exception) {
                // The listener was stopped.
            }
        }

        private void Relay(TcpClient client, StreamWriter own) {
            try {
                StreamReader reader = new StreamReader(client.GetStream());
                string line = null;
                while ((line = reader.ReadLine()) != null) {
                    lock (this.writers) {
                        foreach (StreamWriter writer in this.writers.ToArray()) {
                            try {
                                writer.WriteLine(line);
                                writer.Flush();
                            } catch (Exception) {
                                this.writers.Remove(writer);
                            }
                        }
                    }
                }
            } catch (Exception) {
            }
            lock (this.writers) {
                this.writers.Remove(own);
            }
            client.Close();
        }
    }
}
