/*
 * Decides whether an object hit by a barrier gets the nullified event. In normal levels, every
 * object with a MovementHandler except the player is nullified. In other levels, the player is
 * nullified, and so is any object that is not its parent's last child. The barrier sound plays on
 * every hit, even for objects with no handler.
 */
using System.Collections.Generic;
using UnityEngine;

public class NullifierEntity : MonoBehaviour, Entity
{
#region Member variables
   
    private List<Vector3Int> _tiles = new List<Vector3Int>();

#endregion
    // Start is called before the first frame update
    void Start()
    {
       
    }

    void Update()
    {
        
    }
    
    public void activate(bool active, bool isSolved)
    {
    }

    public bool isActive()
    {
        return false;
    }
    
    public bool isBlocking(Vector3 pos)
    {
        return false;
    }

    public List<Vector3Int> getTilesOccupied()
    {
        // Nothing in this class adds to _tiles, so the list is empty.
        return _tiles;
    }

    public EntityType getType()
    {
        return EntityType.Nullifier;
    }

    public void reset()
    {
    }

    public void destroy()
    {
    }

    public void onEnteredTile(Vector3Int tile, GameObject obj)
    {
        
    }

    public void onExitedTile(Vector3Int tile, GameObject obj)
    {
    }
    
    public void onNullifierHit(GameObject obj)
    {
        MovementHandler handler = obj.GetComponent<MovementHandler>();
        // Objects without a MovementHandler are not nullified but still play the sound.
        if (handler != null)
        {
            if (GameUtils.isNormalLevel())
            {
                if (!handler.isPlayer())
                {
                    NineLivesEvents.onNullified(obj);
                }
            }
            else
            {
                // For a parent with three children, the objects at indices 0 and 1 are nullified,
                // while the one at index 2 passes unless it is the player.
                if (handler.isPlayer() || obj.transform.GetSiblingIndex() != (obj.transform.parent.childCount - 1))
                {
                    NineLivesEvents.onNullified(obj);
                }
            }
        }

        AudioManager.playSFX(SFXType.Barrier);
    }
}
