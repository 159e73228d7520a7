// Small replacement of the Eds3 networking library: the client. Lines of text over TCP: the room's
// seed, then the player id, then batches, one a line, serialized by the manager's handler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace com.middlemind.Eds3 {
    public class Eds3Client {
        public static bool MOCK_MODE_ON = false;
        public static bool TIMING_MS_ON = false;
        public static int TIMING_MS = 50;
        // The send tick while TIMING_MS_ON is off.
        private static int DEFAULT_TIMING_MS = 30;

        private string host = null;
        private int port = 0;
        private HandleDebugOut hdo = null;
        private HandleGameObjectManager hgom = null;
        private HandleEds3ClientComm hecc = null;
        private bool debugOn = false;
        private volatile bool paused = false;
        private volatile bool stopped = false;
        private TcpClient tcp = null;
        private StreamWriter writer = null;

        public Eds3Client(string host, int port) {
            this.host = host;
            this.port = port;
        }

        public void SetHandleDebugOut(HandleDebugOut h) {
            this.hdo = h;
        }

        public void SetHandleGameObjectManager(HandleGameObjectManager h) {
            this.hgom = h;
        }

        public void SetCommHandler(HandleEds3ClientComm h) {
            this.hecc = h;
        }

        public void SetDebugOn(bool b) {
            this.debugOn = b;
        }

        public void SetPaused(bool b) {
            this.paused = b;
        }

        /// <summary>
        /// Returns at once; the connection is made on a thread of its own.
        /// </summary>
        public void Start() {
            Thread thread = new Thread(this.Receive);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop() {
            this.stopped = true;
            lock (this) {
                if (this.tcp != null) {
                    this.tcp.Close();
                }
            }
        }

        /// <summary>
        /// Sends a last batch in which the player character is DELETED, so the other players
        /// remove it, then closes.
        /// </summary>
        public void SafeStop() {
            if (this.stopped) {
                return;
            }
            this.stopped = true;
            this.Send(true);
            this.Stop();
        }

        private void Receive() {
            StreamReader reader = null;
            try {
                TcpClient connecting = new TcpClient();
                connecting.Connect(this.host, this.port);
                lock (this) {
                    this.tcp = connecting;
                    if (this.stopped) {
                        connecting.Close();
                        return;
                    }
                    reader = new StreamReader(connecting.GetStream());
                    this.writer = new StreamWriter(connecting.GetStream());
                }
            } catch (Exception e) {
                this.Debug("Eds3Client: could not connect to " + this.host + ":" + this.port + ": " + e.Message);
                return;
            }
            Thread sender = new Thread(this.SendLoop);
            sender.IsBackground = true;
            sender.Start();
            try {
                int lineCount = 0;
                string line = null;
                while (this.stopped == false && (line = reader.ReadLine()) != null) {
                    lineCount++;
                    if (this.debugOn) {
                        this.Debug("Eds3Client: received: " + line);
                    }
                    if (lineCount == 1) {
                        this.hecc.HandleSeed(int.Parse(line));
                    } else if (lineCount == 2) {
                        this.hecc.HandlePlayerId(int.Parse(line));
                    } else {
                        GameObjectManager gom = this.hgom.GetGameObjectManager();
                        List<GameObjectWrapper> ws = gom.GetSerializationHandler().Deserialize(line);
                        lock (gom.GetInNetworkGameObjects().Values) {
                            foreach (GameObjectWrapper w in ws) {
                                gom.GetInNetworkGameObjects()[w.GetId()] = w;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                if (this.stopped == false) {
                    this.Debug("Eds3Client: connection lost: " + e.Message);
                }
            }
        }

        private void SendLoop() {
            while (this.stopped == false) {
                if (this.paused == false) {
                    this.Send(false);
                }
                Thread.Sleep(TIMING_MS_ON ? TIMING_MS : DEFAULT_TIMING_MS);
            }
        }

        private void Send(bool last) {
            try {
                GameObjectManager gom = this.hgom.GetGameObjectManager();
                List<GameObjectWrapper> batch = new List<GameObjectWrapper>();
                GameObjectWrapper pc = gom.GetPlayerChar();
                if (pc != null) {
                    if (last) {
                        pc = new GameObjectWrapperDefault(pc);
                        pc.SetMode(GameObjectWrapperDefault.Mode2Int(GameObjectWrapperDefault.GameObjectWrapperMode.ENUM_DELETED));
                    }
                    batch.Add(pc);
                }
                batch.AddRange(this.TakeNetworkObjects(gom));
                string line = gom.GetSerializationHandler().Serialize(batch);
                lock (this) {
                    // Nothing may follow the last batch.
                    if (this.writer == null || (this.stopped && last == false)) {
                        return;
                    }
                    this.writer.WriteLine(line);
                    this.writer.Flush();
                }
                if (this.debugOn) {
                    this.Debug("Eds3Client: sent: " + line);
                }
            } catch (Exception e) {
                if (this.stopped == false) {
                    this.Debug("Eds3Client: send failed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The main thread changes the table without a lock; a copy that meets such a change is
        /// taken again, and a slot emptied meanwhile is left out.
        /// </summary>
        private List<GameObjectWrapper> TakeNetworkObjects(GameObjectManager gom) {
            while (true) {
                try {
                    List<GameObjectWrapper> taken = new List<GameObjectWrapper>(gom.GetNetworkGameObjects().Values);
                    taken.RemoveAll(w => w == null);
                    return taken;
                } catch (Exception) {
                }
            }
        }

        private void Debug(string s) {
            if (this.hdo != null) {
                this.hdo.Write(s);
            }
        }
    }
}
