// The host's part: a console program that plays Unity's role for MainCntrl. It builds the scene and
// the prefabs, sets MainCntrl's fields as a scene would, calls Start, then runs frames of 1/60 s in
// real time on the typed commands, printing what the screen shows after each one.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using com.middlemind.Eds3;
using com.middlemind.Eds3.unity;
using UnityEditor;
using UnityEngine;
using UnityEngine.UI;

public class ExampleHost {
    public static float FRAME_SEC = 1.0f / 60.0f;
    public MainCntrl mainCntrl = null;
    private List<Canvas> canvases = new List<Canvas>();
    private HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

    /// <summary>
    /// Arguments: host and port of the arena server (127.0.0.1 and 50006 when none). Reads the
    /// commands from standard input; its end quits.
    /// </summary>
    public static void Main(string[] args) {
        ExampleHost host = new ExampleHost(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : 50006);
        Console.WriteLine(host.Screen());
        string line = null;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
            Console.WriteLine(host.Command(line));
        }
        Console.WriteLine(host.Command("quit"));
    }

    public ExampleHost(string host, int port) {
        // One scene a host: what an earlier one left in the engine's statics goes.
        GameObject.scene.Clear();
        EditorApplication.playModeStateChanged = null;
        EditorApplication.pauseStateChanged = null;
        Input.axes.Clear();

        // The prefabs, out of the scene.
        GameObject arena = new GameObject("Arena");
        arena.AddComponent<Destroyer>();
        GameObject spawnPoints = new GameObject("SpawnPoints");
        for (int i = 0; i < 4; i++) {
            Child(spawnPoints, "SpawnPoint" + i, new Vector3(-6.0f + 4.0f * i, 0.0f, 4.0f * (i % 2)));
        }
        GameObject player = new GameObject("Player");
        player.tag = "Marine";
        player.AddComponent<Rigidbody>();
        player.AddComponent<PlayerController>();
        Child(player, "BobbleMarine-Head", new Vector3(0.0f, 1.6f, 0.0f));
        Child(player, "BobbleMarine-Body", new Vector3(0.0f, 0.8f, 0.0f));
        Child(player, "CameraMount", new Vector3(0.0f, 2.0f, -4.0f));
        Child(player, "Gun", new Vector3(0.4f, 1.0f, 0.5f)).AddComponent<Gun>();
        GameObject projectile = new GameObject("Projectile");
        projectile.AddComponent<Rigidbody>();

        // The scene.
        GameObject main = Place("MainCntrl");
        this.mainCntrl = main.AddComponent<MainCntrl>();
        this.mainCntrl.gunShot = main.AddComponent<AudioSource>();
        this.mainCntrl.cameraMain = Place("Main Camera");
        this.mainCntrl.menuNewGame = this.Menu<MenuNewGame>("MenuNewGame");
        this.mainCntrl.menuGameOver = this.Menu<MenuGameOver>("MenuGameOver");
        this.mainCntrl.menuConnecting = this.Menu<MenuConnecting>("MenuConnecting");
        this.mainCntrl.menuNetworkError = this.Menu<MenuNetworkError>("MenuNetworkError");
        this.mainCntrl.menuHud = this.Menu<MenuHUD>("MenuHUD");
        GameObject hud = this.mainCntrl.menuHud.gameObject;
        this.mainCntrl.menuHudImage = hud.AddComponent<Image>();
        this.mainCntrl.menuHudScore = Child(hud, "Score", new Vector3()).AddComponent<Text>();
        this.mainCntrl.menuHudHealth = Child(hud, "Health", new Vector3()).AddComponent<Text>();
        this.mainCntrl.menuHudRoomId = Child(hud, "RoomId", new Vector3()).AddComponent<Text>();
        this.mainCntrl.menuHudPlayerId = Child(hud, "PlayerId", new Vector3()).AddComponent<Text>();

        // MainCntrl's fields, as the scene sets them.
        this.mainCntrl.host = host;
        this.mainCntrl.port = port;
        this.mainCntrl.debugOn = true;
        this.mainCntrl.menuCameraPosition = new Vector3(0.0f, 12.0f, -14.0f);
        this.mainCntrl.menuCameraRotation = new Vector3(40.0f, 0.0f, 0.0f);
        this.mainCntrl.arenaPrefab = arena;
        this.mainCntrl.spawnPointsPrefab = spawnPoints;
        this.mainCntrl.playerCharPrefab = player;
        this.mainCntrl.bulletPrefab = projectile;

        this.started.Add(this.mainCntrl);
        Call(this.mainCntrl, "Start");
    }

    /// <summary>
    /// Carries out one typed command and returns what the screen then shows.
    /// </summary>
    public string Command(string line) {
        string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0] : "";
        if (command == "frames") {
            this.Frames(int.Parse(words[1]));
        } else if (command == "key") {
            // Down in the next frame, up in the one after.
            Input.down.Add(words[1]);
            this.Frames(1);
            Input.down.Clear();
            Input.up.Add(words[1]);
            this.Frames(1);
            Input.up.Clear();
        } else if (command == "axis") {
            Input.axes[words[1]] = float.Parse(words[2], CultureInfo.InvariantCulture);
        } else if (command == "click") {
            foreach (Canvas canvas in this.canvases) {
                if (canvas.gameObject.activeSelf) {
                    Call(canvas.GetComponent<MonoBehaviour>(), "OnClick");
                    break;
                }
            }
        } else if (command == "touch") {
            GameObject a = this.FindByName(words[1]);
            GameObject b = this.FindByName(words[2]);
            if (a == null || b == null) {
                Console.WriteLine("touch: nothing named " + (a == null ? words[1] : words[2]));
            } else {
                this.Touch(a, b);
                this.Touch(b, a);
            }
        } else if (command == "pause") {
            bool paused = words[1] == "on";
            Call(this.mainCntrl, "OnApplicationPause", paused);
            if (EditorApplication.pauseStateChanged != null) {
                EditorApplication.pauseStateChanged(paused ? PauseState.Paused : PauseState.Unpaused);
            }
        } else if (command == "quit") {
            // Leaving play mode: the editor's hook, the quit message, then edit mode.
            if (EditorApplication.playModeStateChanged != null) {
                EditorApplication.playModeStateChanged(PlayModeStateChange.ExitingPlayMode);
            }
            Call(this.mainCntrl, "OnApplicationQuit");
            if (EditorApplication.playModeStateChanged != null) {
                EditorApplication.playModeStateChanged(PlayModeStateChange.EnteredEditMode);
            }
        } else if (command != "") {
            Console.WriteLine("unknown command: " + line);
        }
        return this.Screen();
    }

    /// <summary>
    /// The shown canvas; while the HUD shows, its texts and whether it flashes red; the local
    /// player's position.
    /// </summary>
    public string Screen() {
        string screen = "shown: none";
        foreach (Canvas canvas in this.canvases) {
            if (canvas.gameObject.activeSelf) {
                screen = "shown: " + canvas.name;
            }
        }
        if (this.mainCntrl.menuHud.gameObject.activeSelf) {
            screen += " | score " + this.mainCntrl.menuHudScore.text +
                " | health " + this.mainCntrl.menuHudHealth.text +
                " | room " + this.mainCntrl.menuHudRoomId.text +
                " | player " + this.mainCntrl.menuHudPlayerId.text +
                " | red " + (this.mainCntrl.menuHudImage.color.Equals(Color.red) ? "yes" : "no");
        }
        GameObjectWrapperUnity pc = this.mainCntrl.GetPCU();
        if (pc != null && pc.GetInstance() != null) {
            Vector3 p = pc.GetInstance().transform.position;
            screen += " | at " + string.Format(CultureInfo.InvariantCulture, "{0:0.00} {1:0.00} {2:0.00}", p.x, p.y, p.z);
        }
        return screen;
    }

    /// <summary>
    /// Runs n frames of 1/60 s at that pace in real time.
    /// </summary>
    public void Frames(int n) {
        Stopwatch watch = Stopwatch.StartNew();
        for (int i = 0; i < n; i++) {
            Time.deltaTime = FRAME_SEC;
            Time.time += FRAME_SEC;
            foreach (GameObject root in GameObject.scene.ToArray()) {
                // An object destroyed earlier in this frame is not updated.
                if (GameObject.scene.Contains(root)) {
                    this.Update(root);
                }
            }
            int wait = (int)((i + 1) * FRAME_SEC * 1000.0f - watch.ElapsedMilliseconds);
            if (wait > 0) {
                Thread.Sleep(wait);
            }
        }
    }

    private void Update(GameObject go) {
        if (go.activeSelf == false) {
            return;
        }
        foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>()) {
            if (this.started.Add(behaviour)) {
                Call(behaviour, "Start");
            }
            Call(behaviour, "Update");
        }
        for (int i = 0; i < go.transform.childCount; i++) {
            this.Update(go.transform.GetChild(i).gameObject);
        }
    }

    private void Touch(GameObject go, GameObject other) {
        foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>()) {
            Call(behaviour, "OnCollisionEnter", new Collision(other));
        }
    }

    /// <summary>
    /// The scene object registered in the manager's name table under a name that starts with the
    /// given one.
    /// </summary>
    private GameObject FindByName(string name) {
        GameObjectManager gom = this.mainCntrl.GetGOM();
        GameObjectWrapperUnity pc = this.mainCntrl.GetPCU();
        foreach (KeyValuePair<string, int> entry in gom.GetNameToGameObjectId()) {
            if (entry.Key.StartsWith(name) == false) {
                continue;
            }
            GameObjectWrapper gow = null;
            if (gom.GetGameObjects().TryGetValue(entry.Value, out gow) || gom.GetNetworkGameObjects().TryGetValue(entry.Value, out gow)) {
                return ((GameObjectWrapperUnity)gow).GetInstance();
            }
            if (pc != null && pc.GetId() == entry.Value) {
                return pc.GetInstance();
            }
        }
        return null;
    }

    private Canvas Menu<T>(string name) where T : MonoBehaviour, new() {
        GameObject go = Place(name);
        go.AddComponent<T>();
        Canvas canvas = go.AddComponent<Canvas>();
        this.canvases.Add(canvas);
        return canvas;
    }

    private static GameObject Place(string name) {
        GameObject go = new GameObject(name);
        GameObject.scene.Add(go);
        return go;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 position) {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>
    /// Calls a behaviour's message method by name, as Unity does; what it throws is logged and the
    /// frame goes on.
    /// </summary>
    private static void Call(object target, string method, params object[] args) {
        MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (m == null) {
            return;
        }
        try {
            m.Invoke(target, args);
        } catch (TargetInvocationException e) {
            Console.WriteLine("Exception in " + target.GetType().Name + "." + method + ": " + e.InnerException);
        }
    }
}
