/*
 * Puzzle floor tile that reports player steps under its puzzleId. It does not block, occupies the
 * one tile under it and counts as active; reset, activate and destroy do nothing.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PuzzleEntity : MonoBehaviour, Entity
{
    public String puzzleId;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public bool isBlocking(Vector3 pos)
    {
        return false;
    }

    public List<Vector3Int> getTilesOccupied()
    {
        List<Vector3Int> tiles = new List<Vector3Int>();
        tiles.Add(TileUtils.getTilePositionFromWorld(transform.position));
        return tiles;
    }

    public EntityType getType()
    {
        return EntityType.PuzzleTile;
    }
    
    public void reset()
    {
        
    }

    public void destroy()
    {
    }

    public void onEnteredTile(Vector3Int tile, GameObject obj)
    {
        // Only objects with a MovementHandler whose isPlayer returns true are reported. Entry
        // sends true and exit sends false through onPuzzleStepEntered.
        if (obj.GetComponent<MovementHandler>() != null && obj.GetComponent<MovementHandler>().isPlayer())
        {
            NineLivesEvents.onPuzzleStepEntered(puzzleId,true);
        }
    }

    public void onExitedTile(Vector3Int tile, GameObject obj)
    {
        if (obj.GetComponent<MovementHandler>() != null && obj.GetComponent<MovementHandler>().isPlayer())
        {
            NineLivesEvents.onPuzzleStepEntered(puzzleId,false);
        }
    }

    public void activate(bool active, bool isSolved)
    {
    }

    public bool isActive()
    {
        return true;
    }
}
