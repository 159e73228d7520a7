/*
 * Scene tests that drive an ExampleHost inside the test process with text commands such as click,
 * frames, axis, key, touch, pause and quit, then check the screen line it returns, what is in
 * GameObject.scene, and transforms. Hosts that need a server use one started on port 0 and reach
 * it through GetPort; the server is stopped in a finally block so a failed assertion does not
 * leave it running. Observers join the same server to see what a host sends.
 */
using System;
using System.IO;
using System.Linq;
using com.middlemind.Eds3;
using com.middlemind.Eds3.unity;
using UnityEngine;
using Xunit;

/// <summary>
/// The example's host in this process, one at a time, since the engine stand-in is static.
/// </summary>
public class SceneTests {
    /// <summary>
    /// Port 0 lets the server pick a free port; callers read it back with GetPort.
    /// </summary>
    private static Eds3Server StartServer() {
        Eds3Server server = new Eds3Server(0);
        server.Start();
        return server;
    }

    /// <summary>
    /// A server, and a host of this process that has joined a game on it.
    /// </summary>
    private static void InGame(Action<ExampleHost, Eds3Server> test) {
        // A click starts a new game and 40 frames give the host time to join before the test body
        // runs.
        Eds3Server server = StartServer();
        try {
            ExampleHost host = new ExampleHost("127.0.0.1", server.GetPort());
            host.Command("click");
            host.Command("frames 40");
            test(host, server);
            host.Command("quit");
        } finally {
            server.Stop();
        }
    }

    /// <summary>
    /// Queued through AddMessage, the method named here runs with the state as its argument on the
    /// host's next frame.
    /// </summary>
    private static MethodMessageWrapper ChangeState(int state) {
        return new MethodMessageWrapper("ChangeState", new object[] { state });
    }

    [Fact]
    public void Boot_ShowsNewGameMenuWithArenaSpawnPointsAndMenuCamera() {
        // No click follows, so port 1 is never contacted; the boot screen needs no server.
        ExampleHost host = new ExampleHost("127.0.0.1", 1);
        MainCntrl mc = host.mainCntrl;

        Assert.Equal("shown: MenuNewGame", host.Screen());
        Assert.Contains(mc.arenaGowu.GetInstance(), GameObject.scene);
        Assert.Contains(mc.spawnPointsGowu.GetInstance(), GameObject.scene);
        Assert.Equal(4, mc.spawnPointsGowu.GetInstance().transform.childCount);
        Assert.Equal(mc.menuCameraPosition, mc.cameraMain.transform.position);
        // 40 degrees about x.
        Assert.Equal(Math.Sin(20.0 * Math.PI / 180.0), mc.cameraMain.transform.rotation.x, 4);
        Assert.Equal(Math.Cos(20.0 * Math.PI / 180.0), mc.cameraMain.transform.rotation.w, 4);
    }

    [Fact]
    public void NewGame_NoSeedWithin10Seconds_ShowsNetworkErrorThenTheMenu() {
        Eds3Server server = StartServer();
        int port = server.GetPort();
        // Stopping the server at once leaves nothing listening on the port the host will try.
        server.Stop();
        ExampleHost host = new ExampleHost("127.0.0.1", port);

        Assert.Equal("shown: MenuConnecting", host.Command("click"));
        // At 590 frames after the click the host still waits, and by 610 it has given up, so the
        // timeout falls between them.
        Assert.Equal("shown: MenuConnecting", host.Command("frames 590"));
        Assert.Equal("shown: MenuNetworkError", host.Command("frames 20"));
        Assert.Equal("shown: MenuNewGame", host.Command("click"));
    }

    [Fact]
    public void Join_ShowsHudWithSeedAndIdAtItsSpawnPointWithTheCameraOnItsMount() {
        Eds3Server server = StartServer();
        try {
            // The observer joins first, so it learns the room seed and the host becomes player 2.
            using (Observer first = new Observer(server.GetPort())) {
                ExampleHost host = new ExampleHost("127.0.0.1", server.GetPort());
                host.Command("click");
                string screen = host.Command("frames 30");
                // Player 2 spawns at the second spawn point.
                Assert.Matches("^shown: MenuHUD \\| score 0000 \\| health 7\\d \\| room " + first.seed + " \\| player 2 \\| red no \\| at -2.00 \\S+ 4.00$", screen);
                Assert.Equal(host.mainCntrl.cameraMount.transform.position, host.mainCntrl.cameraMain.transform.position);
                host.Command("quit");
            }
        } finally {
            server.Stop();
        }
    }

    [Fact]
    public void Movement_AxisMovesGravityPullsToTheFloorJumpBoostsForBoostDuration() {
        InGame((host, server) => {
            Transform player = host.mainCntrl.GetPCU().GetInstance().transform;
            Vector3 start = player.position;
            // Spawned at DEFAULT_Y, above the floor.
            Assert.Equal(host.mainCntrl.floor, start.y);

            host.Command("axis Horizontal 1");
            host.Command("frames 30");
            host.Command("axis Horizontal 0");
            // Thirty frames with the axis held move the player between 2 and 3 units in x.
            Assert.InRange(player.position.x - start.x, 2.0f, 3.0f);

            // The key's two frames and 22 more make boostDuration.
            host.Command("key J");
            host.Command("frames 22");
            float top = player.position.y;
            Assert.True(top > start.y + 5.0f);
            host.Command("frames 10");
            // Once the boost ends, the player falls from its peak.
            Assert.True(player.position.y < top);
        });
    }

