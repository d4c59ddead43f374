/*
 * Runs a lift pillar that rises on toggleLift and comes back down by itself. reset sinks the
 * pillar's "default" child by ELEVATION, and runLift raises the pillar by the same 3.26, so a
 * raised pillar puts that child back at its authored height. The cycle has four phases: dust for 1
 * s, rise for 1.5 s, hold for 1.5 s, then lower for 1.5 s. toggleLift does nothing until the whole
 * cycle has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class LiftEntity : MonoBehaviour, Entity
{
    private const float ELEVATION = 3.26f;

    private bool _isRaised;
    private bool _isMoving;
    
    void Start()
    {
        reset();
    }

    // Update is called once per frame
    void Update()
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
        // Each child counts as an occupied tile, whatever that child is.
        for (int i = 0; i < transform.childCount; i++)
        {
            Vector3 opos = transform.GetChild(i).position;
            Vector3Int tpos = TileUtils.getTilePositionFromWorld(opos);
            tiles.Add(tpos);
        }

        return tiles;
    }

    public EntityType getType()
    {
        return EntityType.Lift;
    }

    public void reset()
    {
        transform.GetChild(0).Find("default").localPosition = new Vector3(0, -ELEVATION, 0);
        _isRaised = false;
    }

    public void toggleLift()
    {
        if (!_isMoving && !_isRaised)
            StartCoroutine(runLift());
    }

    IEnumerator runLift()
    {
        _isMoving = true;
            
        Transform pillar = transform.GetChild(0);
        Transform dust = transform.Find("DustEffect");
        dust.gameObject.SetActive(true);
        yield return new WaitForSeconds(1.0f);
        // The lift is marked raised as soon as the rise starts, not when it ends.
        _isRaised = true;
        pillar.transform.DOLocalMoveY(ELEVATION, 1.5f);
        yield return new WaitForSeconds(1.5f);
        dust.gameObject.SetActive(false);
        // _isMoving is cleared during the hold, but _isRaised stays true, so toggles are still
        // ignored.
        _isMoving = false;
            
        //max time withouth solution
        yield return new WaitForSeconds(1.5f);

        _isMoving = true;
        dust.gameObject.SetActive(true);
        pillar.transform.DOLocalMoveY(0, 1.5f);
        yield return new WaitForSeconds(1.5f);
        dust.gameObject.SetActive(false);
        _isMoving = false;
        // Only here, after lowering, can a new cycle start.
        _isRaised = false;

    }
}
