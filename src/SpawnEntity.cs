/*
 * Spawn point tile that shows its fire child only while its own puzzle is the active one. It
 * occupies one tile, does not block and counts as active. Tile events, reset, activate and destroy
 * do nothing.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class SpawnEntity : MonoBehaviour, Entity
{
    public string puzzle;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public void destroy()
    {
    }
    public bool isBlocking(Vector3 pos)
    {
        return false;
    }

    public void activate(bool active, bool isSolved)
    {
    }

    public bool isActive()
    {
        return true;
    }

    public List<Vector3Int> getTilesOccupied()
    {
        List<Vector3Int> tiles = new List<Vector3Int>();
        tiles.Add(TileUtils.getTilePositionFromWorld(transform.position));
        return tiles;
    }

    public EntityType getType()
    {
        return EntityType.Spawn;
    }
    
    public void reset()
    {
    }

    public void onEnteredTile(Vector3Int tile, GameObject obj)
    {
    }

    public void onExitedTile(Vector3Int tile, GameObject obj)
    {
    }

    public void onActivatePuzzle(string puzzleId)
    {
        // Matching is exact and case-sensitive, and any other id turns the fire off.
        transform.Find("fire").gameObject.SetActive(puzzle.Equals(puzzleId));
    }
}
