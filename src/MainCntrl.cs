using System;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.UI;
using com.middlemind.Eds3;
using com.middlemind.Eds3.unity;

/// <summary>
/// Scene controller for the arena client. All scene and state changes run on the main thread in
/// Update; the network client reaches this object only through AddMessage and through the shared
/// game object manager.
/// </summary>
public class MainCntrl : MonoBehaviour {
    //ARENA
    public string host = "203.0.113.10";
    public int port = 50006;
    public int dunGenSeed = -1;
    public int clientId = -1;
    public bool debugOn = false;
    public float floor = DEFAULT_FLOOR;

    //PLAYER
    public int playerId = -1;
    public string clientVersion = "[CLIENT]";
    public string serverVersion = "[SERVER]";

    public string spawnPointsLabel = "SpawnPoints";
    public GameObject spawnPointsPrefab = null;
    public GameObjectWrapperUnity spawnPointsGowu = null;

    public GameObject cameraMain = null;
    public GameObject cameraMount = null;
    public Transform cameraMountTransform = null;

    public string playerCharLabel = "Player";
    public GameObject playerCharPrefab = null;
    public GameObjectWrapperUnity playerCharGowu = null;
    public string playerCharHeadObjName = "BobbleMarine-Head";
    public string playerCharBodyObjName = "BobbleMarine-Body";
    public string playerCharCameraMountName = "CameraMount";
    public Gun playerCharGunScript = null;
    public string gunScriptName = "Gun";
    public PlayerController playerCharPlayerControllerScript = null;
    public string playerControllerScriptName = "PlayerController";

    public string bulletLabel = "Projectile";
    public GameObject bulletPrefab = null;
    public GameObjectWrapperUnity bulletGowu = null;

    public string arenaLabel = "Arena";
    public GameObject arenaPrefab = null;
    public GameObjectWrapperUnity arenaGowu = null;

    public bool isNetworkConnected = false;
    public bool clientDebugOn = false;
    public Vector3 menuCameraPosition;
    public Vector3 menuCameraRotation;
    public float velocityDown = 5.0f;
    public float velocityBoost = 50.0f;
    public float boostDuration = 0.4f;
    private SprenIncrement sprenGravity = null;
    private SprenIncrement sprenBoost = null;
    private SprenIncrement sprenRegen = null;
    /// <summary>
    /// Work handed in by other components is held here and replayed in arrival order at the start
    /// of each Update, so scene changes always happen on the main thread.
    /// </summary>
    private List<MethodMessageWrapper> messageQueue = null;
    // AddMessage runs on the network thread, so adding and taking the head share this lock.
    private object messageQueueLock = new object();
    private List<Hit> bulletHits = null;
    private HandleGameObjectManagerUnity hgomUnity = null;
    private HandleDebugOutUnity hdoUnity = null;
    private HandleGameObjectWrapperSerializationUnity hgosUnity = null;
    private HandleEds3ClientCommUnity heccUnity = null;
    private Eds3Client eds3client = null;
    /// <summary>
    /// Highest serialization timestamp seen across all processed inbound batches. It only ever
    /// grows.
    /// </summary>
    private long lastProcessedSerTimeStamp = 0;
    public bool running = true;
    public bool clientTimingMsOn = false;
    public int clientTimingMs = 50;
    public static float DEFAULT_Y = 0.1f;
    public static float DEFAULT_FLOOR = -0.9f;
    public static float DEFAULT_REGEN_RATE = 0.75f;
    public Canvas menuNewGame = null;
    public Canvas menuGameOver = null;
    public Canvas menuConnecting = null;
    public Canvas menuNetworkError = null;
    public Canvas menuHud = null;
    public Image menuHudImage = null;
    public Text menuHudScore = null;
    public Text menuHudHealth = null;
    public Text menuHudRoomId = null;  
    public Text menuHudPlayerId = null;
    public GameState gameStateCurrent = GameState.STATE_NONE;
    public GameState gameStatePrev = GameState.STATE_NONE;
    public bool pauseGameAction = false;
    private float gameStateCurrentTotalTime = 0.0f;

    private SprenIncrement sprenRedFlash = null;
    public bool isHit = false;
    public bool isDead = false;
    public long timeOfDeath = 0;

    /// <summary>
    /// These hold the tick index a timer had when it started. A change in the index means one tick
    /// has passed, and that ends the timer.
    /// </summary>
    private int prevIndexHit = 0;
    private int prevIndexRegen = 0;
    public AudioSource gunShot = null;
    public static int MAX_HEALTH = 100;

    public int health = MAX_HEALTH;
    public int score = 0;

    public int bulletsFired = 0;
    /// <summary>
    /// Ids of projectiles already fired locally on behalf of remote players. An id that arrives
    /// again is ignored, so each bullet is fired only once.
    /// </summary>
    public List<int> prevBullets;

    /// <summary>
    /// When set, shutdown calls Stop instead of SafeStop. Pressing E in game sets it.
    /// </summary>
    public bool ignoreSafeClose = false;
    /// <summary>
    /// The numeric order matters because MessageDrivenChangeState maps the integers 0 to 7 onto
    /// these members in declaration order.
    /// </summary>
    public enum GameState : int {
        STATE_MENU_NEW_GAME,
        STATE_DUN_GEN_SEED,
        STATE_SPAWN_ID,
        STATE_IN_GAME,
        STATE_MENU_GAME_OVER,
        STATE_NONE,
        STATE_LOADING,
        STATE_NETWORK_ERROR
    }

    /// <summary>
    /// These values are compared with the type ids that arrive on network wrappers, so they must
    /// match what the server sends.
    /// </summary>
    public enum GameObjectWrapperUnityTypeId : int {
        PLAYER_CHAR = 0,
        ENEMY_CHAR = 1,
        PROJECTILE = 2,
        LEVEL = 3,
        HIT = 4,
        DEAD = 5
    }

    /// <summary>
    /// Upper bound on the inbound wrappers taken in one frame. More than this would make the CopyTo
    /// in Update throw.
    /// </summary>
    public static int MAX_GOW_OBJECTS = 128;

    /// <summary>
    /// Wrapper mode codes as they arrive on inbound network objects. Update branches on these
    /// numbers.
    /// </summary>
    private const int MODE_STATIC = 0;
    private const int MODE_MOVABLE = 1;
    private const int MODE_NONE = 2;
    private const int MODE_HIT = 5;
    private const int MODE_DEAD = 6;
    private const int MODE_CREATE_IN_SCENE = 15;
    private const int MODE_DESTROYED = 16;
    private const int MODE_DELETED = 21;

