/*
 * Tile that sends the onReverse event when a Player-tagged object enters it, passing the object
 * and whether its MovementHandler reports isPlayer. It does not block, occupies one tile and
 * ignores exit, reset, activate and destroy.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ReversifierEntity : MonoBehaviour, Entity
{
    private bool _isActive;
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
        return EntityType.Reversifier;
    }
    
    public void reset()
    {
    }

    public void destroy()
    {
    }

    public void onEnteredTile(Vector3Int tile, GameObject obj)
    {
        if (obj.CompareTag("Player"))
        {
            //check for effects
            if (obj.GetComponent<PlayerMovement>() != null && !obj.GetComponent<PlayerMovement>().isReverse())
            {
                // The particle effect plays only for an object with a PlayerMovement that is not
                // already reversed; the event below is sent either way.
                this.transform.Find("Effect").GetComponent<ParticleSystem>().Play();
            }

            NineLivesEvents.onReverse(obj.GetComponent<MovementHandler>().isPlayer(), obj);
        }
    }

    public void onExitedTile(Vector3Int tile, GameObject obj)
    {
    }

    public void activate(bool active, bool isSolved)
    {
    }

    public bool isActive()
    {
        return this._isActive;
    }
}
