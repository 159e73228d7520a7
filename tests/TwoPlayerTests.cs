/*
 * Game tests that run two examples as separate processes against one server and compare what each
 * shows. Each test goes through Play, which starts the server, opens both processes, joins them in
 * order and hands the game their player ids; the processes are disposed and the server stopped
 * even when an assertion fails. The tests read state from the HUD line, from the names each
 * process lists, and from lines printed by key R or by audio. A process names its own objects with
 * Pc_ and the other player's copies with Npc_.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using com.middlemind.Eds3;
using Xunit;

/// <summary>
/// Two examples, each in a process of its own, on one arena server.
/// </summary>
public class TwoPlayerTests {
    private static int PlayerId(string screen) {
        // int.Parse throws when the pattern is not found, since the group's value is then empty.
        return int.Parse(Regex.Match(screen, "\\| player (\\d+)").Groups[1].Value);
    }

    private static int Health(string screen) {
        return int.Parse(Regex.Match(screen, "\\| health (\\d+)").Groups[1].Value);
    }

    /// <summary>
    /// Both join, then each runs frames, so each has seen the other.
    /// </summary>
    private static int[] Join(ExampleProcess a, ExampleProcess b) {
        a.Command("click");
        int idA = PlayerId(a.Screen("frames 30"));
        b.Command("click");
        int idB = PlayerId(b.Screen("frames 30"));
        // a joined before b existed, so it needs these extra frames to receive b.
        a.Command("frames 20");
        return new int[] { idA, idB };
    }

    /// <summary>
    /// A server and two joined examples for one game; ids holds their player ids.
    /// </summary>
    private static void Play(Action<ExampleProcess, ExampleProcess, int[]> game) {
        Eds3Server server = new Eds3Server(0);
        server.Start();
        try {
            using (ExampleProcess a = new ExampleProcess(server.GetPort()))
            using (ExampleProcess b = new ExampleProcess(server.GetPort())) {
                game(a, b, Join(a, b));
            }
        } finally {
            server.Stop();
        }
    }

    /// <summary>
    /// The height of the copy of a player, from the report's object lines.
    /// </summary>
    private static float CopyY(ExampleProcess e, int playerId) {
        // TypeId 0 marks a player's object; Single demands exactly one copy of that player.
        string line = e.Command("key R").Single(l => l.StartsWith("Object: ") && l.Contains(" PlayerId: " + playerId + " TypeId: 0 "));
        string[] words = line.Split(' ');
        // The second-to-last word is parsed with the invariant culture so its dot reads the same
        // on any machine.
        return float.Parse(words[words.Length - 2], CultureInfo.InvariantCulture);
    }

    [Fact]
    public void Sync_EachSeesTheOthersCopyMoveAndLeave_OwnEntriesAreSkipped() {
        Play((a, b, ids) => {
            List<string> namesA = a.Names();
            Assert.Contains("Npc_Player_" + ids[1], namesA);
            // A process never makes a copy of itself.
            Assert.DoesNotContain("Npc_Player_" + ids[0], namesA);
            Assert.Contains("Npc_Player_" + ids[0], b.Names());

            float before = CopyY(b, ids[0]);
            a.Command("key J");
            a.Command("frames 5");
            b.Command("frames 5");
            // The jump on a must raise b's copy by more than one unit within these frames.
            Assert.True(CopyY(b, ids[0]) > before + 1.0f);

            b.Command("quit");
            a.Command("frames 20");
            // After b quits, a drops b's copy within 20 frames.
            Assert.DoesNotContain("Npc_Player_" + ids[1], a.Names());
        });
    }

    [Fact]
    public void Shooting_RegistersTheBulletWithTheShot_TheOthersCopyFiresItOnce() {
        Play((a, b, ids) => {
            Assert.Contains(a.Command("key Fire1"), l => l.StartsWith("AudioSource: Play"));
            Assert.Single(a.Names(), n => n.StartsWith("Pc_Projectile_" + ids[0] + "_"));
            a.Command("frames 5");

            Assert.Contains(b.Command("frames 10"), l => l.StartsWith("AudioSource: Play"));
            // b plays the sound for a's bullet in the first 10 frames and not again in the next
            // 10, so the copy fires once.
            Assert.DoesNotContain(b.Command("frames 10"), l => l.StartsWith("AudioSource: Play"));
            Assert.Single(b.Names(), n => n.StartsWith("Npc_Projectile_" + ids[0] + "_"));
        });
    }

    [Fact]
    public void Hits_ScoreTheShooterDamageAndFlashTheShot_HealthRegenerates() {
        Play((a, b, ids) => {
            a.Command("key Fire1");
            a.Command("frames 5");
            int before = Health(b.Screen("frames 10"));

            b.Command("touch Player Npc_Projectile");
            Assert.Contains("| red yes", b.Screen("frames 1"));
            string screen = b.Screen("frames 20");
            Assert.Contains("| red no", screen);
            // A hit costs 25; the range allows up to 2 points regained over the 21 frames.
            Assert.InRange(Health(screen), before - 25, before - 23);
            // The shooter's score shows the 10 points for the hit.
            Assert.Contains("| score 0010 |", a.Screen("frames 10"));
            Assert.True(Health(b.Screen("frames 60")) > Health(screen));
        });
    }

    [Fact]
    public void Death_ShowsGameOverAndClearsTheShootersScene_ThenANewGameWorks() {
        Play((a, b, ids) => {
            b.Command("key Fire1");
            a.Command("key Fire1");
            a.Command("frames 5");
            b.Command("frames 10");
            a.Command("frames 10");
            Assert.Contains(a.Names(), n => n.StartsWith("Npc_Projectile_" + ids[1] + "_"));

            string screen = "";
            // Each pass touches b with a's bullet and waits 10 frames; eight passes leave room
            // beyond the hits needed, since health regenerates between them.
            for (int i = 0; i < 8 && screen.StartsWith("shown: MenuGameOver") == false; i++) {
                b.Command("touch Player Npc_Projectile");
                screen = b.Screen("frames 10");
            }
            Assert.StartsWith("shown: MenuGameOver", screen);
            a.Command("frames 20");
            List<string> namesA = a.Names();
            Assert.DoesNotContain("Npc_Player_" + ids[1], namesA);
            // b's death clears both its player copy and its bullets from a's scene.
            Assert.DoesNotContain(namesA, n => n.StartsWith("Npc_Projectile_" + ids[1] + "_"));

            // A click on the game-over screen returns to the new game menu, and the next click
            // joins again under a new id that a then sees.
            Assert.Equal("shown: MenuNewGame", b.Screen("click"));
            b.Command("click");
            int again = PlayerId(b.Screen("frames 30"));
            a.Command("frames 20");
            Assert.Contains("Npc_Player_" + again, a.Names());
        });
    }
}
