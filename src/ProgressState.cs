/*
 * Save data written as JSON to save.dat: ids of solved puzzles, collected coins and lives, the
 * current area, and the number of lives earned.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[System.Serializable]
public class ProgressState
{
    public List<string> solved;
    public List<string> coinsCollected;
    public List<string> livesCollected;
    public string area;
    public int progress;
    public int totalLives;

    public ProgressState()
    {
        solved = new List<string>();
        coinsCollected = new List<string>();
        livesCollected = new List<string>();
        progress = 0;
        totalLives = 0;
    }
}
