/*
 * Global event hub: each static delegate field is raised by calling it like a method, and
 * listeners join and leave with += and -=. Raising runs every listener in the order they
 * subscribed, synchronously on the caller's thread, and a listener that throws stops the ones
 * after it. The fields are static, so a listener stays referenced across scene loads until it
 * unsubscribes, which is why PlayerMovement pairs += in OnEnable with -= in OnDisable.
 */
using System;
using UnityEngine;

/// <summary>
/// The game's events. Each starts as an empty delegate, so raising one nobody listens to is harmless.
/// </summary>
public static class NineLivesEvents
{
    /// <summary>
    /// Only += and -= keep the empty delegate in place; assigning with = would drop every earlier
    /// listener.
    /// </summary>
    public static Action onStartNewLife = delegate { };
    public static Action onResetGame = delegate { };
    public static Action onCleanStart = delegate { };
    /// <summary>
    /// UndoDialog raises this with the chosen life count and false for undo, true for replay.
    /// </summary>
    public static Action<int, bool> onUndo = delegate { };
    public static Action<bool> onShowUndo = delegate { };
    public static Action<GameObject, DeathType> onKill = delegate { };
    public static Action<DeathType> onDie = delegate { };
    public static Action<GameObject> onDrown = delegate { };
    public static Action onFall = delegate { };
    public static Action<GameObject> onNullified = delegate { };
    public static Action<bool, GameObject> onReverse = delegate { };
    public static Action<Vector3, Vector3> onMoved = delegate { };
    public static Action<Vector3Int, Vector3Int, GameObject> onMovedToNewTile = delegate { };
    public static Action<Entity, bool> onPositionUpdated = delegate { };
    public static Action onChangeSpawnTile = delegate { };
    public static Action<string, bool> onPuzzleStepEntered = delegate { };
    public static Action<string, bool> onAreaStepEntered = delegate { };
    public static Action<string> onPuzzleSolved = delegate { };
    public static Action onEnterArea = delegate { };
    public static Action onLeaveArea = delegate { };
    public static Action<string> travelToArea = delegate { };
    public static Action onChangeScene = delegate { };
    public static Action<string> onNewAreaLoaded = delegate { };
    public static Action onBeamUp = delegate { };
    public static Action onOutro = delegate { };
    public static Action<CollectibleType> onCollectibleCollected = delegate { };
    public static Action<string, bool> onShowNotification = delegate { };
    public static Action<GameObject, GameObject> onOrbCollision = delegate { };
    public static Action<GameObject, bool> toggleOrb = delegate { };
    public static Action<GameObject> onAttackAnimalStart = delegate { };
    public static Action<GameObject> onAttackAnimalFinished = delegate { };
    public static Action<GameObject> onAttackAnimalKilled = delegate { };
}
