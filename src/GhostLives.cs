/*
 * Serializable data for recorded ghost runs, read by JsonUtility. A set of runs marks the index of
 * the player's own run, each run carries a reverse flag, and each step holds its type, points,
 * duration and death type.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

using Random = UnityEngine.Random;

[System.Serializable]
public class GhostLives
{
    public List<GhostMoveList> lives;
    public int active;
}

[System.Serializable]
public class GhostMoveList
{
    public List<GhostMove> moves;
    public bool reverse;
}

[System.Serializable]
public class GhostMove
{
    public MoveType type;
    public Vector3 attackDirection;
    public List<Vector3> movePoints;
    public float duration;
    public DeathType deathType;

    public float _startTime;

    public GhostMove()
    {
        // Construction time; end() stores the seconds elapsed since then in duration.
        _startTime = Time.realtimeSinceStartup;
        movePoints = new List<Vector3>();
    }

    public void end()
    {
        duration = Time.realtimeSinceStartup - _startTime;
    }

    public bool isOver(Vector3 pos, float time)
    {
        // Blink never ends by time; Attack, Idle and Leap end once time exceeds duration, and any
        // other type returns false.
        if (type == MoveType.Blink)
            return false;

        if (type == MoveType.Attack)
            return time > duration;
        
        if (type == MoveType.Idle)
            return time > duration;

        return type == MoveType.Leap && time > duration;
    }
}
