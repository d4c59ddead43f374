using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Mice, cows, spike traps, turrets and water, each in a small puzzle "1_1" whose PuzzleBehaviour
/// activates its entities on every new life.
/// </summary>
public class HazardTests : GameTest
{
    static Transform puzzle(int maxX, int maxZ)
    {
        World.floor(-1, -1, maxX, maxZ);
        World.spawn("1_1", 0, 0);
        return World.node("1_1").AddComponent<PuzzleBehaviour>().transform;
    }

    /// <summary>
    /// A cow covering 3x3 tiles, awake within reach tiles of its own.
    /// </summary>
    static void cow(Transform parent, int x, int z, int reach)
    {
        var entity = World.entity("Cow", parent, x, z);
        var animal = World.node("AttackAnimal", entity.transform);
        animal.tag = "Animal";
        box(animal, 2.8f, 1, false);
        var body = World.node("Body", animal.transform).transform;
        foreach (var model in new[] { "cow", "cow_graze", "cow_attack", "cow_dead" })
            World.node(model, body);
        var cow = entity.AddComponent<AttackAnimalEntity>();
        cow.minT = new Vector3Int(-reach, 0, -reach);
        cow.maxT = new Vector3Int(reach, 0, reach);
    }

    static bool cowIsDead => GameObject.Find("1_1/Cow").transform.Find("AttackAnimal/Body/cow_dead").gameObject.activeSelf;

    static void spikes(Transform parent, int x, int z)
    {
        var trap = World.entity("Trap", parent, x, z);
        World.node("Spikes", World.node("Thin", trap.transform).transform);
        box(trap, 3, 1, true);
        trap.AddComponent<Plant2Entity>();
    }

    static DeathType lastDeath()
    {
        var life = Assert.Single(GameState.getInstance().pastLives);
        return life[life.Count - 1].deathType;
    }

    static bool playerDead => player.GetComponent<MovementHandler>().isDead();

    static void buildMice()
    {
        var mice = World.entity("Mice", puzzle(8, 2), 0, 0);
        var checkpoints = World.node("Checkpoints", mice.transform).transform;
        World.node("fx", World.node("A", checkpoints, 2, 0, 1).transform, active: false).AddComponent<ParticleSystem>();
        World.node("fx", World.node("F", checkpoints, 6, 0, 0).transform, active: false).AddComponent<ParticleSystem>();
        var mouse = World.node("m1", World.node("Animals", mice.transform).transform, 2, 0, 1);
        box(mouse, 0.5f, 0.5f, true);
        mouse.AddComponent<AnimalBehaviour>();
        var door = World.node("D1", World.node("Doors", mice.transform).transform, 8, 0, 0);
        World.node("door", door.transform).AddComponent<Renderer>();
        World.node("Text", door.transform).AddComponent<TextMeshPro>();
        var entity = mice.AddComponent<AnimalEntity>();
        entity.holderPrefab = Host.prefab("Holder", p => p.AddComponent<SpriteRenderer>());
        entity.animals = new List<AnimalModel>
        {
            new AnimalModel { animalId = "m1", startingCheckpoint = "A", checkpointId = "A", availableCheckpoints = new List<string>() },
        };
    }

    [Fact]
    public void miceFleeFromANearbyPlayerToAFarCheckpointAndCatchingThemAllSinksTheDoors()
    {
        start("1_1", buildMice);
        var mouse = GameObject.Find("1_1/Mice/Animals/m1");
        var door = GameObject.Find("1_1/Mice/Doors/D1");
        Assert.Equal("1", door.GetComponentInChildren<TextMeshPro>().text);

        // Two tiles from checkpoint A, the mouse runs to F, away from the player.
        hold(KeyCode.RightArrow, 10);
        Host.run(1f);
        Assert.Equal(tile(6, 0), tile(mouse));

        // Nearing F it flees back toward A, across the player, who catches it: caught, it never
        // arrives there.
        hold(KeyCode.RightArrow, 50);
        Host.run(2f);
        Assert.False(mouse.activeSelf);
        Assert.False(door.activeSelf);
        Assert.Equal("F", Object.FindObjectOfType<AnimalEntity>().animals[0].checkpointId);

        // With no other checkpoint allowed, a mouse has nowhere to flee and stays.
        Host.reset();
        GameState.deleteInstance();
        start("1_1", () =>
        {
            buildMice();
            Object.FindObjectOfType<AnimalEntity>().animals[0].availableCheckpoints.Add("A");
        });
        mouse = GameObject.Find("1_1/Mice/Animals/m1");
        hold(KeyCode.RightArrow, 10);
        Host.run(1f);
        Assert.Equal(tile(2, 1), tile(mouse));
    }

