/*
 * Grid entity for the player. It blocks any position asked about, occupies the single tile under
 * it and reports itself as not active. Tile events, reset, activate and destroy do nothing.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PlayerEntity : MonoBehaviour, Entity
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void onEnteredTile(Vector3Int tile, GameObject obj)
    {
    }

    public void onExitedTile(Vector3Int tile, GameObject obj)
    {
    }

    public void destroy()
    {
        
    }
    
    /// <summary>
    /// Returns true for every position, so anything checking against this entity treats its tile as
    /// blocked.
    /// </summary>
    public bool isBlocking(Vector3 pos)
    {
        return true;
    }

    public List<Vector3Int> getTilesOccupied()
    {
        List<Vector3Int> tiles = new List<Vector3Int>();
        Vector3Int tile = TileUtils.getTilePositionFromWorld(transform.position);
        tiles.Add(tile);
        return tiles;
    }

    public EntityType getType()
    {
        return EntityType.Player;
    }

    public void reset()
    {
    }

    public void activate(bool active, bool isSolved)
    {
    }

    public bool isActive()
    {
        return false;
    }
}
