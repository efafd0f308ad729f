using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests : SceneTest
{
    [Fact]
    public void Debug()
    {
        Restart("Game");
        var lines = System.IO.File.ReadAllLines("/tmp/arena.txt");
        var sb = new System.Text.StringBuilder();
        int n = 0;
        foreach (var l in lines)
        {
            Host.Execute(l);
            if (++n % 5 == 0)
            {
                sb.AppendLine($"-- line {n} t={Time.time:0.0} player {Find("Player").transform.position} fwd {Find("Player").transform.forward} sword {Find("Sword").activeSelf} hp {Find("Player").GetComponent<PlayerStats>().CurrentHealth}");
                foreach (var e in UnityEngine.Object.FindObjectsOfType<EnemyController>())
                    sb.AppendLine($"   {e.name} {e.GetHashCode()} {e.transform.position} d {e.DistanceToPlayer:0.00} slot {Kit.Get(e, "_currentSlotIndex")} dead {e.GetComponent<EnemyStats>().IsDead} hp {e.GetComponent<EnemyStats>().CurrentHealth} block {e.GetComponent<EnemyStats>().IsBlocking} backing {Kit.Get(e, "_isBackingAway")}");
            }
        }
        System.IO.File.WriteAllText("/tmp/dbg/out.txt", sb.ToString());
        Assert.Contains("All waves completed", Log);
    }
}