    [Fact]
    public void aDeadPlayerDoesNotCatchAMouseFleeingThroughIt()
    {
        start("1_1", buildMice);
        hold(KeyCode.RightArrow, 10);
        Host.run(1f);
        // Dead as the mouse flees from F back across it toward A.
        hold(KeyCode.RightArrow, 47);
        press(KeyCode.Space);
        Host.run(0.6f);
        var mouse = GameObject.Find("1_1/Mice/Animals/m1");
        Assert.True(mouse.activeSelf);
        Assert.Equal(tile(2, 1), tile(mouse));
    }

    static void buildCow()
    {
        var root = puzzle(6, 4);
        cow(root, 3, 0, 1);
        spikes(root, 3, 3);
    }

    [Fact]
    public void aCowRamsALivingPlayerInItsBoundsAndDiesChargingOntoSpikes()
    {
        start("1_1", buildCow, lives: 1);
        // Enabled again, the cow keeps its bounds; it charges half a second after it wakes.
        var cowObj = GameObject.Find("1_1/Cow");
        cowObj.SetActive(false);
        cowObj.SetActive(true);
        float woke = 0, charged = 0;
        var mover = player;
        NineLivesEvents.onMovedToNewTile += (from, to, obj) => woke = obj == mover && to == tile(2, 0) ? Time.time : woke;
        NineLivesEvents.onAttackAnimalStart += cow => charged = Time.time;
        hold(KeyCode.RightArrow, 22);
        Host.run(2f);
        Assert.InRange(charged - woke, 0.5f, 0.52f);
        Assert.Equal(DeathType.Ram, lastDeath());
        Assert.Equal(tile(0, 0), tile(player));
        Assert.False(cowIsDead);

        // Met from the spike trap's side, the cow's charge runs it onto the trap.
        Host.reset();
        GameState.deleteInstance();
        start("1_1", buildCow);
        hold(KeyCode.UpArrow, 15);
        hold(KeyCode.RightArrow, 22);
        Host.run(2f);
        Assert.True(cowIsDead);
        Assert.False(playerDead);
    }

    [Fact]
    public void inASolvedPuzzleCowsAndSpikeTrapsLetThePlayerBy()
    {
        // Through the cow's bounds, then onto the spike trap.
        progress.solved.Add("1_1");
        start("1_1", buildCow, lives: 1);
        hold(KeyCode.RightArrow, 22);
        Host.run(1f);
        hold(KeyCode.UpArrow, 25);
        Host.run(1f);
        Assert.Equal(tile(2, 2), tile(player));
        Assert.False(playerDead);
        Assert.Equal(tile(3, 0), tile(GameObject.Find("1_1/Cow")));
    }

    [Fact]
    public void aSpikeTrapKillsThePlayerSteppingOnItAndCoolsDownAfterKillingAGhost()
    {
        start("1_1", () => spikes(puzzle(7, 1), 3, 0), lives: 1);
        hold(KeyCode.RightArrow, 22);
        Host.run(1.5f);
        Assert.Equal(DeathType.Spike, lastDeath());

        // The ghost steps on the trap and dies; lowered, the trap lets the player cross.
        Host.run(0.5f);
        Assert.True(gm.ghostParent.GetChild(0).Find("hero/dead").gameObject.activeSelf);
        hold(KeyCode.RightArrow, 80);
        Assert.Equal(tile(6, 0), tile(player));
        Assert.False(playerDead);
        Assert.Equal(-1f, GameObject.Find("1_1/Trap/Thin").transform.localPosition.y);

        // A new life while the ghost's spike cycle runs: the ghost's next death cools the trap down
        // all the same, and the player crosses.
        Host.reset();
        GameState.deleteInstance();
        start("1_1", () => spikes(puzzle(7, 1), 3, 0), lives: 2);
        hold(KeyCode.RightArrow, 22);
        Host.run(2f);
        die();
        Host.run(0.5f);
        hold(KeyCode.RightArrow, 80);
        Assert.Equal(tile(6, 0), tile(player));
        Assert.False(playerDead);
    }

