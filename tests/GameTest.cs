using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a clean engine, no events subscribed and fresh progress in a new temporary
/// folder, and plays the game through the example's scenes.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Host.reset();
        GameState.deleteInstance();
    }

    public void Dispose()
    {
        Host.reset();
        GameState.deleteInstance();
    }

    protected static GameManager gm => UnityEngine.Object.FindObjectOfType<GameManager>();
    protected static GameObject player => gm.player;
    protected static ProgressState progress => GameState.getInstance().progressState;

    /// <summary>
    /// Loads the area (its registered build, or the one given) with the base scene, and runs the
    /// frames until the first life has started.
    /// </summary>
    protected static void start(string area = "Area0", Action build = null, int lives = 0)
    {
        GameState.getInstance().progressState.totalLives = lives;
        World.start(area, build);
        Host.frames(2);
    }

    protected static void hold(KeyCode key, int frames)
    {
        Host.hold(key, true);
        Host.frames(frames);
        Host.hold(key, false);
        Host.frame();
    }

    protected static void press(KeyCode key)
    {
        Host.press(key);
        Host.frame();
    }

    /// <summary>
    /// Space kills the player; the next life starts after the death, the recording and the respawn.
    /// </summary>
    protected static void die()
    {
        press(KeyCode.Space);
        Host.run(1.5f);
    }

    /// <summary>
    /// A box collider standing on the object's tile: size wide and deep, height tall.
    /// </summary>
    protected static BoxCollider box(GameObject obj, float size, float height, bool trigger)
    {
        var box = obj.AddComponent<BoxCollider>();
        box.isTrigger = trigger;
        box.center = new Vector3(0, height / 2, 0);
        box.size = new Vector3(size, height, size);
        return box;
    }

    protected static Vector3Int tile(GameObject obj) => TileUtils.getTilePositionFromWorld(obj.transform.position);

    protected static Vector3Int tile(int x, int z) => new Vector3Int(x, 0, z);

    protected static string activeScene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
}