    /// <summary>
    /// Builds the handlers and wrappers, links each menu back to this controller, then moves from
    /// LOADING to the new-game menu. If anything throws, the client is cleared and marked
    /// disconnected, and the state stays wherever it had reached.
    /// </summary>
    void Start() {
        try {
            Utils.wr("Start: MainCntrl: " + host + " FoundLocalIP: " + Eds3Server.GetLocalIPAddressStat());
            // LOADING hides every canvas, so no menu is visible while setup runs.
            this.ChangeState(GameState.STATE_LOADING);

            Eds3Client.MOCK_MODE_ON = false;
            Eds3Client.TIMING_MS_ON = this.clientTimingMsOn;
            Eds3Client.TIMING_MS = this.clientTimingMs;
            this.messageQueue = new List<MethodMessageWrapper>();
            this.bulletHits = new List<Hit>();
            this.prevBullets = new List<int>();
            this.hgomUnity = new HandleGameObjectManagerUnity(this);
            this.hdoUnity = new HandleDebugOutUnity();
            this.hgosUnity = new HandleGameObjectWrapperSerializationUnity();
            this.hgosUnity.SetMainCntrl(this);
            this.heccUnity = new HandleEds3ClientCommUnity(this);
            // The serialization handler must be set on the manager before any client is started,
            // because the client sends and receives through it.
            this.GetGOM().SetSerializationHandler(this.hgosUnity);

            this.arenaGowu = new GameObjectWrapperUnity(this.arenaPrefab, false);
            // Mode 3 has no named constant here. The arena and the spawn points both use it with
            // type LEVEL.
            this.arenaGowu.SetMode(3);
            this.arenaGowu.SetTypeId((int)GameObjectWrapperUnityTypeId.LEVEL);

            this.playerCharGowu = new GameObjectWrapperUnity(this.playerCharPrefab, true);
            this.playerCharGowu.SetMode(MODE_MOVABLE);
            this.playerCharGowu.SetTypeId((int)GameObjectWrapperUnityTypeId.PLAYER_CHAR);

            this.spawnPointsGowu = new GameObjectWrapperUnity(this.spawnPointsPrefab, false);
            this.spawnPointsGowu.SetMode(3);
            this.spawnPointsGowu.SetTypeId((int)GameObjectWrapperUnityTypeId.LEVEL);

            this.menuGameOver.gameObject.SetActive(false);
            this.menuGameOver.GetComponent<MenuGameOver>().SetMainCntrl(this);

            this.menuConnecting.gameObject.SetActive(false);
            this.menuConnecting.GetComponent<MenuConnecting>().SetMainCntrl(this);

            this.menuNetworkError.gameObject.SetActive(false);
            this.menuNetworkError.GetComponent<MenuNetworkError>().SetMainCntrl(this);

            this.menuNewGame.gameObject.SetActive(false);
            this.menuNewGame.GetComponent<MenuNewGame>().SetMainCntrl(this);

            this.menuHud.gameObject.SetActive(false);
            this.menuHud.GetComponent<MenuHUD>().SetMainCntrl(this);

            // The editor hooks make leaving play mode or pausing in the editor stop or pause the
            // network client the same way a player build does. A player build has no editor, so
            // they are compiled only inside it.
#if UNITY_EDITOR
            EditorApplication.playModeStateChanged += this.EditorApplication_PlayModeStateChanged;
            EditorApplication.pauseStateChanged += this.EditorApplication_PauseStateChanged;
#endif

            this.sprenGravity = new SprenIncrement();
            this.sprenBoost = new SprenIncrement();

            // The boost runs for at most this many seconds, and it ends sooner if the boost
            // velocity drains to zero first.
            this.sprenBoost.timeDurMax = this.boostDuration;

            this.sprenRedFlash = new SprenIncrement();
            // With one tick every 0.25 s, a hit flash lasts about a quarter of a second.
            this.sprenRedFlash.incEverySec = 0.25f;
            // Regen timer: the first value is taken as the tick interval in seconds, and incAmount
            // is the health added each cycle.
            this.sprenRegen = new SprenIncrement(0.333f, 1.0f);

            this.ChangeState(GameState.STATE_MENU_NEW_GAME);
            this.running = true;
        } catch (Exception e) {
            Utils.wr(e.Message);
            Utils.wr(e.StackTrace);
            this.eds3client = null;
            this.isNetworkConnected = false;
        }
    }