    static void turret(Transform parent, int x, int z)
    {
        var turret = World.entity<Plant1Entity>("Turret", parent, x, z);
        turret.dir = new Vector2Int(-1, 0);
        turret.time = 1.5f;
    }

    static void buildTurrets()
    {
        var root = puzzle(6, 4);
        var pellet = Host.prefab("Pellet", p =>
        {
            var hit = box(p, 0.2f, 0.2f, true);
            hit.center = new Vector3(0, 0.5f, 0);
            World.node("Explosion", p.transform, active: false);
            World.node("pellet", p.transform);
            p.AddComponent<PlantProj1Behaviour>();
        });
        World.node("Pool").AddComponent<ObjectPooler>().objectPrefab = new List<GameObject> { pellet };
        turret(root, 5, 2);
        turret(root, 5, 4);
        cow(root, 1, 4, 0);
    }

    [Fact]
    public void turretsFirePooledPelletsThatKillCowsAndThePlayerAndGoBackToThePool()
    {
        start("1_1", buildTurrets, lives: 2);
        Host.run(5f);
        Assert.True(cowIsDead);
        var pool = GameObject.Find("Pool").transform;
        // 40 fired, about 11 out at a time.
        Assert.InRange(pool.childCount, 2, 12);

        // Destroyed, the first turret comes back with the next life and fires again: into its line.
        var first = GameObject.Find("1_1/Turret");
        first.GetComponent<Plant1Entity>().destroy();
        die();
        Assert.True(first.activeSelf);
        hold(KeyCode.RightArrow, 38);
        hold(KeyCode.UpArrow, 25);
        Host.run(1.5f);
        var lives = GameState.getInstance().pastLives;
        Assert.Equal(2, lives.Count);
        Assert.Equal(DeathType.Shot, lives[1][lives[1].Count - 1].deathType);
    }

    // Four water tiles at x 2, flowing toward z 3, or toward z 0 when toOrigin.
    static void buildWater(bool toOrigin)
    {
        puzzle(1, 3);
        var water = World.entity("Water", null, 0, 0);
        var tiles = World.node("Tiles", water.transform).transform;
        for (int i = 0; i <= 3; i++)
        {
            var tile = World.node("Tile", tiles, 2, 0, toOrigin ? 3 - i : i);
            tile.tag = "Floor";
            World.node("Flow", tile.transform).AddComponent<ParticleSystem>();
        }
        water.AddComponent<WaterEntity>().isFlowing = true;
    }

    [Fact]
    public void walkingIntoWaterDrownsAndTheDrownedGhostCarriesThePlayerDownTheFlow()
    {
        start("1_1", () => buildWater(false), lives: 1);
        hold(KeyCode.RightArrow, 20);
        Host.run(3f);
        var life = Assert.Single(GameState.getInstance().pastLives);
        Assert.Equal(MoveType.Leap, life[life.Count - 1].type);
        Assert.Equal(tile(0, 0), tile(player));

        // The ghost leaps in and stays as a stepping stone, which drifts down the flow with the player.
        Host.run(2f);
        hold(KeyCode.RightArrow, 30);
        Assert.Equal(tile(2, 0), tile(player));
        Host.run(6f);
        Assert.Equal(tile(2, 3), tile(gm.ghostParent.GetChild(0).gameObject));
        Assert.Equal(tile(2, 3), tile(player));

        // A ghost drowned on the last tile of the flow stays there.
        Host.reset();
        GameState.deleteInstance();
        start("1_1", () => buildWater(true), lives: 1);
        hold(KeyCode.RightArrow, 20);
        Host.run(11f);
        Assert.Equal(tile(2, 0), tile(gm.ghostParent.GetChild(0).gameObject));
    }
}
