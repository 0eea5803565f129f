/*
 * Checks the hero's walking, jumping and riding of a sliding tile, and its sparks against the
 * enemy. It also covers collecting pickups, enemy patrol and contact damage, and the board rebuild
 * after all hit points are lost or the hero falls to the reset point. Start gives each test a
 * fresh scene with one frame already run, so the board, hero and enemy exist. Each Run call holds
 * a key for a number of frames, and HUD text is read through Host.Hud.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HeroTests
{
    static Host Start()
    {
        var host = new Host(1);
        host.Run("-", 1);
        return host;
    }

    [Fact]
    public void HeroWalksTurnsJumpsAndLandsOnTheTopRow()
    {
        Host host = Start();
        Transform hero = host.hero.transform;
        // Twenty D frames reach x = 2 facing right; ten A frames then move the hero back one unit
        // and flip localScale.x negative to face left.
        host.Run("D", 20);
        Assert.Equal(2f, hero.position.x, 3);
        Assert.Equal(0.5f, hero.localScale.x);
        host.Run("-", 1);
        host.Run("A", 10);
        Assert.Equal(1f, hero.position.x, 3);
        Assert.Equal(-0.5f, hero.localScale.x);
        host.Run("D", 10);
        Assert.Equal((0.5f, false), (hero.localScale.x, host.hero.left));
        host.Run("W", 1);
        Assert.Equal("jump", host.hero.state);
        // Forcing a large upward speed shows that one frame later the vertical speed is at most 8.
        host.hero.rigidbody2D.velocity = new Vector2(0f, 30f);
        host.Run("-", 1);
        Assert.True(host.hero.rigidbody2D.velocity.y <= 8f);
        // After landing, the hero is idle with Walk off at y = 2.25 on the top row, and the HUD
        // shows hp 2, pow 1, 20 sparks and 0 kills.
        host.Run("-", 120);
        Assert.Equal("idle", host.hero.state);
        Assert.False(host.hero.ani.GetBool("Walk"));
        Assert.Equal(2.25f, hero.position.y, 2);
        Assert.Equal(new[] { "2", "1", "20", "0" }, new[] { host.hero.hpText, host.hero.powText, host.hero.sparkText, host.hero.killText }.Select(Host.Hud));
    }

    [Fact]
    public void HeroRidesTheTileThatSlides()
    {
        Host host = Start();
        GameObject tile = host.board.blocks[0];
        host.Run("RightArrow", 1);
        host.Run("-", 10);
        // The hero stands on tile 0, so it is reparented to that tile and carried to x = 4 by the
        // rightward swap.
        Assert.Same(tile.transform, host.hero.transform.parent);
        Assert.Equal(new Vector2(4f, 2.25f), (Vector2)host.hero.transform.position);
    }

    [Fact]
    public void SparksFlyAheadHurtTheEnemyByPowAndKillItOnce()
    {
        Host host = Start();
        Transform pool = host.hero.shootPoolObj.transform;
        host.hero.pow = 2;
        host.Run("E", 1);
        Transform spark = pool.GetChild(0);
        // Each shot spends one of 20 sparks; the spark has moved one physics step at speed 20 from
        // x = 0.5.
        Assert.Equal(19, host.hero.shoot);
        Assert.Equal(new Vector2(0.5f + 20f * Time.fixedDeltaTime, 2.25f), (Vector2)spark.position);
        Assert.Equal(20f, spark.GetComponent<Rigidbody2D>().velocity.x);
        host.Run("-", 10);
        host.Run("W", 1);
        host.Run("E", 1);
        // Shooting during a jump switches the state to jumpATK and adds a second spark to the
        // pool.
        Assert.Equal("jumpATK", host.hero.state);
        Assert.Equal(2, pool.childCount);
        host.Run("-", 100);
        // Spent sparks leave the pool, and the hits at pow 2 leave the enemy at 1 hp.
        Assert.Equal(0, pool.childCount);
        Assert.Equal(1, host.enemy.hp);
        host.Run("E", 1);
        host.Run("-", 35);
        // A further hit at pow 2 takes hp from 1 to -1, counts one kill and activates the death
        // effect; later shots leave the kill count at 1 with the enemy inactive.
        Assert.Equal(-1, host.enemy.hp);
        Assert.Equal(1, host.hero.kills);
        Assert.Contains(host.enemy.dieEff, Engine.Active());
        host.Run("E", 1);
        host.Run("-", 50);
        Assert.Equal(1, host.hero.kills);
        Assert.DoesNotContain(host.enemy.gameObject, Engine.Active());
        host.hero.shoot = 0;
        host.Run("E", 1);
        // With no sparks left, a press spawns nothing and the count stays at 0 rather than going
        // negative.
        Assert.Equal(0, pool.childCount);
        Assert.Equal(0, host.hero.shoot);

        // Frames shorter than the physics step: the press falls in a frame with no step.
        host = new Host(1, 0.01f);
        host.Run("-", 1);
        host.Run("E", 1);
        host.Run("-", 1);
        // The press is kept until a frame with a physics step, which fires and spends one spark.
        Assert.Equal(19, host.hero.shoot);
    }

    [Fact]
    public void APickupGivesItsAmountsOnlyOnceItsTileIsCleared()
    {
        Host host = Start();
        // The chosen tile holds one pickup and has a type other than 3; the hero is then placed on
        // the pickup.
        TileType tile = host.board.blocks.Select(b => b.GetComponent<TileType>()).First(t => t.type != 3 && t.itemHolder.transform.childCount == 1);
        GameObject pickup = tile.itemHolder.transform.GetChild(0).gameObject;
        pickupCtrl amounts = pickup.GetComponent<pickupCtrl>();
        host.hero.transform.position = pickup.transform.position;
        host.Run("-", 2);
        // While the holder is hidden, touching the pickup gives nothing; once hideType clears the
        // tile, the pickup's hp, pow and spark amounts are added and the pickup is deactivated.
        Assert.Equal((2, 1, 20), (host.hero.curHp, host.hero.pow, host.hero.shoot));
        tile.hideType();
        host.Run("-", 2);
        Assert.Equal((2 + amounts.hp, 1 + amounts.pow, 20 + amounts.spark), (host.hero.curHp, host.hero.pow, host.hero.shoot));
        Assert.DoesNotContain(pickup, Engine.Active());
    }

    [Fact]
    public void EnemiesPatrolNearHomeAndEachTouchCostsAHitPoint()
    {
        Host host = Start();
        Vector3 home = host.enemy.patrolCenter, first = host.enemy.dest;
        // The first patrol target lies within radius of patrolCenter.
        Assert.InRange(Vector3.Distance(home, first), 0f, host.enemy.radius);
        // The enemy reaches its first target within 148 frames and has picked a new target, also
        // within radius, by frame 152.
        host.Run("-", 148);
        Assert.Equal(first, host.enemy.transform.position, new VectorNear());
        host.Run("-", 4);
        Assert.NotEqual(first, host.enemy.dest);
        Assert.InRange(Vector3.Distance(home, host.enemy.dest), 0f, host.enemy.radius);

        GameObject[] board = host.board.blocks;
        host.hero.transform.position = host.enemy.transform.position;
        // The first touch drops hp from 2 to 1; moving away for two frames ends that contact, so
        // the next touch counts separately.
        host.Run("-", 2);
        Assert.Equal("1", Host.Hud(host.hero.hpText));
        host.hero.transform.position = new Vector3(6f, 2.25f, 0f);
        host.Run("-", 2);
        Assert.Same(board, host.board.blocks);
        host.hero.transform.position = host.enemy.transform.position;
        host.Run("-", 2);
        // At 0 hp the hero is refilled to maxHp and the board is rebuilt into a new blocks array.
        Assert.Equal(host.hero.maxHp, host.hero.curHp);
        Assert.NotSame(board, host.board.blocks);
    }

    [Fact]
    public void FallingIntoTheResetPointRebuildsTheBoardAndKeepsTheHero()
    {
        Host host = Start();
        GameObject[] board = host.board.blocks;
        // Walking right for 300 frames takes the hero off the board; once it reaches the reset
        // point, it is back under prototype and still active, on a board of 36 new tiles.
        host.Run("D", 300);
        host.Run("-", 200);
        Assert.Same(host.prototype.transform, host.hero.transform.parent);
        Assert.Contains(host.hero.gameObject, Engine.Active());
        Assert.Equal(36, host.board.transform.childCount);
        Assert.Empty(host.board.blocks.Intersect(board));
    }

    class VectorNear : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        /// <summary>
        /// Vectors within 0.01 units count as equal; the constant hash sends every pair on to
        /// Equals.
        /// </summary>
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.01f;
        public int GetHashCode(Vector3 v) => 0;
    }
}