    /// <summary>
    /// Each frame: drain the queued messages, watch the connect timeout and death, then, only while
    /// in game, apply the inbound network batch, copy local transforms out, run gravity, boost,
    /// flash and regen, and refresh the HUD.
    /// </summary>
    void Update() {
        if (this.running == false) {
            return;
        }
        if (this.messageQueue != null) {
            // Always take the head of the list so order is kept. The head is removed before it is
            // handled, because a handler may swap messageQueue for a new list during ChangeState;
            // the loop then continues on the new list.
            while (this.messageQueue.Count > 0) {
                MethodMessageWrapper mmw = null;
                lock (this.messageQueueLock) {
                    mmw = this.messageQueue[0];
                    this.messageQueue.RemoveAt(0);
                }
                this.HandleMessage(mmw);
            }
        }

        this.gameStateCurrentTotalTime += Time.deltaTime;

        // Waiting for the seed for more than 10 s of game time counts as a failed connection.
        if (this.gameStateCurrent == GameState.STATE_DUN_GEN_SEED &&
            this.gameStateCurrentTotalTime > 10.0f) {
            this.ChangeState(GameState.STATE_NETWORK_ERROR);
            return;
        }

        // A game-over screen is shown only when the player is dead and the action is paused. Death
        // sets the pause flag in a later frame, so the screen appears one frame after death is
        // first seen.
        if (this.isDead == true &&
            this.pauseGameAction == true) {
            this.ChangeState(GameState.STATE_MENU_GAME_OVER);
            return;
        }

        if (this.gameStateCurrent != GameState.STATE_IN_GAME) {
            return;
        }

        // The client timing statics are copied again only when the on or off flag changes. A
        // change to the interval alone takes effect only together with a flag toggle.
        if (Eds3Client.TIMING_MS_ON != this.clientTimingMsOn) {
            Eds3Client.TIMING_MS_ON = this.clientTimingMsOn;
            Eds3Client.TIMING_MS = this.clientTimingMs;
        }
        Utils.LOGGING_ON = this.debugOn;

        GameObject go = null;
        GameObjectManager gom = null;
        GameObjectWrapper[] gows = null;
        GameObjectWrapperUnity gowu = null;
        GameObjectMarkerUnity gmu = null;
        
        Rigidbody rigidbody = null;
        Vector3 vec3 = new Vector3();
        string objectLabel = "";
        long tempTime = 0;

        gom = this.GetGOM();
        // Snapshot the inbound batch and clear it under a lock, so the network thread can fill the
        // next batch while this one is processed.
        lock (gom.GetInNetworkGameObjects().Values) {
            gows = new GameObjectWrapper[MAX_GOW_OBJECTS];
            gom.GetInNetworkGameObjects().Values.CopyTo(gows, 0);
            gom.GetInNetworkGameObjects().Clear();
        }

        // The snapshot array is filled from index 0, so the first null slot marks the end of the
        // batch.
        for (int i = 0; i < gows.Length; i++) {
            if (gows[i] == null) {
                break;
            }

            // The outer test lets through only entries with mode HIT or DEAD, or entries from
            // another player once the local id is known. Entries from the local player in any
            // other mode are skipped.
            if ( gows[i].GetMode() == MODE_DEAD ||
                    gows[i].GetMode() == MODE_HIT ||
                (gows[i].GetPlayerId() != this.playerId && this.playerId != -1)
                ) {
                // A movable object that is already known only gets its transform updated. An
                // unknown one is created according to its type.
                if (gows[i].GetMode() == MODE_MOVABLE) {
                    if (gom.GetGameObjects().ContainsKey(gows[i].GetId())) {
                        gowu = (GameObjectWrapperUnity)gom.GetGameObjects()[gows[i].GetId()];
                        if (gowu != null) {
                            gowu.SetX(gows[i].GetX());
                            gowu.SetY(gows[i].GetY());
                            gowu.SetZ(gows[i].GetZ());
                            gowu.SetRotX(gows[i].GetRotX());
                            gowu.SetRotY(gows[i].GetRotY());
                            gowu.SetRotZ(gows[i].GetRotZ());
                            gowu.SetRotW(gows[i].GetRotW());
                            go = gowu.GetInstance();
                            if (go != null) {
                                go.transform.position = new Vector3(gowu.GetX(), gowu.GetY(), gowu.GetZ());
                                go.transform.rotation = new Quaternion(gowu.GetRotX(), gowu.GetRotY(), gowu.GetRotZ(), gowu.GetRotW());
                                gowu.SetMode(gows[i].GetMode());
                                gowu.SetTypeId(gows[i].GetTypeId());
                            }
                        }
                    } else {
                        // First sighting of a remote player: build a local, non-network copy from
                        // the player prefab so it is drawn but never sent back to the server.
                        if (gows[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.PLAYER_CHAR) {
                            gowu = new GameObjectWrapperUnity(gows[i]);
                            
                            gowu.SetGO(this.playerCharPrefab);
                            gowu.SetMode(MODE_STATIC);
                            gowu.SetTypeId((int)GameObjectWrapperUnityTypeId.PLAYER_CHAR);
                            gowu.SetIsPlayerCharacter(false);
                            gowu.SetIsNetworkObject(false);
                            objectLabel = "Npc_" + this.playerCharLabel + "_" + gowu.GetPlayerId();
                            go = this.AddGameObjectToScene(gowu, false, objectLabel, false);
                            
                            go.transform.position = new Vector3(gowu.GetX(), gowu.GetY(), gowu.GetZ());
                            go.transform.rotation = new Quaternion(gowu.GetRotX(), gowu.GetRotY(), gowu.GetRotZ(), gowu.GetRotW());
                            gmu = go.AddComponent<GameObjectMarkerUnity>();
                            gmu.gowu = gowu;
                            gmu.objName = objectLabel;
                            rigidbody = go.GetComponent<Rigidbody>();
                            gowu.SetRigidbody(rigidbody);
                            gowu.SetInstance(go);
                        }
                        else if (gows[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.ENEMY_CHAR) {
                        }
                        else if (gows[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.PROJECTILE) {
                            // Iterate over a copy, so the manager's dictionary can change during
                            // the loop without breaking enumeration.
                            Dictionary<int, GameObjectWrapper> gameObjectsDict = new Dictionary<int, GameObjectWrapper>(gom.GetGameObjects());
                            Dictionary<int, GameObjectWrapper>.KeyCollection keys = gameObjectsDict.Keys;

                            if (this.prevBullets.Contains(gows[i].GetId())) {
                            }
                            else {
                                // The bullet is fired from the gun of the player object whose id
                                // matches. If no such player exists yet, the bullet is dropped and
                                // is not recorded as seen.
                                foreach (int key in keys) {
                                    GameObjectWrapperUnity gowuTemp = (GameObjectWrapperUnity)gameObjectsDict[key];
                                    if (gowuTemp.GetPlayerId() == gows[i].GetPlayerId() &&
                                        gowuTemp.GetTypeId() == (int)GameObjectWrapperUnityTypeId.PLAYER_CHAR) {
                                        this.prevBullets.Add(gows[i].GetId());
                                        
                                        Gun gun = gowuTemp.GetGun();
                                        // The gun is looked up once and cached on the wrapper.
                                        // Network mode is turned off so this shot is not sent to
                                        // the server again.
                                        if (gun == null) {
                                            GameObject player = gowuTemp.GetInstance();
                                            gun = player.GetComponentInChildren<Gun>();
                                            gun.bulletPrefab = this.bulletPrefab;
                                            gun.SetMainCntrl(this);
                                            gun.useNetworkMode = false;
                                            gun.isPlayerChar = false;
                                            gun.playerId = gows[i].GetPlayerId();
                                            gowuTemp.SetGun(gun);
                                        }
                                        if (gun != null) {
                                            gun.FireBullet(gows[i].GetId());
                                        }

                                        break;
                                    }

                                }
                            }
                        }
                    }
                }
                else if (gows[i].GetMode() == MODE_STATIC) {
                    if (gom.GetGameObjects().ContainsKey(gows[i].GetId())) {
                        gowu = (GameObjectWrapperUnity)gom.GetGameObjects()[gows[i].GetId()];
                        if (gowu != null) {
                            gowu.SetX(gows[i].GetX());
                            gowu.SetY(gows[i].GetY());
                            gowu.SetZ(gows[i].GetZ());
                            gowu.SetRotX(gows[i].GetRotX());
                            gowu.SetRotY(gows[i].GetRotY());
                            gowu.SetRotZ(gows[i].GetRotZ());
                            gowu.SetRotW(gows[i].GetRotW());
                            go = gowu.GetInstance();
                            if (go != null) {
                                go.transform.position = new Vector3(gowu.GetX(), gowu.GetY(), gowu.GetZ());
                                go.transform.rotation = new Quaternion(gowu.GetRotX(), gowu.GetRotY(), gowu.GetRotZ(), gowu.GetRotW());
                                gowu.SetMode(gows[i].GetMode());
                                gowu.SetTypeId(gows[i].GetTypeId());
                            }
                        }
                    } else {
                        if (gows[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.PLAYER_CHAR) {
                            gowu = new GameObjectWrapperUnity(gows[i]);
                            gowu.SetGO(this.playerCharPrefab);
                            gowu.SetMode(MODE_STATIC);
                            gowu.SetTypeId((int)GameObjectWrapperUnityTypeId.PLAYER_CHAR);
                            gowu.SetIsPlayerCharacter(false);
                            gowu.SetIsNetworkObject(false);
                            objectLabel = "Npc_" + this.playerCharLabel + "_" + gowu.GetPlayerId();
                            go = this.AddGameObjectToScene(gowu, false, objectLabel, false);
                            go.transform.position = new Vector3(gowu.GetX(), gowu.GetY(), gowu.GetZ());
                            go.transform.rotation = new Quaternion(gowu.GetRotX(), gowu.GetRotY(), gowu.GetRotZ(), gowu.GetRotW());
                            gmu = go.AddComponent<GameObjectMarkerUnity>();
                            gmu.gowu = gowu;
                            gmu.objName = objectLabel;
                            rigidbody = go.GetComponent<Rigidbody>();
                            gowu.SetRigidbody(rigidbody);
                            gowu.SetInstance(go);
                        }
                    }
                }
                else if (gows[i].GetMode() == MODE_NONE) {
                }
                else if (gows[i].GetMode() == MODE_DELETED) {
                    // A deleted entry removes the first local player object with the same player
                    // id, along with its name entry and its scene object.
                    Dictionary<int, GameObjectWrapper> gameObjectsDict = new Dictionary<int, GameObjectWrapper>(gom.GetGameObjects());
                    Dictionary<int, GameObjectWrapper>.KeyCollection keys = gameObjectsDict.Keys;
                    foreach (int key in keys) {
                        GameObjectWrapperUnity gowuTemp = (GameObjectWrapperUnity)gameObjectsDict[key];
                        if (gowuTemp.GetPlayerId() == gows[i].GetPlayerId() && gowuTemp.GetTypeId() == (int)GameObjectWrapperUnityTypeId.PLAYER_CHAR) {
                            GameObject goTemp = gowuTemp.GetInstance();
                            gameObjectsDict.Remove(key);
                            gom.GetGameObjects().Remove(key);
                            GameObjectMarkerUnity gmuTemp = goTemp.GetComponent<GameObjectMarkerUnity>();
                            if (gmuTemp != null) {
                                if (gmuTemp.gowu != null) {
                                    gom.GetNameToGameObjectId().Remove(gmuTemp.objName);
                                }
                            }                                
                            GameObject.Destroy(goTemp);
                            this.RemoveDestroyedObjectFromScene(goTemp);
                            break;
                        }
                    }
                }
                else if (gows[i].GetMode() == MODE_CREATE_IN_SCENE) {
                }
                else if (gows[i].GetMode() == MODE_DESTROYED) {
                }
                else if (gows[i].GetMode() == MODE_HIT) {
                    // For hit entries, the X field carries the id of the player who was shot, and
                    // the player id is the shooter.
                    Hit h = new Hit(gows[i].GetPlayerId(), (int)gows[i].GetX());
                    this.ReportHit(h);
                }
                else if (gows[i].GetMode() == MODE_DEAD) {

                    // The local player's own death stops processing of the rest of this batch. The
                    // next frame then switches to game over.
                    if (this.playerId == gows[i].GetPlayerId()) {
                        this.pauseGameAction = true;
                        return;
                    }
                    Dictionary<int, GameObjectWrapper> gameObjectsDict = new Dictionary<int, GameObjectWrapper>(this.GetGOM().GetGameObjects());
                    Dictionary<int, GameObjectWrapper>.KeyCollection keys = gameObjectsDict.Keys;
                    foreach (int key in keys) {
                        GameObjectWrapperUnity gowuTemp = (GameObjectWrapperUnity)gameObjectsDict[key];
                        // The test is on the incoming entry's type, not on the local object, so
                        // every object owned by that player is removed when the type is DEAD.
                        if (gowuTemp.GetPlayerId() == gows[i].GetPlayerId() && gows[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.DEAD) {
                            GameObject goTemp = gowuTemp.GetInstance();
                            GameObject.Destroy(goTemp);
                            this.RemoveDestroyedObjectFromScene(goTemp);
                        }
                    }
                    gameObjectsDict = new Dictionary<int, GameObjectWrapper>(this.GetGOM().GetNetworkGameObjects());
                    keys = gameObjectsDict.Keys;
                    foreach (int key in keys) {
                        GameObjectWrapperUnity gowuTemp = (GameObjectWrapperUnity)gameObjectsDict[key];
                        if (gowuTemp.GetPlayerId() == gows[i].GetPlayerId() && gows[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.DEAD) {
                            GameObject goTemp = gowuTemp.GetInstance();
                            GameObject.Destroy(goTemp);
                            this.RemoveDestroyedObjectFromScene(goTemp);
                        }
                    }

                }
                // Records the newest timestamp in the batch, counting only entries that passed the
                // filter above.
                if (gows[i].GetLastSerTimeStamp() > tempTime) {
                    tempTime = gows[i].GetLastSerTimeStamp();            
                }            
            }
        }
        if (tempTime > this.lastProcessedSerTimeStamp) {
            this.lastProcessedSerTimeStamp = tempTime;
        }
        // Copy the local player's transform into its wrapper so the next outbound send carries the
        // current pose.
        gowu = this.GetPCU();
        if (gowu != null) {
            go = gowu.GetInstance();
            if (go != null) {
                lock (go) {
                    gowu.SetX(go.transform.position.x);
                    gowu.SetY(go.transform.position.y);
                    gowu.SetZ(go.transform.position.z);
                    gowu.SetRotW(go.transform.rotation.w);
                    gowu.SetRotX(go.transform.rotation.x);
                    gowu.SetRotY(go.transform.rotation.y);
                    gowu.SetRotZ(go.transform.rotation.z);
                }
            }
        }
        foreach(GameObjectWrapper gow in gom.GetNetworkGameObjects().Values) {
            gowu = (GameObjectWrapperUnity)gow;
            if (gowu != null) {
                go = gowu.GetInstance();
                if (go != null) {
                    lock (go) {
                        gowu.SetX(go.transform.position.x);
                        gowu.SetY(go.transform.position.y);
                        gowu.SetZ(go.transform.position.z);
                        gowu.SetRotW(go.transform.rotation.w);
                        gowu.SetRotX(go.transform.rotation.x);
                        gowu.SetRotY(go.transform.rotation.y);
                        gowu.SetRotZ(go.transform.rotation.z);
                    }
                }
            }
        }

        if (this.playerCharGowu != null) {
            go = this.playerCharGowu.GetInstance();
            if (go != null) {
                // Gravity starts as soon as the player is above the floor, and restarting is
                // skipped while it is already running.
                if (go.transform.position.y > this.floor) {
                    if (this.sprenGravity.started == false) {
                        this.sprenGravity.StartTime(0.0f);
                    }
                }

                if (this.sprenGravity.started) {
                    this.sprenGravity.UpdateTime(Time.deltaTime);                    

                    vec3 = go.transform.position;
                    // Fall speed is the base speed plus the growing timer value. For example, 5 +
                    // 2 at 60 fps moves the player down about 0.117 per frame.
                    vec3.y -= (this.velocityDown + this.sprenGravity.GetVal()) * Time.deltaTime;
                    // Landing clamps the player to the floor and resets the fall acceleration.
                    if (vec3.y <= this.floor) {
                        vec3.y = this.floor;
                        this.sprenGravity.Stop();
                    }
                    go.transform.position = vec3;
                }

                // A new jump press is ignored while a boost is in progress.
                if (Input.GetKeyDown(KeyCode.J) || Input.GetButtonDown("Jump")) {
                    if (this.sprenBoost.started == false) {
                        this.sprenBoost.StartTime(0.0f);
                    }
                }

                if (this.sprenBoost.started) {
                    this.sprenBoost.UpdateTime(Time.deltaTime);
                    vec3 = go.transform.position;
                    // The climb speed falls as the timer value grows. When it reaches zero or
                    // below, the boost ends early. Gravity keeps acting during the boost, so the
                    // net climb is the boost minus the fall.
                    float velBoost = (this.velocityBoost - this.sprenBoost.GetVal());
                    if (velBoost <= 0) {
                        velBoost = 0;
                        this.sprenBoost.Stop();
                    }
                    vec3.y += velBoost * Time.deltaTime;
                    go.transform.position = vec3;
                }
            }
        }

        // The hit flag is cleared only when a flash starts, so a hit during a running flash is
        // kept and shown after the current flash ends.
        if (this.isHit) {
            if (this.sprenRedFlash.started == false) {
                this.sprenRedFlash.StartTime(0.0f);
                this.prevIndexHit = this.sprenRedFlash.index;
                this.isHit = false;
                this.menuHudImage.color = Color.red;
                this.menuHudImage.fillCenter = true;
            }
        }
        if (this.sprenRedFlash.started) {
            this.sprenRedFlash.UpdateTime(Time.deltaTime);
            if (this.prevIndexHit != this.sprenRedFlash.index) {
                this.prevIndexHit = this.sprenRedFlash.index;
                this.sprenRedFlash.Stop();
                this.menuHudImage.color = Color.white;
                this.menuHudImage.fillCenter = false;
            }
        }

        // Health is added once per regen cycle. The cycle ends on the next tick, and the check
        // repeats while health is below MAX_HEALTH. A large increment can carry health past
        // MAX_HEALTH.
        if (this.health < MAX_HEALTH) {
            if (this.sprenRegen.started == false) {
                this.sprenRegen.StartTime(0.0f);
                this.prevIndexRegen = this.sprenRegen.index;
                this.health += (int)(this.sprenRegen.incAmount);
            }
        }
        if (this.sprenRegen.started) {
            this.sprenRegen.UpdateTime(Time.deltaTime);
            if (this.prevIndexRegen != this.sprenRegen.index) {
                this.prevIndexRegen = this.sprenRegen.index;
                this.sprenRegen.Stop();
            }
        }

        // The score is zero-padded to four digits, so 7 becomes "0007". Scores of four or more
        // digits are shown as they are.
        string scoreEval = "" + this.score;
        int length = scoreEval.Length;
        if (length < 4) {
            for (int i = 0; i < (4 - length); i++) {
                scoreEval = "0" + scoreEval;
            }
        }

        this.menuHudScore.text = scoreEval;
        this.menuHudHealth.text = "" + this.health;
        this.menuHudRoomId.text = "" + this.dunGenSeed; 
        this.menuHudPlayerId.text = "" + this.playerId;

        
        if (Input.GetKeyUp(KeyCode.R)) {
            Utils.wr("GameObjectManager Report:");
            this.hgomUnity.Report();
        }
        if (Input.GetKeyUp(KeyCode.E)) {
            Utils.wr("IgnoreSafeClose: true");
            this.ignoreSafeClose = true;
        }

        // The pause is set here, after this frame's processing, so the game-over check at the top
        // of the next Update fires.
        if (this.isDead) {
            this.pauseGameAction = true;
        }
    }

    /// <summary>
    /// The local player can be both shooter and target of the same hit. Health is clamped at 0 and
    /// never goes negative.
    /// </summary>
    public void ReportHit(Hit h) {
        if (h.playerIdShooting == this.playerId) {
            this.score += Hit.ONE_HIT_VALUE;
        }
        if (h.playerIdShot == this.playerId) {
            if ((this.health - Hit.ONE_HIT_DAMAGE) < 0) {
                this.health = 0;
            }
            else {
                this.health -= Hit.ONE_HIT_DAMAGE;
            }
        }
    }

    void SetPauseGameAction(bool b) {
        this.pauseGameAction = b;
    }

    void PauseGameAction() {
        this.pauseGameAction = true;
    }

    void UnpauseGameAction() {
        this.pauseGameAction = false;
    }

    public List<Hit> GetBulletHits() {
        return this.bulletHits;
    }

    public void SetBulletHits(List<Hit> hits) {
        this.bulletHits = hits;
    }

    public void AppendBulletHit(Hit hit) {
        this.bulletHits.Add(hit);
    }

    public void ChangeStateMainMenu() {
        Utils.wr("ChangeStateMainMenu");
        this.ChangeState(GameState.STATE_MENU_NEW_GAME);        
    }

    public void ChangeStateGameOver() {
        Utils.wr("ChangeStateGameOver");
        this.ChangeState(GameState.STATE_MENU_GAME_OVER);
    }

    /// <summary>
    /// Setting the current state again does nothing. Each branch resets its own flags and shows
    /// exactly one canvas, or none. An unlisted value only resets the timer and records the
    /// previous state.
    /// </summary>
    public void ChangeState(GameState changeState) {
        Utils.wr("ChangeState: " + changeState);
        if (this.gameStateCurrent == changeState) {
            return;
        }
        this.CleanUpState(this.gameStateCurrent);

        //START TO CHANGE STATE
        this.gameStatePrev = this.gameStateCurrent;
        // The state timer is reset here; the connect timeout in Update is measured from this
        // point.
        this.gameStateCurrentTotalTime = 0.0f;

        //CHANGE STATE COMMANDS
        if (changeState == GameState.STATE_NONE) {
            this.gameStateCurrent = GameState.STATE_NONE;
        }else if (changeState == GameState.STATE_LOADING) {
            this.isNetworkConnected = false;
            this.pauseGameAction = true;
            this.isHit = false;
            this.isDead = false;
            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(false);
            this.menuHud.gameObject.SetActive(false);
            this.gameStateCurrent = GameState.STATE_LOADING;
        }else if (changeState == GameState.STATE_DUN_GEN_SEED) {
            // A new client is created every time this state is entered. Connecting is marked as
            // soon as Start returns, before any reply arrives.
            this.eds3client = new Eds3Client(this.host, this.port);
            this.eds3client.SetHandleDebugOut(this.hdoUnity);
            this.eds3client.SetHandleGameObjectManager(this.hgomUnity);
            this.eds3client.SetCommHandler(this.heccUnity);
            this.eds3client.SetDebugOn(this.clientDebugOn);
            this.eds3client.Start();
            this.isNetworkConnected = true;
            this.pauseGameAction = false;
            this.isHit = false;
            this.isDead = false;
            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(true);
            this.menuHud.gameObject.SetActive(false);
            this.gameStateCurrent = GameState.STATE_DUN_GEN_SEED;
        }else if (changeState == GameState.STATE_SPAWN_ID) {
            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(true);
            this.menuHud.gameObject.SetActive(false);
            this.gameStateCurrent = GameState.STATE_SPAWN_ID;
        } else if (changeState == GameState.STATE_NETWORK_ERROR) {
            if (this.eds3client != null) {
               // The error path uses Stop and not SafeStop, because the connection is assumed to
               // be dead already.
               this.eds3client.Stop();
                this.eds3client = null;
            }

            // Every reset path restarts with 75 health, which is MAX_HEALTH minus 25, so regen
            // tops up to full from there.
            this.health = MAX_HEALTH - 25;
            this.score = 0;
            this.isNetworkConnected = false;
            this.isHit = false;
            this.isDead = false;
            this.pauseGameAction = false;
            // New lists replace the old ones, so queued messages, hits and seen bullet ids from
            // the finished session are dropped.
            this.messageQueue = new List<MethodMessageWrapper>();
            this.bulletHits = new List<Hit>();
            this.prevBullets = new List<int>();
            this.sprenGravity.Stop();
            this.sprenBoost.Stop();
            this.sprenRedFlash.Stop();
            this.menuHudImage.color = Color.white;
            this.menuHudImage.fillCenter = false;
            this.sprenRegen.Stop();
            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(true);
            this.menuConnecting.gameObject.SetActive(false);
            this.menuHud.gameObject.SetActive(false);
            this.gameStateCurrent = GameState.STATE_NETWORK_ERROR;
        } else if (changeState == GameState.STATE_MENU_GAME_OVER) {
            if (this.eds3client != null) {
                this.eds3client.SafeStop();
                this.eds3client = null;
            }
            
            this.health = MAX_HEALTH - 25;
            this.score = 0;
            this.isNetworkConnected = false;
            this.isHit = false;
            this.isDead = false;
            this.pauseGameAction = false;
            this.messageQueue = new List<MethodMessageWrapper>();
            this.bulletHits = new List<Hit>();
            this.prevBullets = new List<int>();
            this.sprenGravity.Stop();
            this.sprenBoost.Stop();
            this.sprenRedFlash.Stop();
            this.menuHudImage.color = Color.white;
            this.menuHudImage.fillCenter = false;
            this.sprenRegen.Stop();
            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(true);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(false);
            this.menuHud.gameObject.SetActive(false);
            this.gameStateCurrent = GameState.STATE_MENU_GAME_OVER;
        } else if (changeState == GameState.STATE_MENU_NEW_GAME) {
            // Remote player copies are removed before the manager handler is replaced below. Once
            // that happens, the old manager can no longer remove their entries.
            GameObject[] playerChars = GameObject.FindGameObjectsWithTag("Marine");
            GameObjectMarkerUnity gmuTemp = null;
            GameObjectWrapperUnity gowuTemp = null;
            for (int i = 0; i < playerChars.Length; i++) {
                gmuTemp = playerChars[i].GetComponent<GameObjectMarkerUnity>();
                gowuTemp = gmuTemp.gowu;
                Utils.wr("PlayerId: " + gowuTemp.GetPlayerId() + " LocalPlayerId: " + this.playerId);
                if (gowuTemp.GetPlayerId() != this.playerId && gowuTemp.GetIsPlayerCharacter() == false) {
                    GameObject.Destroy(playerChars[i]);
                    this.RemoveDestroyedObjectFromScene(playerChars[i]);
                }
            }
            if (this.eds3client != null) {
                this.eds3client.SafeStop();
                this.eds3client = null;
            }
            this.health = MAX_HEALTH - 25;
            this.score = 0;
            this.isNetworkConnected = false;
            this.isHit = false;
            this.isDead = false;
            this.pauseGameAction = true;
            this.messageQueue = new List<MethodMessageWrapper>();
            this.bulletHits = new List<Hit>();
            this.prevBullets = new List<int>();
            // A new handler means a new, empty object manager for the next session.
            this.hgomUnity = new HandleGameObjectManagerUnity(this);
            this.GetGOM().SetSerializationHandler(this.hgosUnity);
            this.sprenGravity.Stop();
            this.sprenBoost.Stop();
            this.sprenRedFlash.Stop();
            this.menuHudImage.color = Color.white;
            this.menuHudImage.fillCenter = false;
            this.sprenRegen.Stop();
            this.menuNewGame.gameObject.SetActive(true);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(false);
            this.menuHud.gameObject.SetActive(false);
            // The arena and the spawn points are rebuilt, and the camera returns to its fixed menu
            // pose.
            this.AddArenaToScene();
            this.cameraMain.transform.position = this.menuCameraPosition;
            this.cameraMain.transform.rotation = Quaternion.Euler(this.menuCameraRotation);
            this.gameStateCurrent = GameState.STATE_MENU_NEW_GAME;
        } else if (changeState == GameState.STATE_IN_GAME) {
            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(false);
            this.menuHud.gameObject.SetActive(true);
            this.gameStateCurrent = GameState.STATE_IN_GAME;
        }
    }

    public void CleanUpState(GameState cleanState) {
        if (cleanState == GameState.STATE_NONE) {
            //NOTE: INTENTIONALLY LEFT BLANK
        }else if (cleanState == GameState.STATE_LOADING) {
            //NOTE: INTENTIONALLY LEFT BLANK
        }else if (cleanState == GameState.STATE_DUN_GEN_SEED) {
            //NOTE: INTENTIONALLY LEFT BLANK
        }else if (cleanState == GameState.STATE_SPAWN_ID) {
            //NOTE: INTENTIONALLY LEFT BLANK
        }else if (cleanState == GameState.STATE_MENU_GAME_OVER) {
            //NOTE: INTENTIONALLY LEFT BLANK
        }else if (cleanState == GameState.STATE_MENU_NEW_GAME) {
            //NOTE: INTENTIONALLY LEFT BLANK
        }else if (cleanState == GameState.STATE_IN_GAME) {
            //NOTE: INTENTIONALLY LEFT BLANK
        }
    }

    /// <summary>
    /// Null messages are dropped. A message is acted on in the next Update, not at once.
    /// </summary>
    public void AddMessage(MethodMessageWrapper mmw) {
        if (mmw == null) {
            return;
        }
        lock (this.messageQueueLock) {
            this.messageQueue.Add(mmw);
        }
    }

    void HandleMessage(MethodMessageWrapper mmw) {
        if (mmw == null) {
            return;
        }

        // Messages are dispatched by exact method name. A name that matches nothing is ignored.
        if (mmw.name == "AddArenaToScene") {
            this.AddArenaToScene();
        }
        else if (mmw.name == "AddPlayerCharToScene") {
            this.AddPlayerCharToScene();
        }
        else if (mmw.name == "AddBulletToScene") {
            this.AddBulletToScene(mmw.args);
        }
        else if (mmw.name == "AddBulletToSceneNetwork") {
            this.AddBulletToSceneNetwork(mmw.args);
        }
        else if (mmw.name == "ChangeState") {
            this.MessageDrivenChangeState(mmw.args);
        }
    }    

    /// <summary>
    /// args[0] must be a boxed int. The numbers 0 to 7 follow the declaration order of GameState,
    /// and any other value does nothing.
    /// </summary>
    void MessageDrivenChangeState(object[] args) {
        int tempChangeState = (int)args[0];
        if (tempChangeState == 0) {
            this.ChangeState(GameState.STATE_MENU_NEW_GAME);
        }else if (tempChangeState == 1) {
            this.ChangeState(GameState.STATE_DUN_GEN_SEED);
        }else if (tempChangeState == 2) {
            this.ChangeState(GameState.STATE_SPAWN_ID);
        }else if (tempChangeState == 3) {
            this.ChangeState(GameState.STATE_IN_GAME);
        }else if (tempChangeState == 4) {
            this.ChangeState(GameState.STATE_MENU_GAME_OVER);
        }else if (tempChangeState == 5) {
            this.ChangeState(GameState.STATE_NONE);
        }else if (tempChangeState == 6) {
            this.ChangeState(GameState.STATE_LOADING);
        } else if (tempChangeState == 7) {
            this.ChangeState(GameState.STATE_NETWORK_ERROR);
        }
    }

    /// <summary>
    /// Stops the Update loop first so no frame runs against a client that is shutting down.
    /// </summary>
    void OnApplicationQuit() {
        Utils.wr("OnApplicationQuit called after " + Time.time + " seconds");
        this.running = false;
        if (this.eds3client != null) {
            Utils.wr("Stopping...: " + this.ignoreSafeClose);
            if (this.ignoreSafeClose) {
                this.eds3client.Stop(); //NOTE: We ignore network state and just stop.
            }
            else {
                this.eds3client.SafeStop();
            }
        }
    }

    void OnApplicationPause(bool b) {
        Utils.wr("OnApplicationPause called after " + Time.time + " seconds, with val: " + b);
        if (this.eds3client != null) {
            this.eds3client.SetPaused(b);
        }
    }

#if UNITY_EDITOR
    /// <summary>
    /// The editor's events are static and outlive this object, so its handlers leave with it.
    /// </summary>
    void OnDestroy() {
        EditorApplication.playModeStateChanged -= this.EditorApplication_PlayModeStateChanged;
        EditorApplication.pauseStateChanged -= this.EditorApplication_PauseStateChanged;
    }

    private void EditorApplication_PauseStateChanged(PauseState obj) {
        if (this.eds3client != null) {
            if (obj == PauseState.Paused) {
                Utils.wr("EditorApplication_PauseStateChanged: true");
                this.eds3client.SetPaused(true);
            } else {
                Utils.wr("EditorApplication_PauseStateChanged: false");
                this.eds3client.SetPaused(false);
            }
        }
    }

    /// <summary>
    /// Both ways out of play mode stop the client. Calling SafeStop twice is avoided only because
    /// of the null check, and that check depends on the first path, since nothing here clears the
    /// field.
    /// </summary>
    private void EditorApplication_PlayModeStateChanged(PlayModeStateChange obj) {
        if (obj == PlayModeStateChange.ExitingPlayMode) {
            this.running = false;
            if (this.eds3client != null) {
                Utils.wr("Stopping...: " + this.ignoreSafeClose);
                if (this.ignoreSafeClose) {
                    this.eds3client.Stop(); //NOTE: We ignore network state and just stop.
                }
                else {
                    this.eds3client.SafeStop();
                }                
            }
        } else if (obj == PlayModeStateChange.EnteredEditMode) {
            this.running = false;
            if (this.eds3client != null) {
                Utils.wr("Stopping...: " + this.ignoreSafeClose);
                if (this.ignoreSafeClose) {
                    this.eds3client.Stop(); //NOTE: We ignore network state and just stop.
                }
                else {
                    this.eds3client.SafeStop();
                }                
            }
        }
    }
#endif

    public static bool IsNetworkingOn() {
        return Utils.NETWORKING_ON;
    }

    public static bool IsLoggingOn() {
        return Utils.LOGGING_ON;
    }

    //
    // GameObjectManager Specific
    //

    public GameObjectManager GetGOM() {
        return this.hgomUnity.GetGameObjectManager();
    }

    public GameObjectWrapper GetPC() {
        return this.hgomUnity.GetPlayerChar();
    }
    public GameObjectWrapperUnity GetPCU() {
        return this.hgomUnity.GetPlayerCharUnity();
    }

    //
    // Unity Specific
    //
    public void AddPlayerCharToScene() {
        // Spawn points are the children of the spawn root. Player id N uses child N-1, except that
        // ids below 2 and ids past the end all use child 0.
        int spawnPointCount = this.spawnPointsGowu.GetInstance().transform.childCount;
        Transform spawnPoint = null;
        GameObject go = null;
        Rigidbody rigidbody = null;
        // Because the test is > 0, player 1 also maps to child 0.
        if ((this.playerId - 1) < spawnPointCount && (this.playerId - 1) > 0) {
            spawnPoint = this.spawnPointsGowu.GetInstance().transform.GetChild((this.playerId - 1));
        }else {
            spawnPoint = this.spawnPointsGowu.GetInstance().transform.GetChild(0);
        }
        this.playerCharGowu.SetPlayerId(this.playerId);
        go = this.playerCharGowu.GetInstance();
        if (go != null) {
            // Any earlier player instance is destroyed first, so a respawn never leaves a
            // duplicate behind.
            GameObject.Destroy(go);
        }        

        // Registered as the player character and not added to the regular object table.
        go = this.AddGameObjectToScene(this.playerCharGowu, true, this.playerCharLabel, true);

        GameObjectMarkerUnity gmu = go.AddComponent<GameObjectMarkerUnity>();
        gmu.gowu = this.playerCharGowu;
        gmu.objName = this.playerCharLabel;
        // The height is fixed at DEFAULT_Y, and only the spawn point's X and Z are used.
        go.transform.position = new Vector3(spawnPoint.position.x, DEFAULT_Y, spawnPoint.position.z);

        rigidbody = go.GetComponent<Rigidbody>();
        if (rigidbody == null) {
            Utils.wr("Player character missing its Rigidbody component.");
            // Application.Quit does not return at once, so the code after it still runs in the
            // same call.
            Application.Quit();
        } else {
            this.playerCharGowu.SetRigidbody(rigidbody);
        }

        this.cameraMountTransform = go.transform.Find(this.playerCharCameraMountName);
        if (this.cameraMountTransform == null) {
            Utils.wr("Could not find camera mount transform, exiting...");
            Application.Quit();
        }else {
            this.cameraMount = this.cameraMountTransform.gameObject;
        }

        this.playerCharPlayerControllerScript = go.GetComponent<PlayerController>();
        // SetMainCntrl is called before the null check, so a missing controller throws here before
        // the quit branch is reached.
        this.playerCharPlayerControllerScript.SetMainCntrl(this);
        if (this.playerCharPlayerControllerScript != null) {
            this.playerCharPlayerControllerScript.isPlayerChar = true;
        } else {
            Utils.wr("Player controller script missing...");
            Application.Quit();
        }

        this.playerCharGunScript = go.GetComponentInChildren<Gun>();
        if (this.playerCharGunScript != null) {
            this.playerCharGunScript.isPlayerChar = true;
            this.playerCharGunScript.bulletPrefab = this.bulletPrefab;
            this.playerCharGunScript.SetMainCntrl(this);
            this.playerCharGunScript.playerId = this.playerId;
        } else {
            Utils.wr("Player gun script missing...");
            Application.Quit();
        }
        this.cameraMain.transform.position = this.cameraMount.transform.position;
        this.cameraMain.transform.rotation = this.cameraMount.transform.rotation;
        // The camera is parented to the mount so it follows the player.
        this.cameraMain.transform.SetParent(this.cameraMount.transform);
        this.playerCharGowu.SetInstance(go);
        // The wrapper instance is set and the handler is updated last, so GetPCU sees the new
        // instance only after it is fully set up.
        this.hgomUnity.SetPlayerChar(this.playerCharGowu);
    }

    public void AddArenaToScene() {
        GameObject go = null;
        if (this.arenaGowu == null) {
            return;
        }
        this.arenaGowu.SetPlayerId(this.playerId);
        go = this.arenaGowu.GetInstance();
        if (go != null) {
            GameObject.Destroy(go);
        }
        go = this.AddGameObjectToScene(this.arenaGowu, false, this.arenaLabel);
        this.arenaGowu.SetInstance(go);
        

        // The arena's Destroyer components get a link back to this controller.
        Destroyer[] destr = this.arenaGowu.GetInstance().GetComponentsInChildren<Destroyer>();
        if (destr != null) {
            for (int i = 0; i < destr.Length; i++) {
                destr[i].SetMainCntrl(this);                
            }
        }

        this.spawnPointsGowu.SetPlayerId(this.playerId);
        go = this.spawnPointsGowu.GetInstance();
        if (go != null) {
            GameObject.Destroy(go);
        }
        go = this.AddGameObjectToScene(this.spawnPointsGowu, false, this.spawnPointsLabel);
        this.spawnPointsGowu.SetInstance(go);
    }

    public void RemoveArenaFromScene() {
        GameObject go = null;
        if (this.arenaGowu == null) {
            return;
        }
        go = this.arenaGowu.GetInstance();
        if (go != null) {
            GameObject.Destroy(go);
        }
    }

    /// <summary>
    /// args layout: 0 source object, 1 spawned bullet, 2 gravity flag, 3 player id, 4 marker, 5 id.
    /// The id at index 5 is not used; the bullet gets a new one.
    /// </summary>
    public void AddBulletToScene(object[] args) {
        GameObject go = (GameObject)args[0];
        GameObject bullet = (GameObject)args[1];
        bool enableGravity = (bool)args[2];
        int playerId = (int)args[3];
        GameObjectMarkerUnity gmu = (GameObjectMarkerUnity)args[4];
        GameObjectWrapperUnity gowu = new GameObjectWrapperUnity(go, enableGravity, playerId);
        gmu.gowu = gowu;
        gowu.SetMode(GameObjectWrapperDefault.Mode2Int(GameObjectWrapperDefault.GameObjectWrapperMode.ENUM_MOVABLE));
        gowu.SetTypeId((int)GameObjectWrapperUnityTypeId.PROJECTILE);
        gowu.SetPlayerId(playerId);
        // The id is the wrapper's hash plus a random offset in the range ±100000. Uniqueness is
        // not checked, so two bullets can end up with the same id.
        gowu.SetId(gowu.GetHashCode() + (int)UnityEngine.Random.Range(-100000.0f, 100000.0f));
        string objectLabel = "Npc_" + this.bulletLabel + "_" + playerId + "_" + gowu.GetId();
        gmu.objName = objectLabel;
        // The source object is passed as the wrapper's object, while the bullet is set as the
        // instance afterwards.
        this.AddInstantiatedGameObjectToScene(gowu, enableGravity, objectLabel, false);
        gowu.SetInstance(bullet);
        this.gunShot.Play();
    }

    /// <summary>
    /// Same as AddBulletToScene except for the "Pc_" label prefix. The marker name is first set to
    /// this component's name and then overwritten.
    /// </summary>
    public void AddBulletToSceneNetwork(object[] args) {
        GameObject go = (GameObject)args[0];
        GameObject bullet = (GameObject)args[1];
        bool enableGravity = (bool)args[2];
        int playerId = (int)args[3];
        GameObjectMarkerUnity gmu = (GameObjectMarkerUnity)args[4];
        GameObjectWrapperUnity gowu = new GameObjectWrapperUnity(go, enableGravity, playerId);
        gmu.gowu = gowu;
        gmu.objName = this.name;
        gowu.SetMode(GameObjectWrapperDefault.Mode2Int(GameObjectWrapperDefault.GameObjectWrapperMode.ENUM_MOVABLE));
        gowu.SetTypeId((int)GameObjectWrapperUnityTypeId.PROJECTILE);       
        gowu.SetPlayerId(playerId);
        gowu.SetId(gowu.GetHashCode() + (int)UnityEngine.Random.Range(-100000.0f, 100000.0f));
        string objectLabel = "Pc_" + this.bulletLabel + "_" + playerId + "_" + gowu.GetId();
        gmu.objName = objectLabel;
        this.AddInstantiatedGameObjectToScene(gowu, enableGravity, objectLabel, false);
        gowu.SetInstance(bullet);
        this.gunShot.Play();
    }

    public void Report() {
        this.hgomUnity.Report();
    }

    /// <summary>
    /// Removes the object's name and id entries from the table that matches its network flag. The
    /// Unity object itself is not destroyed here.
    /// </summary>
    public void RemoveDestroyedObjectFromScene(GameObject go) {
        if (go != null) {
            GameObjectMarkerUnity gmu = go.GetComponent<GameObjectMarkerUnity>();
            if (gmu != null) {
                if (gmu.gowu != null) {
                    this.GetGOM().GetNameToGameObjectId().Remove(gmu.objName);
                    if (gmu.gowu.GetIsNetworkObject()) {
                        this.GetGOM().GetNetworkGameObjects().Remove(gmu.gowu.GetId());
                    } else {
                        this.GetGOM().GetGameObjects().Remove(gmu.gowu.GetId());
                    }                    
                }
            }
            
        }
    }

    public void AddInstantiatedGameObjectToScene(GameObjectWrapperUnity gowu, string name) {
        this.AddInstantiatedGameObjectToScene(gowu, false, name);
    }

    public void AddInstantiatedGameObjectToScene(GameObjectWrapperUnity gowu, bool isNetwork, string name) {
        this.AddInstantiatedGameObjectToScene(gowu, isNetwork, name, false);
    }

    public void AddInstantiatedGameObjectToScene(GameObjectWrapperUnity gowu, bool isNetwork, string name, bool isPlayerChar) {
        GameObjectManager gom = this.GetGOM();
        
        if (isPlayerChar == false) {
            gom.AddGameObject(gowu, isNetwork);
            gom.RegisterGameObjectName(name, gowu.GetId());
        } else {            
            gom.SetPlayerChar(gowu);
            gom.RegisterGameObjectName(name, gowu.GetId());
        }
        Utils.wr("Adding object to scene: Id: " + gowu.GetId() +
            " PlayerId: " + gowu.GetPlayerId() +
            " Mode: " + gowu.GetMode() +
            "  Name: " + name +
            " IsNetwork: " + isNetwork +
            " IsPlayerChar: " + isPlayerChar);
    }

    public GameObject AddGameObjectToScene(GameObjectWrapperUnity gowu, string name) {
        return this.AddGameObjectToScene(gowu, false, name);
    }

    public GameObject AddGameObjectToScene(GameObjectWrapperUnity gowu, bool isNetwork, string name) {
        return this.AddGameObjectToScene(gowu, isNetwork, name, false);
    }

    /// <summary>
    /// The object is registered before the prefab is instantiated, and the new instance is not
    /// attached to the wrapper here; callers must call SetInstance themselves.
    /// </summary>
    public GameObject AddGameObjectToScene(GameObjectWrapperUnity gowu, bool isNetwork, string name, bool isPlayerChar) {
        GameObjectManager gom = this.GetGOM();
        if (isPlayerChar == false) {
            gom.AddGameObject(gowu, isNetwork);
            gom.RegisterGameObjectName(name, gowu.GetId());
        }
        else {
            gom.SetPlayerChar(gowu);
            gom.RegisterGameObjectName(name, gowu.GetId());
        }
        Utils.wr("Adding object to scene: Id: " + gowu.GetId() +        
            " PlayerId: " + gowu.GetPlayerId() + 
            " Mode: " + gowu.GetMode() + 
            "  Name: " + name +
            " IsNetwork: " + isNetwork +
            " IsPlayerChar: " + isPlayerChar);

        return UnityEngine.Object.Instantiate<GameObject>(gowu.GetGO());
    }

    public Eds3Client GetEds3Client() {
        return this.eds3client;
    }
    
}
