/*
 * Checks progress that outlives a single life or scene by building small worlds with World
 * helpers, driving them with keys and Host frames, and reading GameState, the progress data and
 * scene objects. The lives list is fetched from the GameState singleton on every read, so after
 * deleteInstance a test sees whatever the game reloads, including from save.dat. Each test starts
 * in a named area with a given number of earned lives, because the area's limit and the lives
 * earned together decide how many past lives survive.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ProgressTests : GameTest
{
    /// <summary>
    /// A property rather than a field, so each read goes to the current instance and never to a
    /// list from before a reset.
    /// </summary>
    static System.Collections.Generic.List<System.Collections.Generic.List<GhostMove>> lives => GameState.getInstance().pastLives;

    static void dieAfter(KeyCode key, int frames)
    {
        hold(key, frames);
        die();
    }

    [Fact]
    public void undoDropsTheNewestLivesAndReplayReRecordsAPastLife()
    {
        // Area 2 allows three lives.
        start("Area2", World.buildArea0, lives: 3);
        dieAfter(KeyCode.RightArrow, 10);
        dieAfter(KeyCode.UpArrow, 10);
        var first = lives[0];

        // Backspace opens the undo dialog; the test then calls the dialog directly instead of
        // clicking.
        press(KeyCode.Backspace);
        Assert.True(gm.undoDialog.activeSelf);
        // Undoing 1 drops the newest of the two lives, leaving the very list object of the first
        // life and one ghost for it.
        gm.undoDialog.GetComponent<UndoDialog>().undo(1);
        Host.frame();
        Assert.False(gm.undoDialog.activeSelf);
        Assert.Same(first, Assert.Single(lives));
        Assert.Equal(1, gm.ghostParent.childCount);

        dieAfter(KeyCode.UpArrow, 10);
        // Counting back from the newest of two lives, 1 is the first: only earlier lives play.
        gm.undoDialog.GetComponent<UndoDialog>().replay(1);
        Host.frame();
        // While replaying from the first life, no ghost is spawned, because only lives before it
        // play.
        Assert.Equal(0, gm.ghostParent.childCount);
        // The new death re-records the first life instead of adding one: two lives again, lives[0]
        // a new list whose second move point has negative z from walking down.
        dieAfter(KeyCode.DownArrow, 10);
        Assert.Equal(2, lives.Count);
        Assert.NotSame(first, lives[0]);
        Assert.True(lives[0][1].movePoints[0].z < 0);
        Assert.Equal(2, gm.ghostParent.childCount);
    }

    [Fact]
    public void theLifeCapIsTheSmallerOfTheAreasLimitAndTheLivesEarned()
    {
        // Area2 allows three lives but only two are earned, so the cap is min(3, 2) = 2: two
        // deaths keep two lives and the third wipes them all.
        start("Area2", World.buildArea0, lives: 2);
        dieAfter(KeyCode.RightArrow, 5);
        dieAfter(KeyCode.RightArrow, 5);
        Assert.Equal(2, lives.Count);
        dieAfter(KeyCode.RightArrow, 5);
        Assert.Empty(lives);
    }

    /// <summary>
    /// An area with no spawn point, holding a floor and a single puzzle tile two rows below the
    /// origin that leads to puzzle "0_1".
    /// </summary>
    static void areaWithoutSpawn()
    {
        World.floor(-3, -3, 5, 5);
        World.entity<PuzzleEntity>("PuzzleTile", null, 0, -2).puzzleId = "0_1";
    }

    [Fact]
    public void returnOnAPuzzleTileEntersItAndSolvingItReturnsToThePuzzleTile()
    {
        start("Area0", areaWithoutSpawn);
        // Twenty-five frames down reach the puzzle tile at (0,-2), where Return then loads the
        // puzzle.
        hold(KeyCode.DownArrow, 25);
        press(KeyCode.Return);
        Host.run(1f);
        Assert.Equal("0_1", activeScene);
        Assert.Equal(tile(0, 0), tile(player));
        // Return pressed again inside the puzzle does not load it a second time.
        press(KeyCode.Return);
        Host.run(1f);
        Assert.Single(Object.FindObjectsOfType<PuzzleBehaviour>());

        // Walking right solves the puzzle. After two seconds the game is back in Area0 on the
        // puzzle tile with "0_1" marked solved, and the id is written into save.dat.
        hold(KeyCode.RightArrow, 25);
        Host.run(2f);
        Assert.Equal("Area0", activeScene);
        Assert.Equal(tile(0, -2), tile(player));
        Assert.Empty(Object.FindObjectsOfType<PuzzleBehaviour>());
        Assert.Contains("0_1", progress.solved);
        Assert.Contains("0_1", File.ReadAllText(Host.persistentDataPath + "/save.dat"));
    }

    [Fact]
    public void allCoinsLeaveTheAreaForTheOverworldWhosePortalLeadsBackAndWhichLeavesForTheMenu()
    {
        start("Area1", () =>
        {
            World.floor(-3, -3, 5, 5);
            for (int i = 1; i <= 3; i++)
            {
                // Three coins on (1,0), (2,0) and (3,0) with ids c1_1 to c1_3; collecting all of
                // them sends the player to the Overworld.
                var coin = World.entity<LifeEntity>("Coin", null, i, 0);
                coin.type = CollectibleType.Coin;
                coin.id = "c1_" + i;
            }
        });
        hold(KeyCode.RightArrow, 40);
        Host.run(1.5f);
        Assert.Equal("Overworld", activeScene);
        Assert.Equal(3, progress.coinsCollected.Count);

        // A few steps right then Return in the Overworld lead back to Area0, and leaving Area0's
        // Overworld by the leave-area event ends in MenuScene.
        hold(KeyCode.RightArrow, 10);
        press(KeyCode.Return);
        Host.run(1.5f);
        Assert.Equal("Area0", activeScene);

        Host.run(1f);
        NineLivesEvents.travelToArea("Overworld");
        Host.run(1f);
        NineLivesEvents.onLeaveArea();
        Assert.Equal("MenuScene", activeScene);
    }

    [Fact]
    public void theSaveFileKeepsProgressAndAMissingOrBrokenOneGivesFreshProgress()
    {
        // Each test starts with no save file, so progress begins empty.
        var file = Host.persistentDataPath + "/save.dat";
        Assert.False(File.Exists(file));
        Assert.Empty(progress.solved);

        progress.solved.Add("0_1");
        progress.coinsCollected.Add("c0_1");
        progress.totalLives = 2;
        progress.progress = 3;
        GameState.getInstance().saveToFile();
        // Dropping the instance after saving forces the next progress read to load save.dat, so
        // the equal values show a full round trip.
        GameState.deleteInstance();
        Assert.Equal(new[] { "0_1" }, progress.solved);
        Assert.Equal(new[] { "c0_1" }, progress.coinsCollected);
        Assert.Equal(2, progress.totalLives);
        Assert.Equal(3, progress.progress);

        // The JSON is cut off mid-array; reloading from it gives fresh, empty progress instead of
        // an error.
        File.WriteAllText(file, "{\"solved\": [");
        GameState.deleteInstance();
        Assert.Empty(progress.solved);
        Assert.Equal(0, progress.totalLives);
    }

    [Fact]
    public void pathsGoRoundBlockedTilesOverTheFloorOnly()
    {
        start();
        var em = Object.FindObjectOfType<EntityManager>();
        // The way from (3,0) to (5,0) goes round the blocked (4,0) in four steps that end on the
        // target, and a target that cannot be reached over the floor gives an empty list.
        var path = em.calculatePath(tile(3, 0), tile(5, 0));
        Assert.Equal(4, path.Count);
        Assert.DoesNotContain(tile(4, 0), path);
        Assert.Equal(tile(5, 0), path[path.Count - 1]);
        Assert.Empty(em.calculatePath(tile(0, 0), tile(9, 0)));
    }
}
