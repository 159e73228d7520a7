using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using com.middlemind.Eds3;
using com.middlemind.Eds3.unity;

/// <summary>
/// The example run as a user runs it, in a process of its own: a typed command in, the lines it
/// printed up to the screen line out.
/// </summary>
public class ExampleProcess : IDisposable {
    private Process process = null;

    public ExampleProcess(int port) {
        ProcessStartInfo info = new ProcessStartInfo("dotnet");
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        info.ArgumentList.Add("127.0.0.1");
        info.ArgumentList.Add("" + port);
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        this.process = Process.Start(info);
        this.Read();
    }

    public List<string> Command(string command) {
        this.process.StandardInput.WriteLine(command);
        return this.Read();
    }

    public string Screen(string command) {
        return this.Command(command).Last();
    }

    /// <summary>
    /// The names in the manager's report, which key R writes.
    /// </summary>
    public List<string> Names() {
        return this.Command("key R").Where(l => l.StartsWith("Name: ")).Select(l => l.Split(' ')[1]).ToList();
    }

    private List<string> Read() {
        List<string> lines = new List<string>();
        string line = null;
        do {
            line = this.process.StandardOutput.ReadLine();
            if (line == null) {
                throw new Exception("example ended: " + string.Join("\n", lines));
            }
            lines.Add(line);
        } while (line.StartsWith("shown: ") == false);
        return lines;
    }

    public void Dispose() {
        if (this.process.HasExited == false) {
            this.process.Kill();
        }
    }
}

/// <summary>
/// A plain connection to the server that reads the batches through the game's own serializer.
/// </summary>
public class Observer : IDisposable {
    public int seed = 0;
    private TcpClient tcp = null;
    private BlockingCollection<string> lines = new BlockingCollection<string>();

    public Observer(int port) {
        this.tcp = new TcpClient("127.0.0.1", port);
        StreamReader reader = new StreamReader(this.tcp.GetStream());
        this.seed = int.Parse(reader.ReadLine());
        reader.ReadLine();
        Thread thread = new Thread(() => {
            try {
                string line = null;
                while ((line = reader.ReadLine()) != null) {
                    this.lines.Add(line);
                }
            } catch (Exception) {
            }
        });
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// The entries of one player that arrive within the given time.
    /// </summary>
    public List<GameObjectWrapper> Read(int playerId, int ms) {
        List<GameObjectWrapper> read = new List<GameObjectWrapper>();
        Stopwatch watch = Stopwatch.StartNew();
        string line = null;
        while (this.lines.TryTake(out line, Math.Max(0, ms - (int)watch.ElapsedMilliseconds))) {
            read.AddRange(new HandleGameObjectWrapperSerializationUnity().Deserialize(line).Where(w => w.GetPlayerId() == playerId));
        }
        return read;
    }

    public void Dispose() {
        this.tcp.Close();
    }
}
