/*
 * Blocks its single tile permanently: isBlocking returns true for any position, isActive returns
 * true, and the other Entity callbacks do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class WallEntity : MonoBehaviour, Entity {
    // Start is called before the first frame update
    void Start () {

    }

    // Update is called once per frame
    void Update () {

    }

    public void activate (bool active, bool isSolved) {

    }

    public bool isActive () {
        return true;
    }

    public void destroy () {

    }

    public bool isBlocking (Vector3 pos) {
        return true;
    }

    /// <summary>
    /// The one tile under its own transform position.
    /// </summary>
    public List<Vector3Int> getTilesOccupied () {
        var tilesOccupied = new List<Vector3Int> ();
        var position = TileUtils.getTilePositionFromWorld (transform.position);
        tilesOccupied.Add (position);
        return tilesOccupied;
    }

    public EntityType getType () {
        return EntityType.Wall;
    }

    public void reset () {

    }

    public void onEnteredTile (Vector3Int tile, GameObject obj) {

    }

    public void onExitedTile (Vector3Int tile, GameObject obj) {

    }

    void OnDrawGizmos () {

    }
}
