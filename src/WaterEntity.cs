/*
 * Handles water where non-player objects that fall in become floating platforms. drown registers
 * such an object as a Drowned record. In still water the platform stays put. In flowing water,
 * flowRoutine moves it tile by tile in the order of the Tiles children after a 4 second delay.
 * Objects entering a tile with a platform that has not stopped are snapped onto it and carried,
 * and they cannot leave while it flows. A new life or activation clears all records.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// State for one drowned object: where it is heading, who rides it, and whether it has stopped or
/// is moving.
/// </summary>
public class Drowned {
    public GameObject obj;
    public Vector3 nextPos;
    public List<GameObject> carrying;
    public bool stop;
    public float startTime;
    public bool flowing;

    public Drowned () {
        carrying = new List<GameObject> ();
        // Uses real time, so the 4 second delay in flowRoutine ignores Time.timeScale.
        startTime = Time.realtimeSinceStartup;
    }
}
public class WaterEntity : MonoBehaviour, Entity {

    List<Drowned> drownedObj = new List<Drowned> ();
    public bool isFlowing;
    /// <summary>
    /// Flow order follows the child order of Tiles: index 0 is the start and the last entry is the
    /// end.
    /// </summary>
    List<Vector3Int> flowTiles = new List<Vector3Int> ();

    void Start () {
        if (isFlowing) {
            var tiles = transform.Find ("Tiles");
            for (int i = 0; i < tiles.childCount; i++) {
                var pos = TileUtils.getTilePositionFromWorld (tiles.GetChild (i).position);
                flowTiles.Add (pos);

                //set angle
                if (i < tiles.childCount - 1) {
                    var posNext = TileUtils.getTilePositionFromWorld (tiles.GetChild (i + 1).position);
                    var module = tiles.GetChild (i).GetComponentInChildren<ParticleSystem> ().velocityOverLifetime;
                    if (pos.z == posNext.z) {
                        module.y = 0.3f * (posNext.x - pos.x);
                    } else {
                        module.x = 0.3f * (posNext.z - pos.z);
                    }
                }
            }

            StartCoroutine (flowRoutine ());
        }
    }

    private void OnEnable () {
        NineLivesEvents.onStartNewLife += reset;
    }

    private void OnDisable () {
        NineLivesEvents.onStartNewLife -= reset;
    }

    // Update is called once per frame
    void Update () {

    }

    /// <summary>
    /// Water never blocks; the walkable check in EntityManager decides whether the tile can be
    /// entered.
    /// </summary>
    public bool isBlocking (Vector3 pos) {
        return false;
    }

    public List<Vector3Int> getTilesOccupied () {

        var tiles = transform.Find ("Tiles");

        var tilesOccupied = new List<Vector3Int> ();
        for (int i = 0; i < tiles.childCount; i++) {
            var pos = TileUtils.getTilePositionFromWorld (tiles.GetChild (i).position);
            tilesOccupied.Add (pos);
        }
        return tilesOccupied;
    }

    public EntityType getType () {
        return EntityType.Water;
    }

    public void reset () {
        drownedObj.Clear ();
        Debug.Log ("Reset called in drowned Obj");
    }

    public void destroy () {

    }

    /// <summary>
    /// Only living objects with a MovementHandler are picked up, and only by a platform that has
    /// not stopped. The object is added to the riders once and moved to the platform's position.
    /// </summary>
    public void onEnteredTile (Vector3Int tile, GameObject obj) {

        Drowned drowned = null;
        if (obj.GetComponent<MovementHandler> () != null && !obj.GetComponent<MovementHandler> ().isDead ()) {
            drowned = getDrownedInTile (tile);
        }

        if (drowned != null && !drowned.stop) {

            if (!drowned.carrying.Contains (obj)) {
                drowned.carrying.Add (obj);

            }
            obj.transform.position = drowned.obj.transform.position;
        }

    }

    /// <summary>
    /// Riders are released only while the platform is not flowing.
    /// </summary>
    public void onExitedTile (Vector3Int tile, GameObject obj) {

        var drowned = getDrownedInTile (tile);

        if (drowned != null && !drowned.flowing) {

            if (drowned.carrying.Contains (obj)) {
                drowned.carrying.Remove (obj);

            }
        }

    }

    public void activate (bool active, bool isSolved) {
        reset ();
    }

    public bool isActive () {
        return true;

    }

    /// <summary>
    /// A water tile can be stood on only where a drowned object sits.
    /// </summary>
    public bool canStepOnTile (Vector3Int tile) {
        return getDrownedInTile (tile) != null;
    }

    public void drown (GameObject obj) {

        // Players are never turned into platforms.
        if (!obj.GetComponent<MovementHandler> ().isPlayer ()) {

            Drowned drowned = new Drowned ();
            drowned.obj = obj;
            // In still water the platform stops at once, so it never flows and never picks up
            // riders in onEnteredTile.
            drowned.stop = !isFlowing;
            // nextPos starts at the object's own spot, so the first pass of flowRoutine finds it
            // already there and chooses the next tile, or stops it on the last one.
            if (isFlowing) {
                drowned.nextPos = drowned.obj.transform.position;
            }

            //add drowned obj
            drownedObj.Add (drowned);
        }
    }

    /// <summary>
    /// Returns 0 when the position is on no flow tile, which then aims the object at the tile at
    /// index 1.
    /// </summary>
    private int getIndexInFlowTiles (Vector3 pos) {
        var tilePos = TileUtils.getTilePositionFromWorld (pos);

        int index = 0;
        for (int i = 0; i < flowTiles.Count; ++i) {
            if (flowTiles[i].x == tilePos.x && flowTiles[i].y == tilePos.y && flowTiles[i].z == tilePos.z) {
                index = i;
                break;
            }
        }
        return index;
    }

    /// <summary>
    /// Matches by each object's current tile and returns the first hit.
    /// </summary>
    private Drowned getDrownedInTile (Vector3Int tile) {
        foreach (var drowned in drownedObj) {
            var tilePos = TileUtils.getTilePositionFromWorld (drowned.obj.transform.position);
            if (tilePos.x == tile.x && tilePos.y == tile.y && tilePos.z == tile.z) {
                return drowned;
            }
        }
        return null;
    }

    /// <summary>
    /// Runs every frame. Each platform that is not stopped, still exists and is at least 4 s old is
    /// marked flowing and moved until it is within 0.1 of nextPos. On arrival it targets the next
    /// flow tile. If a stopped platform holds that tile, this one stops behind it; if a moving
    /// platform holds it, this one waits a frame. At the last tile it stops.
    /// </summary>
    IEnumerator flowRoutine () {
        while (true) {
            for (int i = 0; i < drownedObj.Count; ++i) {
                var d = drownedObj[i];
                if (!d.stop && d.obj != null && (Time.realtimeSinceStartup - d.startTime >= 4f)) {
                    stopFlowing (d, false);
                    var pos = d.obj.transform.position;

                    if (Vector3.Distance (pos, d.nextPos) > 0.1f) {
                        moveDrowned (d);
                    } else {
                        //find next tile index
                        int index = getIndexInFlowTiles (pos);

                        if (index < flowTiles.Count - 1) {
                            var nextTile = flowTiles[index + 1];
                            //check if there's a drowned in that position
                            var otherDrowned = getDrownedInTile (nextTile);
                            if (otherDrowned != null) {

                                if (otherDrowned.stop) {
                                    stopFlowing (d, true);

                                }
                            } else { // continue to the next tile
                                var nextPos = TileUtils.getWorldPosFromTile (nextTile);
                                nextPos = new Vector3 (nextPos.x, pos.y, nextPos.z);
                                d.nextPos = nextPos;

                                moveDrowned (d);

                            }
                        } else {
                            //this is the last tile
                            stopFlowing (d, true);

                        }

                    }
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// b true stops the platform and b false marks it flowing. Riders with PlayerMovement are told
    /// they are carried only while it flows.
    /// </summary>
    private void stopFlowing (Drowned d, bool b) {

        d.stop = b;
        d.flowing = !b;

        foreach (var gObj in d.carrying) {
            if (gObj.GetComponent<PlayerMovement> () != null) {
                gObj.GetComponent<PlayerMovement> ().carry (!b);
            }

        }
    }

    /// <summary>
    /// Moves the platform and its riders toward nextPos at one unit per second using
    /// Time.deltaTime, and reports each rider's new position to its MovementHandler.
    /// </summary>
    void moveDrowned (Drowned d) {

        var obj = d.obj;
        Vector3 dir = (d.nextPos - obj.transform.position).normalized;
        obj.transform.position += dir * Time.deltaTime;
        for (int i = 0; i < d.carrying.Count; ++i) {
            var gObj = d.carrying[i];
            Vector3 pos = gObj.transform.position + dir * Time.deltaTime;
            gObj.transform.position = pos;
            gObj.GetComponent<MovementHandler> ().onMovedTo (pos);

        }
    }
}
