/*
 * Keeps a tile-indexed map of dynamic entities and a set of walkable floor tiles, answers movement
 * questions against them, and passes tile enter and exit events from the player and ghosts to the
 * entities on those tiles. Awake and onNewArea rebuild both maps from the scene. onPosUpdated
 * re-indexes an entity that has moved. Puzzle activation runs on each new life and area load: one
 * puzzle is switched on and the others off. calculatePath searches the same walkable set using the
 * same movement check, and keeps its last result for gizmo drawing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EntityManager : MonoBehaviour {

    public GameObject player;
    public Transform ghostParent;

    /// <summary>
    /// Each tile maps to every entity covering it, so one tile can hold several entities and an
    /// entity spanning several tiles appears in several lists.
    /// </summary>
    private Dictionary<Vector3Int, List<Entity>> _entities;
    private PuzzleBehaviour[] _puzzles;

    /// <summary>
    /// Used as a set: keys are Floor tiles under StaticEntities/Tiles plus water tiles, and the
    /// stored value is never read.
    /// </summary>
    private Dictionary<Vector3Int, bool> _walkableTiles = new Dictionary<Vector3Int, bool> (new Vector3IntComparer ());
    /// <summary>
    /// Last result of calculatePath, drawn by OnDrawGizmos.
    /// </summary>
    private List<Vector3Int> _path = new List<Vector3Int> ();
    /// <summary>
    /// Compared with the next activated id to decide whether onChangeSpawnTile fires.
    /// </summary>
    private string _activePuzzleId = "";

    void Awake () {
        // The dictionary must exist before refreshEntities fills it, so this order matters.
        _entities = new Dictionary<Vector3Int, List<Entity>> (new Vector3IntComparer ());
        _puzzles = FindObjectsOfType<PuzzleBehaviour> ();

        createWalkableTileSet ();
        refreshEntities ();
    }

    // Update is called once per frame
    void Update () {

    }

    private void OnEnable () {
        NineLivesEvents.onStartNewLife += onReset;
        NineLivesEvents.onMovedToNewTile += onNewTile;
        NineLivesEvents.onPositionUpdated += onPosUpdated;
        NineLivesEvents.onNullified += onNullified;
        NineLivesEvents.onNewAreaLoaded += onNewArea;
    }

    private void OnDisable () {
        NineLivesEvents.onStartNewLife -= onReset;
        NineLivesEvents.onMovedToNewTile -= onNewTile;
        NineLivesEvents.onPositionUpdated -= onPosUpdated;
        NineLivesEvents.onNullified -= onNullified;
        NineLivesEvents.onNewAreaLoaded -= onNewArea;
    }

    /// <summary>
    /// Rebuilds both maps for the newly loaded scene content, then runs the same puzzle activation
    /// as a new life.
    /// </summary>
    private void onNewArea (string areaName) {
        _entities.Clear ();
        _puzzles = FindObjectsOfType<PuzzleBehaviour> ();
        createWalkableTileSet ();
        refreshEntities ();
        onReset ();
    }

    /// <summary>
    /// A tile holding entities is passable unless one of them blocks at pos, and its list is
    /// returned even when passable so the caller can inspect it. A tile with no entities is
    /// passable only if it is walkable floor. Example: a wall's tile returns false with its list,
    /// an empty Floor tile returns true with null, and an empty non-floor tile returns false with
    /// null.
    /// </summary>
    public bool canMove (Vector3 pos, out List<Entity> entity) {
        //check by tiles
        var tilePos = TileUtils.getTilePositionFromWorld (pos);
        if (_entities.ContainsKey (tilePos)) {
            entity = _entities[tilePos];
            var isBlocking = false;
            foreach (var e in entity) {
                isBlocking |= e.isBlocking (pos);
            }
            return !isBlocking;
        } else if (_walkableTiles.ContainsKey (tilePos)) {
            entity = null;
            return true;
        }
        entity = null;
        return false;
    }

    /// <summary>
    /// Returns the live list stored in the map, or null when no entity covers that tile.
    /// </summary>
    public List<Entity> getEntity (Vector3 pos) {
        var tilePos = TileUtils.getTilePositionFromWorld (pos);
        if (_entities.ContainsKey (tilePos)) {
            return _entities[tilePos];
        }
        return null;
    }

    public string getActivePuzzleId () {
        return _activePuzzleId;
    }

    /// <summary>
    /// Called when an entity's tiles change. The player and each ghost first get exit callbacks
    /// from the entities on their tile. The entity is then removed from every list and re-added at
    /// its current tiles. Last, they get enter callbacks, so an entity that moved onto or off
    /// someone sees the change. After a reset the object list stays empty and only the re-indexing
    /// happens.
    /// </summary>
    private void onPosUpdated (Entity entity, bool isAfterReset) {
        //check if player is in this entity
        var objStanding = new List<GameObject> ();

        if (!isAfterReset) {
            objStanding.Add (player);

            //check if any ghost in this entity
            for (int i = 0; i < ghostParent.childCount; i++) {
                objStanding.Add (ghostParent.GetChild (i).gameObject);
            }
        }

        //check if any of the objects is standing in the previous position of the entity
        foreach (var obj in objStanding) {
            var objTilePos = TileUtils.getTilePositionFromWorld (obj.transform.position);
            exitTile (objTilePos, obj);
        }

        // Removing from every tile list, not just the old tiles, means the entity's previous
        // position need not be known.
        foreach (var position in _entities) {
            for (int i = 0; i < position.Value.Count; ++i) {
                if (position.Value[i] == entity) {
                    position.Value.RemoveAt (i);
                }
            }
        }

        foreach (var position in entity.getTilesOccupied ()) {
            if (!_entities.ContainsKey (position)) {
                _entities.Add (position, new List<Entity> ());
            }
            _entities[position].Add (entity);
        }

        //check if any object should enter in the new position of the entity
        foreach (var obj in objStanding) {
            var objTilePos = TileUtils.getTilePositionFromWorld (obj.transform.position);
            enterTile (objTilePos, obj);
        }
    }

    private void refreshEntities () {
        // Every object tagged DynamicEntity is expected to carry an Entity component.
        var dynamicEntities = GameObject.FindGameObjectsWithTag ("DynamicEntity");
        foreach (var obj in dynamicEntities) {
            var entity = obj.GetComponent<Entity> ();
            var tiles = entity.getTilesOccupied ();
            foreach (var tile in tiles) {
                if (!_entities.ContainsKey (tile)) {
                    var list = new List<Entity> ();
                    _entities.Add (tile, list);
                }
                _entities[tile].Add (entity);
            }
        }
    }

    /// <summary>
    /// The puzzle activated is whichever PuzzleBehaviour FindObjectOfType returns, identified by
    /// its GameObject name.
    /// </summary>
    private void onReset () {
        var activePuzzle = FindObjectOfType<PuzzleBehaviour> ();
        if (activePuzzle != null) {
            activatePuzzle (activePuzzle.name);
        }
    }

    /// <summary>
    /// The named puzzle is switched on only while its id is absent from the solved list, and every
    /// other puzzle is switched off. Example: if the solved list holds the named id, every puzzle
    /// gets activate(false).
    /// </summary>
    private void activatePuzzle (string puzzleId) {

        var progressState = GameState.getInstance ().progressState;
        var isSolved = progressState.solved.Contains (puzzleId);

        foreach (var puzzle in _puzzles) {
            if (puzzle.name.Equals (puzzleId)) {
                puzzle.activate (!isSolved);
            } else {
                puzzle.activate (false);
            }
        }
        // The spawn-change event fires only when the id differs from the previous one, so
        // resetting within the same puzzle keeps the spawn tile.
        var isSpawnChange = !_activePuzzleId.Equals (puzzleId);
        _activePuzzleId = puzzleId;

        if (isSpawnChange) {
            NineLivesEvents.onChangeSpawnTile ();
        }
    }

    /// <summary>
    /// Exit runs before enter, so an entity spanning both tiles counts the object out and then back
    /// in.
    /// </summary>
    private void onNewTile (Vector3Int prevTilePos, Vector3Int tilePos, GameObject obj) {
        exitTile (prevTilePos, obj);
        enterTile (tilePos, obj);
    }

    /// <summary>
    /// The object leaves its current tile without entering another.
    /// </summary>
    private void onNullified (GameObject obj) {
        Debug.Log ("On nullified " + obj.name);
        var pos = TileUtils.getTilePositionFromWorld (obj.transform.position);
        exitTile (pos, obj);
    }

    private void exitTile (Vector3Int tilePos, GameObject obj) {
        if (_entities.ContainsKey (tilePos)) {
            foreach (var entity in _entities[tilePos]) {
                entity.onExitedTile (tilePos, obj);
            }
        }
    }

    private void enterTile (Vector3Int tilePos, GameObject obj) {
        if (_entities.ContainsKey (tilePos)) {
            foreach (var entity in _entities[tilePos]) {
                entity.onEnteredTile (tilePos, obj);
            }
        }
    }

    /// <summary>
    /// Requires an object at StaticEntities/Tiles in the scene.
    /// </summary>
    private void createWalkableTileSet () {
        var walkable = GameObject.Find ("StaticEntities/Tiles").transform;
        _walkableTiles.Clear ();

        addToWalkableTiles (walkable);

        //workaround add water
        var waters = FindObjectsOfType<WaterEntity> ();
        // Water tile children are added as well, so water counts as floor for canMove and
        // calculatePath.
        if (waters != null) {
            foreach (var water in waters) {
                var tiles = water.transform.Find ("Tiles");
                addToWalkableTiles (tiles);
            }
        }

    }

    /// <summary>
    /// Only direct children tagged Floor count, and duplicate positions are skipped.
    /// </summary>
    private void addToWalkableTiles (Transform tiles) {
        for (int i = 0; i < tiles.childCount; i++) {
            var tile = tiles.GetChild (i);
            if (tile.gameObject.CompareTag ("Floor")) {
                var position = TileUtils.getTilePositionFromWorld (tile.position);
                if (!_walkableTiles.ContainsKey (position)) {
                    _walkableTiles.Add (position, true);
                }
            }
        }
    }

    /// <summary>
    /// Searches from source to dest over walkable tiles. Q is first-in first-out, and a tile is
    /// queued again whenever it gets a lower score. A tile's score is its predecessor's score plus
    /// the step cost plus its Manhattan distance to dest, and prevs records that predecessor. The
    /// loop ends when a dequeued tile matches dest in x and z, when the queue empties, or after
    /// 10000 iterations.
    /// </summary>
    public List<Vector3Int> calculatePath (Vector3Int source, Vector3Int dest) {
        var Q = new List<Vector3Int> ();
        var prevs = new Dictionary<Vector3Int, Vector3Int> (new Vector3IntComparer ());
        var dist = new Dictionary<Vector3Int, int> ();

        dist.Add (source, TileUtils.getManhattanDistance (source, dest));
        Q.Add (source);
        prevs.Add (source, source);

        var steps = 0;
        while (Q.Count > 0 && steps < 10000) {
            steps++;
            Vector3Int u = Q[0];
            Q.RemoveAt (0);

            if (u.x == dest.x && u.z == dest.z) {
                break;
            }

            var neighbours = getNeighbours (u);
            foreach (var n in neighbours) {
                if (_walkableTiles.ContainsKey (n)) {
                    // Example: with source (0,0,0), dest (2,0,0) and free floor between them,
                    // source scores 2, (1,0,0) scores 2+1+1=4, and (2,0,0) scores 4+1+0=5.
                    var alt = (dist[u] + getCost (n) + TileUtils.getManhattanDistance (n, dest));
                    if (!dist.ContainsKey (n) || dist[n] > alt) {
                        if (!dist.ContainsKey (n)) {
                            dist.Add (n, alt);
                            prevs.Add (n, u);

                        }
                        dist[n] = alt;
                        Q.Add (n);
                        prevs[n] = u;
                    }
                }
            }

        }

        // Walks prevs back from dest, stopping at a tile whose x and z match source or after 1000
        // steps. Source is left out and dest is kept, so the example yields (1,0,0),(2,0,0). If
        // dest never got a prevs entry, the result is empty.
        var last = dest;
        steps = 0;
        var pathLocal = new List<Vector3Int> ();
        while (prevs.ContainsKey (last) && steps < 1000) {
            steps++;
            if (last.x == source.x && last.z == source.z) {
                break;
            }
            pathLocal.Add (last);
            last = prevs[last];
        }
        pathLocal.Reverse ();
        _path = pathLocal;
        return pathLocal;
    }

    /// <summary>
    /// Only the four orthogonal neighbours in x and z, at the same y, are considered. Each must be
    /// walkable and pass canMove, so tiles with a blocking entity are skipped.
    /// </summary>
    List<Vector3Int> getNeighbours (Vector3Int pos) {
        List<Vector3Int> nList = new List<Vector3Int> ();
        List<Entity> entityObj;
        for (int x = -1; x <= 1; ++x) {
            for (int z = -1; z <= 1; ++z) {
                if (x == 0 && z == 0) {
                    continue;
                }
                if (x != 0 && z != 0) {
                    continue;
                }
                var n = pos + new Vector3Int (x, 0, z);
                if (_walkableTiles.ContainsKey (n) && canMove (TileUtils.getWorldPosFromTile (n), out entityObj)) {
                    nList.Add (n);
                }
            }
        }
        return nList;
    }

    /// <summary>
    /// Tiles covered by any entity, blocking or not, score 2 instead of 1.
    /// </summary>
    int getCost (Vector3Int n) {
        if (_entities.ContainsKey (n)) {
            return 2;
        }
        return 1;
    }

    private void OnDrawGizmos () {
        foreach (var pos in _path) {
            Gizmos.DrawCube (TileUtils.getWorldPosFromTile (pos), new Vector3 (1f, 0.1f, 1f));
        }
    }

}
