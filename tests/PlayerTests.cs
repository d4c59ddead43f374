/*
 * Drives the game on the GameTest fixture by holding keys for a number of frames and then reads
 * the player's tile, the tile-change events and the recorded lives. The tests check that walking
 * moves one tile at a time and stops at fixed limits. They check that a floor tile laid off the
 * map can be used in an area but not in a puzzle. They also check that a death becomes a past life
 * whose ghost replays the path, and that passing the area's life cap clears every life.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    [Fact]
    public void walkingMovesTileToTileAndStopsAtWallsAndTheMapsEdge()
    {
        start();
        var tiles = new List<Vector3Int>();
        NineLivesEvents.onMovedToNewTile += (from, to, obj) => tiles.Add(to);

        // Twenty frames of holding right end two tiles along, and the event list shows each new
        // tile once and in order: (1,0), then (2,0).
        hold(KeyCode.RightArrow, 20);
        Assert.Equal(tile(2, 0), tile(player));
        Assert.Equal(new[] { tile(1, 0), tile(2, 0) }, tiles);

        // Holding D or W far longer than needed still stops at (3,0) and then (3,5), so these are
        // the limits the walls and map edge impose.
        hold(KeyCode.D, 60);
        Assert.Equal(tile(3, 0), tile(player));

        hold(KeyCode.W, 120);
        Assert.Equal(tile(3, 5), tile(player));
    }

    [Fact]
    public void aFloorColliderOffTheTileMapAllowsTheStepOnlyOutsidePuzzles()
    {
        start("Area0", () =>
        {
            World.buildArea0();
            World.floorTile(World.node("Bridge").transform, -4, 0);
        });
        hold(KeyCode.LeftArrow, 60);
        Assert.Equal(tile(-4, 0), tile(player));

        // Both the engine and the game state are cleared so the puzzle run starts with nothing
        // left over from the Area0 run.
        Host.reset();
        GameState.deleteInstance();
        start("0_1", () =>
        {
            World.buildPuzzle0_1();
            World.floorTile(World.node("Bridge").transform, -2, 0);
        });
        // Inside the puzzle the same kind of extra floor at x = -2 is refused, so the player stops
        // one tile short at (-1,0).
        hold(KeyCode.LeftArrow, 60);
        Assert.Equal(tile(-1, 0), tile(player));
    }

    [Fact]
    public void aDeathRecordsTheLifeAndItsGhostWalksTheSamePath()
    {
        start(lives: 3);
        hold(KeyCode.RightArrow, 20);
        die();

        var life = Assert.Single(GameState.getInstance().pastLives);
        // The life starts at the origin and its last move is an Attack, while the player itself is
        // put back on (0,0) after dying.
        Assert.Equal(Vector3.zero, life[0].movePoints[0]);
        Assert.Equal(MoveType.Attack, life[life.Count - 1].type);
        Assert.Equal(tile(0, 0), tile(player));
        var ghost = gm.ghostParent.GetChild(0).gameObject;

        // One second of play takes the ghost to (2,0), where the life ended, with its hero/dead
        // child shown.
        Host.run(1f);
        Assert.Equal(tile(2, 0), tile(ghost));
        Assert.True(ghost.transform.Find("hero/dead").gameObject.activeSelf);
    }

    [Fact]
    public void reachingTheAreasLifeCapWipesEveryLife()
    {
        start(lives: 3);
        die();
        Assert.Single(GameState.getInstance().pastLives);

        // Area 0 allows one life, fewer than the three earned.
        die();
        Assert.Empty(GameState.getInstance().pastLives);
        Assert.Equal(0, gm.ghostParent.childCount);
    }
}
