/*
 * Drives the six-by-six tile board through a fresh scene per test. The tests cover building tiles
 * with terrain and hidden pickups, and swapping the cursor tile by arrow key. They follow
 * ctrlState through sliding, thTime, CD and idle, check that runs of three clear on entering CD,
 * and rebuild the board on resetTiles. Each test runs one frame first so the board exists before
 * it reads blocks or sends input.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one global state: each test builds a fresh scene, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BoardTests
{
    // A scene in which the cursor tile has just swapped with its right-hand neighbour.
    static Host Swapped()
    {
        var host = new Host(1);
        host.Run("-", 1);
        // One RightArrow frame starts the swap, and ten more frames let the slide finish, as the
        // arrow test traces.
        host.Run("RightArrow", 1);
        host.Run("-", 10);
        return host;
    }

    [Fact]
    public void FirstFrameBuildsSixBySixTilesWithTerrainAndHiddenPickups()
    {
        var host = new Host(1);
        host.Run("-", 1);
        // Every tile is a direct child of the board, 36 in all, stored row-major in blocks at y *
        // 6 + x.
        Assert.Equal(36, host.board.transform.childCount);
        int withPickup = 0;
        for (int y = 0; y < 6; y++)
            for (int x = 0; x < 6; x++)
            {
                GameObject tile = host.board.blocks[y * 6 + x];
                TileType type = tile.GetComponent<TileType>();
                Assert.Equal($"B{x}_{y}", tile.name);
                Assert.Same(host.board.transform, tile.transform.parent);
                // Tiles sit 4 units apart, with rows going downward in negative y.
                Assert.Equal(new Vector2(x * 4, -y * 4), (Vector2)tile.transform.localPosition);
                Assert.Same(tile.transform, type.sprObj.transform.parent);
                Assert.Equal(LayerMask.NameToLayer("ground"), tile.transform.GetChild(1).gameObject.layer);
                Assert.Equal("items", type.itemHolder.name);
                // Pickup holders start inactive, so pickups stay hidden until their tile is
                // cleared.
                Assert.DoesNotContain(type.itemHolder, Engine.Active());
                int pickups = type.itemHolder.transform.childCount;
                // A tile holds at most one pickup, and only when its type is below 5; the pickup's
                // name matches the pickups entry at that type.
                Assert.True(pickups == 0 || type.type < 5 && pickups == 1);
                if (pickups == 1)
                    Assert.Equal(host.pickups[type.type].name, type.itemHolder.transform.GetChild(0).gameObject.name);
                withPickup += pickups;
            }
        // The number of pickups varies between scenes, so only a range is checked.
        Assert.InRange(withPickup, 4, 20);
    }

    [Fact]
    public void ArrowSwapsTheCursorTileWithItsNeighbourThenTheSlideRunsDown()
    {
        var host = new Host(1);
        host.Run("-", 1);
        GameObject first = host.board.blocks[0], second = host.board.blocks[1];
        host.Run("RightArrow", 1);
        Assert.Equal("sliding", host.board.ctrlState);
        // Four frames after the press the tiles have not yet moved in blocks; five more frames
        // complete the swap.
        host.Run("-", 4);
        Assert.Same(first, host.board.blocks[0]);
        host.Run("-", 5);
        Assert.Same(second, host.board.blocks[0]);
        Assert.Same(first, host.board.blocks[1]);
        // The cursor follows the moved tile to column 1, and its rim sits at that tile's x of 4,
        // 1.5 units up.
        Assert.Equal(new Vector2(1, 0), host.board.heroPosTile);
        Assert.Equal(new Vector3(4f, 1.5f, 0f), host.board.selectionRim.transform.position);
        Assert.Equal("thTime", host.board.ctrlState);
        // The bar is full at 24 and has already started shrinking in thTime, so only a range is
        // checked.
        Assert.InRange(host.board.timeBar.transform.localScale.x, 22f, 23.9f);
        // thTime still holds 30 frames later but has given way to CD 5 frames after that, with the
        // bar emptied.
        host.Run("-", 30);
        Assert.Equal("thTime", host.board.ctrlState);
        host.Run("-", 5);
        Assert.Equal("CD", host.board.ctrlState);
        Assert.Equal(0f, host.board.timeBar.transform.localScale.x);
        // CD lasts through another 95 frames and ends within the next 10, returning to idle with
        // the bar refilled.
        host.Run("-", 95);
        Assert.Equal("CD", host.board.ctrlState);
        host.Run("-", 10);
        Assert.Equal("idle", host.board.ctrlState);
        Assert.Equal(24f, host.board.timeBar.transform.localScale.x);
    }

    [Fact]
    public void ArrowOffTheBoardQueuesNothingAndAHeldKeyEndsAfterSixSeconds()
    {
        var host = new Host(1);
        host.Run("-", 1);
        GameObject[] before = host.board.blocks.ToArray();
        // Column 0 has no left neighbour, so the press changes neither the state nor the tile
        // order.
        host.Run("LeftArrow", 10);
        Assert.Equal("idle", host.board.ctrlState);
        Assert.Equal(before, host.board.blocks);
        // The held key keeps swapping rightward until the cursor reaches column 5; the board is
        // still sliding after 290 held frames and in CD after 310.
        host.Run("RightArrow", 290);
        Assert.Equal("sliding", host.board.ctrlState);
        Assert.Equal(new Vector2(5, 0), host.board.heroPosTile);
        host.Run("RightArrow", 20);
        Assert.Equal("CD", host.board.ctrlState);
    }

    [Fact]
    public void EnteringCooldownClearsRunsOfThreeButNotPairsOrClearedTiles()
    {
        Host host = Swapped();
        TileType At(int x, int y) => host.board.blocks[y * 6 + x].GetComponent<TileType>();
        // The pattern (x + 2y) % 4 makes row neighbours differ by one and column neighbours differ
        // by two, so no two adjacent tiles match.
        for (int y = 0; y < 6; y++)
            for (int x = 0; x < 6; x++)
                At(x, y).type = (x + 2 * y) % 4;
        // Row 1, columns 0 to 2, becomes a run of three type-5 tiles; column 4, rows 3 and 4, is
        // only a pair.
        for (int x = 0; x < 3; x++)
            At(x, 1).type = 5;
        At(4, 3).type = At(4, 4).type = 5;
        // Type -1 is what cleared tiles end up with, and three of them in column 5 must not count
        // as a run.
        for (int y = 0; y < 3; y++)
            At(5, y).type = -1;
        // Stepping one frame at a time makes the checks run on the first frame in CD.
        while (host.board.ctrlState != "CD")
            host.Run("-", 1);
        for (int y = 0; y < 6; y++)
            for (int x = 0; x < 6; x++)
            {
                bool cleared = y == 1 && x < 3;
                Assert.Equal(cleared || x == 5 && y < 3 ? -1 : x == 4 && (y == 3 || y == 4) ? 5 : (x + 2 * y) % 4, At(x, y).type);
                // A cleared tile hides its sprite and shows its pickup holder, while every other
                // tile keeps the opposite.
                Assert.Equal(cleared, !Engine.Active().Contains(At(x, y).sprObj));
                Assert.Equal(cleared, Engine.Active().Contains(At(x, y).itemHolder));
            }
    }

    [Fact]
    public void ResetTilesRebuildsTheBoardAndPutsTheCursorBack()
    {
        Host host = Swapped();
        GameObject[] old = host.board.blocks;
        // resetTiles is delivered by message name, and one frame is run before checking.
        host.board.SendMessage("resetTiles");
        host.Run("-", 1);
        Assert.Equal(36, host.board.transform.childCount);
        for (int i = 0; i < 36; i++)
        {
            Assert.Same(host.board.transform, host.board.blocks[i].transform.parent);
            Assert.DoesNotContain(host.board.blocks[i], old);
        }
        // The cursor returns to column 0, row 0.
        Assert.Equal(new Vector2(0, 0), host.board.heroPosTile);
    }
}
