using System.Collections.Generic;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part: the scenes and prefabs the engine would load, built through the stand-in's Host.
/// Scenes: a base scene with the game's managers, camera and player; the area "Area0", its puzzle
/// "0_1", the "Overworld" and an empty "MenuScene".
/// </summary>
public static class World
{
    public const int FLOOR_LAYER = 9;

    public static GameObject node(string name, Transform parent = null, float x = 0, float y = 0, float z = 0, bool active = true)
    {
        var obj = new GameObject(name);
        if (parent != null)
            obj.transform.SetParent(parent, false);
        obj.transform.localPosition = new Vector3(x, y, z);
        obj.SetActive(active);
        return obj;
    }

    /// <summary>
    /// An entity root tagged DynamicEntity, as EntityManager looks them up.
    /// </summary>
    public static GameObject entity(string name, Transform parent, float x, float z)
    {
        var obj = node(name, parent, x, 0, z);
        obj.tag = "DynamicEntity";
        return obj;
    }

    public static T entity<T>(string name, Transform parent, float x, float z) where T : Component
    {
        return entity(name, parent, x, z).AddComponent<T>();
    }

    /// <summary>
    /// StaticEntities/Tiles with a floor tile (tag Floor, layer 9, box top at y 0) on each tile of
    /// the rectangle.
    /// </summary>
    public static Transform floor(int minX, int minZ, int maxX, int maxZ)
    {
        var tiles = node("Tiles", node("StaticEntities").transform).transform;
        for (int x = minX; x <= maxX; x++)
            for (int z = minZ; z <= maxZ; z++)
                floorTile(tiles, x, z);
        return tiles;
    }

    public static GameObject floorTile(Transform tiles, int x, int z)
    {
        var tile = node("Tile", tiles, x, 0, z);
        tile.tag = "Floor";
        tile.layer = FLOOR_LAYER;
        var box = tile.AddComponent<BoxCollider>();
        box.center = new Vector3(0, -0.5f, 0);
        box.size = Vector3.one;
        return tile;
    }

    public static SpawnEntity spawn(string puzzle, float x, float z)
    {
        var spawn = entity<SpawnEntity>("Spawn", null, x, z);
        spawn.puzzle = puzzle;
        node("fire", spawn.transform, active: false);
        return spawn;
    }

