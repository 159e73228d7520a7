/*
 * Unit tests for three rules, each checked on one object with no server: SprenIncrement's tick
 * counting, MainCntrl.ReportHit's scoring and damage, and what the serialization handler writes
 * for a player, its pending hits and its death. A Hit is built as (shooter, player shot).
 */
using System.Collections.Generic;
using System.Globalization;
using com.middlemind.Eds3;
using com.middlemind.Eds3.unity;
using UnityEngine;
using Xunit;

public class RuleTests {
    [Fact]
    public void SprenIncrement_TicksRaiseIndexAndValueAndTimeDurMaxStopsIt() {
        SprenIncrement oneASecond = new SprenIncrement();
        oneASecond.StartTime(0.0f);
        oneASecond.UpdateTime(0.5f);
        Assert.Equal(0, oneASecond.index);
        // 0.5 + 0.6 = 1.1 s passes the default one-second step once, so one tick, worth 1.0.
        oneASecond.UpdateTime(0.6f);
        Assert.Equal(1, oneASecond.index);
        Assert.Equal(1.0f, oneASecond.GetVal());

        SprenIncrement fast = new SprenIncrement(0.25f, 2.0f);
        fast.StartTime(3.0f);
        // The 3.0 given to StartTime adds no ticks; the 1.0 s update at a 0.25 s step gives 4
        // ticks, each adding 2.0, so 8.0.
        fast.UpdateTime(1.0f);
        Assert.Equal(4, fast.index);
        Assert.Equal(8.0f, fast.GetVal());
        // A second StartTime resets both index and value to zero.
        fast.StartTime(0.0f);
        Assert.Equal(0, fast.index);
        Assert.Equal(0.0f, fast.GetVal());

        SprenIncrement bounded = new SprenIncrement();
        bounded.timeDurMax = 0.4f;
        bounded.StartTime(0.0f);
        bounded.UpdateTime(0.3f);
        Assert.True(bounded.started);
        // 0.3 + 0.2 = 0.5 s passes timeDurMax 0.4, which clears started.
        bounded.UpdateTime(0.2f);
        Assert.False(bounded.started);
    }

    [Fact]
    public void ReportHit_ScoresTheShooterDamagesTheShotAndClampsAtZero() {
        MainCntrl mc = new GameObject("Main").AddComponent<MainCntrl>();
        mc.playerId = 1;
        // As shooter, player 1 gains 10 and keeps its health; as the one shot it loses 25; a
        // self-hit applies both.
        mc.ReportHit(new Hit(1, 2));
        Assert.Equal(10, mc.score);
        Assert.Equal(100, mc.health);
        mc.ReportHit(new Hit(2, 1));
        Assert.Equal(10, mc.score);
        Assert.Equal(75, mc.health);
        mc.ReportHit(new Hit(1, 1));
        Assert.Equal(20, mc.score);
        Assert.Equal(50, mc.health);
        mc.health = 10;
        // 10 - 25 would be -15, so health is clamped at 0.
        mc.ReportHit(new Hit(2, 1));
        Assert.Equal(0, mc.health);
    }

    [Fact]
    public void Serialization_RoundTripsInAnyCultureWithPendingHitsAndDeath() {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // German culture writes 1,5 for 1.5, so any culture-dependent float text would break the
        // round trip.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        MainCntrl mc = new GameObject("Main").AddComponent<MainCntrl>();
        mc.playerId = 3;
        mc.isDead = true;
        mc.SetBulletHits(new List<Hit> { new Hit(4, 3) });
        HandleGameObjectWrapperSerializationUnity hgos = new HandleGameObjectWrapperSerializationUnity();
        hgos.SetMainCntrl(mc);
        GameObjectWrapperDefault player = new GameObjectWrapperDefault();
        player.SetId(77);
        player.SetPlayerId(3);
        player.SetMode(1);
        player.SetX(1.5f);
        player.SetRotW(0.25f);

        List<GameObjectWrapper> gows = hgos.Deserialize(hgos.Serialize(new List<GameObjectWrapper> { player }));
        CultureInfo.CurrentCulture = culture;

        // Serializing drains the pending hits.
        Assert.Empty(mc.GetBulletHits());
        Assert.Equal(3, gows.Count);
        Assert.Equal(77, gows[0].GetId());
        Assert.Equal(1.5f, gows[0].GetX());
        Assert.Equal(0.25f, gows[0].GetRotW());
        // HIT: the shooter as player id, the player shot in X.
        Assert.Equal(new float[] { 5, 4, 4, 3 }, new float[] { gows[1].GetMode(), gows[1].GetTypeId(), gows[1].GetPlayerId(), gows[1].GetX() });
        // The third entry reports the dead player 3 with mode 6 and type 5, stamped with the same
        // time as the player's entry.
        Assert.Equal(new int[] { 6, 5, 3 }, new int[] { gows[2].GetMode(), gows[2].GetTypeId(), gows[2].GetPlayerId() });
        Assert.True(gows[0].GetLastSerTimeStamp() > 0);
        Assert.Equal(gows[0].GetLastSerTimeStamp(), gows[2].GetLastSerTimeStamp());
    }
}
