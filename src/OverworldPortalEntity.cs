/*
 * Shows one overworld portal tile as locked, open or completed, and reports when something steps
 * on or off it. reset reads the area's access and completion state through GameUtils. It then
 * switches the Effect, Coin, Lock and Coin/Count children and sets the label and sprite colors to
 * match. Start and activate both call reset, so the look is refreshed on each activation. Tile
 * entry and exit send the area's scene name with true or false on onAreaStepEntered; the portal
 * does not block and occupies the single tile under its position.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class OverworldPortalEntity : MonoBehaviour, Entity
{
    public int areaIndex;
    public Color successColor;
    // Start is called before the first frame update
    void Start()
    {
        reset();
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
        return EntityType.OverworldPortal;
    }
    
    /// <summary>
    /// An open area hides the coin cost and lock and shows the label and effect. Once the area is
    /// complete, sprite and label take successColor, otherwise white. A locked area hides label and
    /// effect and shows the coin count, for example "x3" when getCoinsNeeded returns 3.
    /// </summary>
    public void reset()
    {
        Transform effect = transform.Find("Effect");
        // Inactive children are searched too: a locked portal has hidden its label.
        TextMeshPro text = GetComponentInChildren<TextMeshPro>(true);
        SpriteRenderer spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        if (GameUtils.canAccessArea(areaIndex))
        {
            text.gameObject.SetActive(true);
            effect.gameObject.SetActive(true);
            transform.Find("Coin").gameObject.SetActive(false);
            transform.Find("Lock").gameObject.SetActive(false);
            
            text.outlineWidth = 0;
            if (GameUtils.isAreaComplete(areaIndex))
            {
                spriteRenderer.color = successColor;
                text.color = successColor;
            }
            else
            {
                spriteRenderer.color = Color.white;
                text.color = Color.white;
            }
        }
        else
        {
            effect.gameObject.SetActive(false);
            transform.Find("Coin").gameObject.SetActive(true);
            transform.Find("Lock").gameObject.SetActive(true);
            
            text.gameObject.SetActive(false);
            transform.Find("Coin/Count").GetComponent<TextMeshPro>().text = "x"+GameUtils.getCoinsNeeded(areaIndex);
        }
    }

    public void destroy()
    {
    }
    
    /// <summary>
    /// Any object arriving on the tile sends true here, and leaving sends false from onExitedTile.
    /// </summary>
    public void onEnteredTile(Vector3Int tile, GameObject obj)
    {
        NineLivesEvents.onAreaStepEntered.Invoke(GameUtils.getSceneName(areaIndex), true);
    }

    public void onExitedTile(Vector3Int tile, GameObject obj)
    {
        NineLivesEvents.onAreaStepEntered.Invoke(GameUtils.getSceneName(areaIndex), false);
    }

    public void activate(bool active, bool isSolved)
    {
        reset();
    }

    public bool isActive()
    {
        return true;
    }
}