    [Fact]
    public void Messages_AddArenaAndChangeStateTakes0To7AndNothingElse_HudPadsScore_KeyRReports() {
        ExampleHost host = new ExampleHost("127.0.0.1", 1);
        MainCntrl mc = host.mainCntrl;
        GameObject arena = mc.arenaGowu.GetInstance();
        mc.AddMessage(new MethodMessageWrapper("AddArenaToScene", new object[0]));
        host.Command("frames 1");
        // The message replaces the arena: the old instance leaves the scene and a new one is
        // added.
        Assert.DoesNotContain(arena, GameObject.scene);
        Assert.Contains(mc.arenaGowu.GetInstance(), GameObject.scene);

        mc.AddMessage(ChangeState(3));
        host.Command("frames 1");
        Assert.Equal(MainCntrl.GameState.STATE_IN_GAME, mc.gameStateCurrent);
        mc.score = 7;
        // The HUD pads the score to four digits, 7 to 0007, while 12345 keeps all five.
        Assert.StartsWith("shown: MenuHUD | score 0007 |", host.Command("frames 1"));
        mc.score = 12345;
        Assert.StartsWith("shown: MenuHUD | score 12345 |", host.Command("frames 1"));

        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Key R prints its report to the console, so output is captured here and restored right
        // after.
        Console.SetOut(output);
        host.Command("key R");
        Console.SetOut(console);
        Assert.Contains("Name: Arena Id: " + mc.arenaGowu.GetId(), output.ToString());
        Assert.Contains("Name: SpawnPoints Id: " + mc.spawnPointsGowu.GetId(), output.ToString());

        output = new StringWriter();
        Console.SetOut(output);
        foreach (int state in new int[] { 4, 0, 6, 5, 7, 2, 1, 8, -1 }) {
            // Values 0 to 7 are expected to map to the enum member with that number; 8 and -1 are
            // expected to end at STATE_DUN_GEN_SEED.
            MainCntrl.GameState expected = state >= 0 && state <= 7 ? (MainCntrl.GameState)state : MainCntrl.GameState.STATE_DUN_GEN_SEED;
            mc.AddMessage(ChangeState(state));
            host.Command("frames 1");
            Assert.Equal(expected, mc.gameStateCurrent);
        }
        Console.SetOut(console);
        // A message whose state change swaps the queue must not break the frame that handles it.
        Assert.DoesNotContain("Exception", output.ToString());
        host.Command("quit");
    }

    [Fact]
    public void Quit_SafeStopSendsThePlayerDeleted_StopAfterEDoesNot_PauseHoldsSending() {
        InGame((host, server) => {
            using (Observer observer = new Observer(server.GetPort())) {
                int id = host.mainCntrl.playerId;
                Assert.NotEmpty(observer.Read(id, 200));
                host.Command("pause on");
                // This read takes whatever was already in flight when the pause began, so the next
                // read sees only traffic sent while paused.
                observer.Read(id, 200);
                Assert.Empty(observer.Read(id, 300));
                host.Command("pause off");
                Assert.NotEmpty(observer.Read(id, 300));
                host.Command("quit");
                // Quitting sends a wrapper with mode 21 for the player.
                Assert.Contains(observer.Read(id, 300), w => w.GetMode() == 21);

                host = new ExampleHost("127.0.0.1", server.GetPort());
                host.Command("click");
                host.Command("frames 30");
                id = host.mainCntrl.playerId;
                host.Command("key E");
                host.Command("quit");
                // After key E, quitting sends no mode 21 wrapper.
                Assert.DoesNotContain(observer.Read(id, 300), w => w.GetMode() == 21);
            }
        });
    }

    [Fact]
    public void ArenaWalls_DestroyABulletAndNothingElse_OwnBulletDoesNotHit() {
        InGame((host, server) => {
            host.Command("key Fire1");
            GameObjectManager gom = host.mainCntrl.GetGOM();
            // Single fails unless the shot created exactly one projectile named for this player.
            string name = gom.GetNameToGameObjectId().Keys.Single(k => k.StartsWith("Pc_Projectile_" + host.mainCntrl.playerId + "_"));
            GameObject bullet = ((GameObjectWrapperUnity)gom.GetNetworkGameObjects()[gom.GetNameToGameObjectId()[name]]).GetInstance();

            // Touching one's own bullet does not mark the player hit.
            host.Command("touch Player Pc_Projectile");
            Assert.False(host.mainCntrl.isHit);
            host.Command("touch Arena Player");
            Assert.Contains("Player", gom.GetNameToGameObjectId().Keys);

            host.Command("touch Arena Pc_Projectile");
            Assert.DoesNotContain(name, gom.GetNameToGameObjectId().Keys);
            // The bullet was the only network object, so the manager is left empty.
            Assert.Empty(gom.GetNetworkGameObjects());
            Assert.DoesNotContain(bullet, GameObject.scene);
        });
    }
}
