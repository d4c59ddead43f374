/*
 * Holds the shared run state: the recorded lives with parallel reverse flags, the replay index
 * used by undo, and the ProgressState that persists across sessions. ProgressState is read from
 * save.dat in persistentDataPath when the object is built and written back by saveToFile.
 * getInstance creates the instance on first use, and after deleteInstance the next call builds a
 * new one that reloads progress from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;


public class GameState
{
    public List<List<GhostMove>> pastLives;
    public List<bool> reverseLives;
    public ProgressState progressState;
    public Vector3Int spawnTile;
    static GameState _state;

    public static GameState getInstance()
    {
        if (_state == null)
        {
            _state = new GameState();
        }

        return _state;
    }

    public static void deleteInstance()
    {
        _state = null;
    }

    /// <summary>
    /// -10 means no life is being replayed.
    /// </summary>
    private int _replayLifeIndex = -10;

    public GameState()
    {
        pastLives = new List<List<GhostMove>>();
        reverseLives = new List<bool>();
        progressState = getProgressState();
    }

    public void saveToFile()
    {
        var fileName = Application.persistentDataPath + "/save.dat";
        File.WriteAllText(fileName, JsonUtility.ToJson(progressState));
    }

    /// <summary>
    /// A missing file, a null parse or an ArgumentException while parsing all leave a fresh
    /// ProgressState. The field is assigned here as well as returned.
    /// </summary>
    ProgressState getProgressState()
    {
        var fileName = Application.persistentDataPath + "/save.dat";
        progressState = new ProgressState();
        if (File.Exists(fileName))
        {
            try
            {
                var loaded = JsonUtility.FromJson<ProgressState>(File.ReadAllText(fileName));
                if (loaded != null)
                    progressState = loaded;
            }
            catch (ArgumentException)
            {
            }
        }

        return progressState;
    }

    /// <summary>
    /// Returns a new list holding the same GhostMove objects: adding or removing entries leaves the
    /// stored life alone, but edits to a move affect it.
    /// </summary>
    public List<GhostMove> getMovesAt(int i)
    {
        var moves = pastLives[i];
        var copyMoves = new List<GhostMove>();
        foreach (var pm in moves)
        {
            copyMoves.Add(pm);
        }

        return copyMoves;
    }

    public bool isReverseAt(int i)
    {
        return reverseLives.Count > i && reverseLives[i];
    }

    public void addLife(List<GhostMove> moves, bool reverse)
    {
        // At the cap, the new life is dropped and every stored life is cleared; with a cap of 3
        // and 3 lives, the fourth death empties both lists.
        if (pastLives.Count == getMaxLives(SceneManager.GetActiveScene().name))
        {
            pastLives.Clear();
            reverseLives.Clear();
            return;
        }

        pastLives.Add(moves);
        reverseLives.Add(reverse);
    }

    public int getMaxLives(string areaName)
    {
        // The lower of the area limit and the lives earned; an area limit of 9 with totalLives 4
        // gives 4.
        return Mathf.Min(GameUtils.getMaxLivesForArea(areaName), progressState.totalLives);
    }

    public void addTotalLife()
    {
        progressState.totalLives++;
        saveToFile();
    }
    
    public void killGhosts(int count = -1)
    {
        // -1 clears everything; any other count removes up to that many of the newest lives,
        // stopping when the lists are empty.
        if (count == -1)
        {
            pastLives.Clear();
            reverseLives.Clear();
            return;
        }

        for (int i = 0; i < count; i++)
        {
            if (pastLives.Count > 0)
            {
                pastLives.RemoveAt(pastLives.Count - 1);
                reverseLives.RemoveAt(reverseLives.Count - 1);
            }
        }
    }

    public int getLivesRemaining()
    {
        return getMaxLives(SceneManager.GetActiveScene().name) - pastLives.Count;
    }

    public void setReplayLife(int index)
    {
        _replayLifeIndex = index;
    }

    public int getReplayLife()
    {
        return _replayLifeIndex;
    }
}