    /// <summary>
    /// A mover as MovementHandler expects it: first child hero/{default,dead,sword}, a dust child,
    /// a box collider, tagged Player.
    /// </summary>
    static GameObject mover(GameObject obj)
    {
        obj.tag = "Player";
        var hero = node("hero", obj.transform);
        node("default", hero.transform).AddComponent<Renderer>();
        node("dead", hero.transform, active: false);
        node("sword", hero.transform, active: false);
        var box = obj.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 0.5f, 0);
        box.size = new Vector3(0.5f, 1, 0.5f);
        var handler = obj.AddComponent<MovementHandler>();
        handler.dust = node("Dust", obj.transform, active: false);
        handler.splash = _splash;
        handler.splat = _splat;
        return obj;
    }

    static GameObject _ghostPrefab;
    static GameObject _splash;
    static GameObject _splat;

    static void makePrefabs()
    {
        _splash = Host.prefab("Splash", p => node("Particles", p.transform).AddComponent<ParticleSystem>());
        _splat = Host.prefab("Splat", p => { });
        _ghostPrefab = Host.prefab("Ghost", p => mover(p).AddComponent<GhostMovement>());
    }

    /// <summary>
    /// The base scene: managers, audio, camera rig, player, ghost parent, undo dialog and intro mask.
    /// It is loaded additively after an area, since EntityManager's Awake reads the area's tiles.
    /// </summary>
    public static void buildBase()
    {
        var player = mover(node("Player"));
        player.AddComponent<PlayerMovement>();
        player.AddComponent<MoveRecorder>();
        player.AddComponent<NavMeshAgent>();
        var ghostParent = node("Ghosts").transform;

        var undo = node("UndoDialog", active: false);
        undo.AddComponent<UndoDialog>();
        var intro = node("IntroMask", active: false);
        intro.AddComponent<Image>();
        node("Text", intro.transform).AddComponent<TextMeshProUGUI>();

        var managers = node("GameManager");
        var audio = managers.AddComponent<AudioManager>();
        audio.musicSource = managers.AddComponent<AudioSource>();
        audio.sfxSource = managers.AddComponent<AudioSource>();
        audio.music = AudioClip.Create("music", 1, 1, 44100, false);
        audio.sfxClips = new List<AudioClip>();
        foreach (var name in System.Enum.GetNames(typeof(SFXType)))
            audio.sfxClips.Add(AudioClip.Create(name, 1, 1, 44100, false));

        var em = managers.AddComponent<EntityManager>();
        em.player = player;
        em.ghostParent = ghostParent;
        var gm = managers.AddComponent<GameManager>();
        gm.player = player;
        gm.ghostPrefab = _ghostPrefab;
        gm.ghostParent = ghostParent;
        gm.undoDialog = undo;
        gm.introMask = intro;
        gm.playerMat = new Material(Shader.Find("player"));

        var vcam = node("VirtualCamera").AddComponent<CinemachineVirtualCamera>();
        var cam = node("Main Camera");
        cam.AddComponent<Camera>();
        cam.AddComponent<CinemachineBrain>();
        cam.AddComponent<CameraMovement>().virtualCam = vcam.gameObject;
        cam.AddComponent<PinchAndZoomBehaviour>();
    }

    /// <summary>
    /// Area 0: a floor from (-3,-3) to (5,5), the spawn at the origin, an extra life two tiles to
    /// the right, a wall at (4,0) and the tile of puzzle "0_1" at (0,-2).
    /// </summary>
    public static void buildArea0()
    {
        floor(-3, -3, 5, 5);
        spawn("", 0, 0);
        entity<WallEntity>("Wall", null, 4, 0);
        entity<PuzzleEntity>("PuzzleTile", null, 0, -2).puzzleId = "0_1";
        var life = entity<LifeEntity>("Life", null, 2, 0);
        life.type = CollectibleType.Life;
        life.id = "l0_1";
    }

    /// <summary>
    /// Puzzle "0_1": a plate at (2,0) opens the exit door at (4,0), which solves the puzzle.
    /// </summary>
    public static void buildPuzzle0_1()
    {
        floor(-1, -1, 5, 1);
        spawn("0_1", 0, 0);
        var puzzle = node("0_1").AddComponent<PuzzleBehaviour>();
        puzzle.exitDoor = "D1";
        var step = entity("StepEntity", puzzle.transform, 0, 0);
        var steps = node("Steps", step.transform).transform;
        var plate = node("S1", steps, 2, 0, 0);
        plate.AddComponent<Renderer>();
        plate.AddComponent<StepBehaviour>();
        var door = node("D1", node("Doors", step.transform).transform, 4, 0, 0);
        door.AddComponent<Renderer>();
        node("Effect", door.transform, active: false);
        node("Path", node("Paths", step.transform).transform).AddComponent<SpriteRenderer>();
        var stepEntity = step.AddComponent<StepEntity>();
        stepEntity.pathColor = Color.red;
        stepEntity.stepModels = new List<StepEntityModel>
        {
            new StepEntityModel { id = "S1", type = StepType.Step, conditionSteps = new List<string>() },
            new StepEntityModel { id = "D1", type = StepType.Door, conditionSteps = new List<string> { "S1" } },
        };
    }

    /// <summary>
    /// The Overworld: a floor, the spawn and the portal to area 0 one tile to the right.
    /// </summary>
    public static void buildOverworld()
    {
        floor(-2, -2, 2, 2);
        spawn("", 0, 0);
        var portal = entity("Portal0", null, 1, 0);
        node("Label", portal.transform).AddComponent<TextMeshPro>();
        node("Effect", portal.transform);
        node("Sprite", portal.transform).AddComponent<SpriteRenderer>();
        node("Count", node("Coin", portal.transform).transform).AddComponent<TextMeshPro>();
        node("Lock", portal.transform);
        portal.AddComponent<OverworldPortalEntity>().areaIndex = 0;
    }

    /// <summary>
    /// Registers every scene and prefab, loads the area, then the base scene additively, and makes
    /// the area the active scene, as the engine's start would. A build given for the area replaces
    /// the registered one.
    /// </summary>
    public static void start(string area = "Area0", System.Action build = null)
    {
        Host.setLayer("Floor", FLOOR_LAYER);
        makePrefabs();
        Host.registerScene("Base", buildBase);
        Host.registerScene("Area0", buildArea0);
        Host.registerScene("0_1", buildPuzzle0_1);
        Host.registerScene("Overworld", buildOverworld);
        Host.registerScene("MenuScene", () => { });
        if (build != null)
            Host.registerScene(area, build);
        var scene = SceneManager.LoadScene(area, new LoadSceneParameters(LoadSceneMode.Additive));
        SceneManager.LoadScene("Base", new LoadSceneParameters(LoadSceneMode.Additive));
        SceneManager.SetActiveScene(scene);
    }
}
