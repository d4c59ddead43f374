/*
 * Builds small puzzle and area scenes in code, then drives them with held keys, deaths and
 * simulated time to check step plates and doors, caged plates, orb carrying, nullifier barriers,
 * reversed lives, lifts and rune portals. Each test passes a builder to start, and later asserts
 * on transforms, colours, progress and the active scene. A die() call ends the current life, and
 * the following checks expect that life to be replayed by a ghost, so most tests record one life
 * and then act alongside its ghost. The helpers stepPart and pathColor look things up under the
 * scene's single StepEntity.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class PuzzleTests : GameTest
{
    // Puzzle "0_1" (one life) with a StepEntity: ids S* are plates, C* plates with a cage, D* doors;
    // plates come first so Steps, Paths and stepModels share their indices.
    static void stepPuzzle(params (string id, int x, int z, string conditions)[] models)
    {
        World.floor(-1, -1, 5, 1);
        World.spawn("0_1", 0, 0);
        var puzzle = World.node("0_1").AddComponent<PuzzleBehaviour>();
        // The first test expects opening D1 to add "0_1" to progress.solved.
        puzzle.exitDoor = "D1";
        var root = World.entity("StepEntity", puzzle.transform, 0, 0).transform;
        Transform steps = World.node("Steps", root).transform, doors = World.node("Doors", root).transform,
            paths = World.node("Paths", root).transform;
        var list = new List<StepEntityModel>();
        foreach (var (id, x, z, conditions) in models)
        {
            // The first letter of an id picks the branch. "D1" becomes a door under Doors with an
            // inactive Effect child. Any other id becomes a plate under Steps and adds one Path
            // sprite, so the nth plate matches the nth Paths child.
            bool door = id[0] == 'D';
            var obj = World.node(id, door ? doors : steps, x, 0, z);
            obj.AddComponent<Renderer>();
            if (door)
                World.node("Effect", obj.transform, active: false);
            else
            {
                obj.AddComponent<StepBehaviour>();
                World.node("Path", paths).AddComponent<SpriteRenderer>();
                // The Cage child is what the caged-plate test reads at Steps/C2/Cage.
                if (id[0] == 'C')
                    World.node("Cage", obj.transform);
            }
            list.Add(new StepEntityModel
            {
                id = id, type = door ? StepType.Door : StepType.Step,
                conditionSteps = new List<string>(conditions.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)),
            });
        }
        var entity = root.gameObject.AddComponent<StepEntity>();
        // The tests expect a lit path and plate to take this red, while an unlit path stays white.
        entity.pathColor = Color.red;
        entity.stepModels = list;
    }

    /// <summary>
    /// FindObjectOfType returns one StepEntity, and the path is relative to it, e.g. "Steps/S1" or
    /// "Doors/D1".
    /// </summary>
    static Transform stepPart(string path) => Object.FindObjectOfType<StepEntity>().transform.Find(path);

    /// <summary>
    /// i counts Paths children in build order, which matches the plate order in the stepPuzzle
    /// list.
    /// </summary>
    static Color pathColor(int i) => stepPart("Paths").GetChild(i).GetComponent<SpriteRenderer>().color;

    /// <summary>
    /// Returns the object itself after box(obj, 1, 1, true), so callers can keep chaining
    /// AddComponent. The nullifier test later resizes the BoxCollider this leaves on it.
    /// </summary>
    static GameObject trigger(GameObject obj) => box(obj, 1, 1, true).gameObject;

    [Fact]
    public void aGhostAndThePlayerOnBothPlatesOpenTheExitDoorWhichSolvesThePuzzleAndReturnsToTheArea()
    {
        // S1 at (1,0) and S2 at (0,1) are both conditions of the door D1 at (4,0), and a single
        // life means the second life plays beside one ghost.
        start("0_1", () => stepPuzzle(("S1", 1, 0, ""), ("S2", 0, 1, ""), ("D1", 4, 0, "S1 S2")), lives: 1);
        // Ten frames to the right put the player on S1 at (1,0) before the life is ended.
        hold(KeyCode.RightArrow, 10);
        die();
        Host.run(1f);

        // The ghost stands on S1: its path and plate light up, but the door needs S2 too.
        Assert.Equal(Color.red, pathColor(0));
        Assert.Equal(Color.white, pathColor(1));
        Assert.Equal(Color.red, stepPart("Steps/S1").GetComponent<Renderer>().material.color);
        Assert.Equal(0f, stepPart("Doors/D1").localPosition.y);
        Assert.Empty(progress.solved);

        // The new life steps up onto S2 at (0,1) while the ghost replays its walk onto S1, so both
        // conditions hold at once.
        hold(KeyCode.UpArrow, 10);
        Host.run(0.5f);
        Assert.Equal(Color.red, pathColor(1));
        // The door sinks to -1.9, compared to three decimals, within half a second of both plates
        // being pressed.
        Assert.Equal(-1.9f, stepPart("Doors/D1").localPosition.y, 3);
        Assert.Equal(new[] { "0_1" }, progress.solved);

        // Two more seconds after solving, the scene has changed back to Area0.
        Host.run(2f);
        Assert.Equal("Area0", activeScene);
    }

    [Fact]
    public void aSolvedStepPuzzleKeepsItsDoorsOpenAndNeverBlocks()
    {
        // Kept in a variable so the same scene can be rebuilt after the reset.
        System.Action build = () => stepPuzzle(("S1", 2, 1, ""), ("D1", 3, 0, "S1"));
        start("0_1", build);
        // Unsolved, the closed door at (3,0) stops the player.
        hold(KeyCode.RightArrow, 60);
        // The plate S1 at (2,1) is off the player's row, so the player stops at (2,0), next to the
        // door.
        Assert.Equal(tile(2, 0), tile(player));

        // Host and GameState are cleared, and "0_1" is then marked solved before the second start,
        // so the puzzle begins already solved.
        Host.reset();
        GameState.deleteInstance();
        progress.solved.Add("0_1");
        start("0_1", build);
        // Solved, the door sinks, the paths are coloured and the player walks through.
        Host.run(0.5f);
        Assert.Equal(-1.9f, stepPart("Doors/D1").localPosition.y, 3);
        Assert.Equal(Color.red, pathColor(0));
        hold(KeyCode.RightArrow, 60);
        // (5,0) is the floor's far edge. Walking past an already solved door leaves the scene at
        // "0_1".
        Assert.Equal(tile(5, 0), tile(player));
        Assert.Equal("0_1", activeScene);
    }

    [Fact]
    public void aCagedPlateKeepsItsCageUntilItsConditionsArePressed()
    {
        // The condition names a plate later in the list.
        start("0_1", () => stepPuzzle(("C2", 1, 0, "S1"), ("S1", 0, 1, ""), ("D1", 4, 0, "C2")));
        Host.run(0.5f);
        // A cage at height 0 is raised, and the next check shows it blocks the plate at (1,0): the
        // player stays on (0,0).
        Assert.Equal(0f, stepPart("Steps/C2/Cage").localPosition.y);
        hold(KeyCode.RightArrow, 10);
        Assert.Equal(tile(0, 0), tile(player));

        // Standing on S1 meets C2's condition: the cage sinks.
        hold(KeyCode.UpArrow, 10);
        Host.run(0.3f);
        // Within 0.3 seconds of S1 being pressed, the cage is at -1.
        Assert.Equal(-1f, stepPart("Steps/C2/Cage").localPosition.y);
    }

    // Puzzle "0_1": an orb at (1,0), its slot at (3,0) and the door D1 at (4,0) that the slot opens.
    static void orbPuzzle()
    {
        World.floor(-1, -1, 5, 1);
        World.spawn("0_1", 0, 0);
        var puzzle = World.node("0_1").AddComponent<PuzzleBehaviour>();
        // No node named "Exit" is built in this scene.
        puzzle.exitDoor = "Exit";
        var root = World.entity("OrbEntity", puzzle.transform, 0, 0).transform;
        trigger(World.node("O1", World.node("Orbs", root).transform, 1, 0, 0)).AddComponent<Orb>();
        trigger(World.node("SL1", World.node("Slots", root).transform, 3, 0, 0)).AddComponent<Slot>();
        World.node("D1", World.node("Doors", root).transform, 4, 0, 0);
        World.node("Path", World.node("Paths", root).transform).AddComponent<SpriteRenderer>();
        // D1 is linked to the single slot SL1, so filling that slot is what the test expects to
        // lower the door.
        root.gameObject.AddComponent<OrbEntity>().orbDoors = new List<OrbDoor>
        {
            new OrbDoor { id = "D1", slots = new List<string> { "SL1" } },
        };
    }

    [Fact]
    public void thePlayerAndThenItsGhostCarryTheOrbAtHalfSpeedIntoTheSlotWhichOpensTheDoor()
    {
        start("0_1", orbPuzzle, lives: 1);
        // An orb changes hands at most every two seconds, counted from the start.
        Host.run(2f);
        var orb = Object.FindObjectOfType<Orb>().transform;
        var entity = Object.FindObjectOfType<OrbEntity>().transform;
        var door = entity.Find("Doors/D1");

        // The player picks up the orb at (1,0), and the orb is reparented under the player.
        hold(KeyCode.RightArrow, 5);
        Assert.Equal(player.transform, orb.parent);
        float x = player.transform.position.x;
        hold(KeyCode.RightArrow, 10);
        // Ten frames while carrying cover 0.4 units, which the test name calls half speed.
        Assert.Equal(0.4f, player.transform.position.x - x, 3);

        hold(KeyCode.RightArrow, 40);
        Host.run(0.6f);
        // The orb ends exactly on the slot's position, the door is down to -1.2, and the single
        // path takes the (0.4, 0.8, 1) colour.
        Assert.Equal(new Vector3(3, 0, 0), orb.position);
        Assert.Equal(-1.2f, door.localPosition.y, 3);
        Assert.Equal(new Color(0.4f, 0.8f, 1), entity.Find("Paths/Path").GetComponent<SpriteRenderer>().color);

        // The next life starts over; the ghost picks the orb up and fills the slot again.
        die();
        // Death resets the orb to its start at (1,0) and the door to its closed height of 0.5.
        Assert.Equal(new Vector3(1, 0, 0), orb.position);
        Assert.Equal(0.5f, door.localPosition.y);
        // Four seconds give the ghost time to redo the recorded pickup, walk and drop.
        Host.run(4f);
        Assert.Equal(new Vector3(3, 0, 0), orb.position);
        Assert.Equal(-1.2f, door.localPosition.y, 3);

        // A puzzle disabled while the player carries the orb takes the orb back, and its weight.
        Host.reset();
        GameState.deleteInstance();
        start("0_1", orbPuzzle);
        Host.run(2f);
        hold(KeyCode.RightArrow, 5);
        // Deactivating the entity while the orb is carried must clear the player's carrying state.
        Object.FindObjectOfType<OrbEntity>().gameObject.SetActive(false);
        Assert.False(player.GetComponent<PlayerMovement>().isCarryingOrb());
    }

    // Area "Area0" (one life): a floor from (-1,-1) to (4,2) with the spawn at the origin.
    static void area()
    {
        World.floor(-1, -1, 4, 2);
        World.spawn("", 0, 0);
    }

    [Fact]
    public void aNullifierBarrierLetsThePlayerPassButCancelsItsGhost()
    {
        start("Area0", () =>
        {
            area();
            // The barrier sits at (2,0) under a NullifierEntity, and its trigger is squeezed to
            // 0.2 wide in x.
            var barrier = World.node("Barrier", World.entity<NullifierEntity>("Nullifier", null, 2, 0).transform);
            barrier.AddComponent<Renderer>();
            barrier.AddComponent<NullifierBehaviour>();
            trigger(barrier).GetComponent<BoxCollider>().size = new Vector3(0.2f, 1, 1);
        }, lives: 1);
        hold(KeyCode.RightArrow, 35);
        // The player crosses the barrier at (2,0) and stops at (3,0).
        Assert.Equal(tile(3, 0), tile(player));

        die();
        // The ghost is fetched right after death so the same object can be checked once it has
        // been cancelled.
        var ghost = gm.ghostParent.GetChild(0).gameObject;
        Host.run(2f);
        Assert.False(ghost.activeSelf);
        // The ghost is deactivated on the barrier's tile, (2,0), instead of reaching (3,0).
        Assert.Equal(tile(2, 0), tile(ghost));
    }

    [Fact]
    public void aReversifiedLifeIsReplayedBackwardsByItsGhost()
    {
        start("Area0", () =>
        {
            area();
            World.node("Effect", World.entity<ReversifierEntity>("Reversifier", null, 1, 0).transform)
                .AddComponent<ParticleSystem>();
        }, lives: 1);
        hold(KeyCode.RightArrow, 20);
        // Walking over the reversifier at (1,0) starts its particle effect.
        Assert.True(Object.FindObjectOfType<ParticleSystem>().isPlaying);

        die();
        // Life index 0, the one just ended, is recorded as reversed.
        Assert.True(GameState.getInstance().isReverseAt(0));
        var ghost = gm.ghostParent.GetChild(0).gameObject;
        Host.run(1f);
        // Backwards the ghost walks from where the life ended to the spawn, and does not die.
        Assert.Equal(tile(0, 0), tile(ghost));
        Assert.False(ghost.transform.Find("hero/dead").gameObject.activeSelf);
    }

    [Fact]
    public void steppingIntoTheLiftsTriggerRaisesThePillarHoldsItAndLowersIt()
    {
        start("Area0", () =>
        {
            area();
            // The lift stands at (2,0), and its trigger child sits at local x -1, i.e. on tile
            // (1,0).
            var lift = World.entity<LiftEntity>("Lift", null, 2, 0).transform;
            World.node("default", World.node("Pillar", lift).transform);
            World.node("DustEffect", lift, active: false);
            trigger(World.node("Trigger", lift, -1, 0, 0)).AddComponent<LiftBehaviour>();
        });
        var lift = Object.FindObjectOfType<LiftEntity>().transform;
        var pillar = lift.Find("Pillar");
        var dust = lift.Find("DustEffect").gameObject;

        hold(KeyCode.RightArrow, 10);
        // The dust effect is on while the pillar moves.
        Assert.True(dust.activeSelf);
        Host.run(2.6f);
        // By 2.6 seconds the pillar has reached 3.26 and the dust has stopped.
        Assert.Equal(3.26f, pillar.localPosition.y, 3);
        Assert.False(dust.activeSelf);
        // Stepping out and back in during the hold starts no second run.
        Host.run(0.3f);
        // Leaving and re-entering the trigger puts the player back on (1,0) while the pillar is
        // held up.
        hold(KeyCode.LeftArrow, 10);
        hold(KeyCode.RightArrow, 10);
        Assert.Equal(tile(1, 0), tile(player));
        Host.run(0.5f);
        Assert.Equal(3.26f, pillar.localPosition.y, 3);
        Assert.False(dust.activeSelf);
        Host.run(2f);
        // After the hold ends, the pillar is lowered back to 0 without dust.
        Assert.Equal(0f, pillar.localPosition.y, 3);
        Assert.False(dust.activeSelf);
    }

    [Fact]
    public void aFullRuneCircleLightsThePortalWhichSavesBeamsUpAndTravelsToTheOverworld()
    {
        start("Area0", () =>
        {
            area();
            var rune = World.node("Rune");
            var steps = World.node("PuzzleSteps", rune.transform).transform;
            // Two rune steps at (1,0) and (0,1), each with a Highlights/Light child; the portal
            // gate has one mark, M1 or M2, per step.
            foreach (var (x, z) in new[] { (1, 0), (0, 1) })
            {
                var step = trigger(World.node("Step", steps, x, 0, z));
                step.AddComponent<RuneBehaviour>();
                World.node("Light", World.node("Highlights", step.transform).transform);
            }
            // The gate sits at (-1,1), a tile the player reaches from the second step by moving
            // left.
            var gate = trigger(World.node("Gate", World.node("Portal", rune.transform).transform, -1, 0, 1));
            var marks = World.node("Highlights", gate.transform).transform;
            World.node("M1", marks);
            World.node("M2", marks);
            World.node("Active", gate.transform);
            World.node("Beam", gate.transform);
            gate.AddComponent<RunePortalBehaviour>();
            rune.AddComponent<RuneEntity>();
        }, lives: 1);
        var portal = Object.FindObjectOfType<RunePortalBehaviour>().transform;
        int beams = 0;
        // Counts beam-up events, so the test can check that entering the gate twice travels only
        // once.
        NineLivesEvents.onBeamUp += () => beams++;

        hold(KeyCode.RightArrow, 10);
        // Standing on the first step lights only the first mark.
        Assert.True(portal.Find("Highlights/M1").gameObject.activeSelf);
        Assert.False(portal.Find("Highlights/M2").gameObject.activeSelf);
        die();
        Host.run(1f);
        // After the death only the ghost holds a step, so the portal is still not active.
        Assert.False(portal.Find("Active").gameObject.activeSelf);

        // The ghost holds the first step, the player takes the second.
        hold(KeyCode.UpArrow, 10);
        Assert.True(portal.Find("Active").gameObject.activeSelf);

        // Entering twice travels once.
        hold(KeyCode.LeftArrow, 10);
        hold(KeyCode.RightArrow, 8);
        hold(KeyCode.LeftArrow, 8);
        Host.run(1f);
        Assert.True(portal.Find("Beam").gameObject.activeSelf);
        // While beaming, the player is hidden and the save file already records progress 1.
        Assert.False(player.activeSelf);
        var saved = File.ReadAllText(Application.persistentDataPath + "/save.dat");
        Assert.Equal(1, JsonUtility.FromJson<ProgressState>(saved).progress);

        Host.run(1.5f);
        Assert.Equal("Overworld", activeScene);
        Assert.True(player.activeSelf);
        // The player is shown again in the Overworld, and exactly one beam-up was raised.
        Assert.Equal(1, beams);
    }
}
