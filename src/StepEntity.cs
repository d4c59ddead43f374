/*
 * Runs a floor-switch puzzle made of steps, optional cages on steps, and doors, laid out as
 * children named Steps, Doors and Paths. Enter and exit callbacks from EntityManager keep a count
 * of objects standing on each step. refresh turns those counts into step activation, path and step
 * colours, cage positions and door states. A door opens when all its condition steps are activated
 * or the puzzle is solved. Blocking is read back from the animated door and cage positions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class StepEntity : MonoBehaviour, Entity {

    public Texture doorTex;
    public Color pathColor;
    public Texture doorNormalTex;
    public List<StepEntityModel> stepModels;
    private bool _isActive;
    private bool _isSolved;

    /// <summary>
    /// Resting local height of the first door, used as the closed height for every door.
    /// </summary>
    private float _origDoorY;

    private List<Vector3Int> _stepPositions = new List<Vector3Int> ();

    void Awake () {
        _origDoorY = transform.Find ("Doors").GetChild (0).localPosition.y;
        refresh ();
    }

    // Update is called once per frame
    void Update () {

    }

    /// <summary>
    /// An inactive puzzle never blocks. A door blocks while it sits less than 0.5 below the closed
    /// height, so a door that is still sliding down blocks for part of its 0.25 s drop. A cage
    /// blocks until it has dropped below -0.5.
    /// </summary>
    public bool isBlocking (Vector3 pos) {
        if (!_isActive) {
            return false;
        }

        //check if the Door has been collided with
        var tilePos = TileUtils.getTilePositionFromWorld (pos);
        var doors = transform.Find ("Doors");
        for (int i = 0; i < doors.childCount; i++) {
            var door = doors.GetChild (i);
            var doorTilePos = TileUtils.getTilePositionFromWorld (door.position);
            if (isDoorClosed (door) && doorTilePos == tilePos) {
                return true;
            }
        }

        //check if the cage has been collided with
        var steps = transform.Find ("Steps");
        for (int i = 0; i < steps.childCount; i++) {
            var step = steps.GetChild (i);
            var stepTilePos = TileUtils.getTilePositionFromWorld (step.position);
            var cage = steps.GetChild (i).Find ("Cage");
            if (cage != null && !isCageHidden (cage) && stepTilePos == tilePos) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Covers every step and door tile, so EntityManager sends the tile callbacks for all of them
    /// here.
    /// </summary>
    public List<Vector3Int> getTilesOccupied () {
        var steps = transform.Find ("Steps");
        var doors = transform.Find ("Doors");

        var tilesOccupied = new List<Vector3Int> ();
        for (int i = 0; i < steps.childCount; i++) {
            var pos = TileUtils.getTilePositionFromWorld (steps.GetChild (i).position);
            tilesOccupied.Add (pos);
            _stepPositions.Add (pos);
        }

        for (int i = 0; i < doors.childCount; i++) {
            var pos = TileUtils.getTilePositionFromWorld (doors.GetChild (i).position);
            tilesOccupied.Add (pos);
        }
        return tilesOccupied;
    }

    public void activate (bool active, bool isSolved) {
        _isActive = active;
        _isSolved = isSolved;
        reset ();
    }

    public bool isActive () {
        return _isActive;
    }

    public EntityType getType () {
        return EntityType.Step;
    }

    /// <summary>
    /// Clears counts and activation on every model, resets each matching StepBehaviour, then
    /// redraws.
    /// </summary>
    public void reset () {
        foreach (var step in stepModels) {
            step.activated = false;
            step.collisionCount = 0;
            var stepObj = transform.Find ("Steps/" + step.id);
            if (stepObj != null) {
                stepObj.GetComponent<StepBehaviour> ().onReset ();
            }
        }
        refresh ();
    }

    /// <summary>
    /// For Step entries, index i in stepModels is assumed to match child i of Steps and child i of
    /// Paths.
    /// </summary>
    public void refresh () {
        var paths = transform.Find ("Paths");
        var steps = transform.Find ("Steps");
        for (int i = 0; i < stepModels.Count; i++) {
            if (stepModels[i].type == StepType.Step) {
                var newActive = stepModels[i].collisionCount > 0;

                //check if the step has satisfied other steps conditions
                //these steps are in the conditionSteps list
                var canComplete = true;
                // First throws InvalidOperationException if a condition names no model.
                foreach (var condition in stepModels[i].conditionSteps) {
                    //if one is false, this step can not be completed; the count is read, since a
                    //step later in the list has not had its activated value refreshed yet
                    canComplete &= stepModels.First (step => step.id.Equals (condition)).collisionCount > 0;
                }

                stepModels[i].activated = newActive;

                //check cage at this step
                var cage = steps.GetChild (i).Find ("Cage");
                // Example: step B lists A as its condition. With A occupied and B empty, B's cage
                // drops to -1. Once something stands on B, activated is true and the cage rises
                // back to 0. A step with no conditions hides its cage whenever it is empty.
                if (cage != null) {
                    //hide the cage only if this step can be completed, but not by itself
                    var hideCage = canComplete && !stepModels[i].activated && !_isSolved;
                    this.hideCage (cage, hideCage);
                }

                //Paths are enabled or disabled depending on activated
                foreach (var sprite in paths.GetChild (i).GetComponentsInChildren<SpriteRenderer> ()) {
                    sprite.color = stepModels[i].activated || _isSolved ? pathColor : Color.white;
                }

                //The color of the step changes if active
                steps.Find (stepModels[i].id).GetComponentInChildren<Renderer> ().material.color = stepModels[i].activated || _isSolved ? pathColor : Color.white;
            }

        }

        //check doors, execute after steps because doors need steps to be solved in order to open
        for (int i = 0; i < stepModels.Count; i++) {
            // Doors are evaluated after all steps have been updated, and they read activated
            // rather than counts.
            if (stepModels[i].type == StepType.Door) {
                var conditionsMet = true;
                foreach (var condition in stepModels[i].conditionSteps) {
                    conditionsMet &= stepModels.First (step => step.id.Equals (condition)).activated;
                }
                var doorObject = transform.Find ("Doors/" + stepModels[i].id);
                var isDoorClosed = !conditionsMet && !_isSolved;

                // removeDoor runs on every refresh, so the tween restarts even when the door state
                // has not changed.
                removeDoor (stepModels[i].id, !isDoorClosed);
                if (!isDoorClosed && !_isSolved) {

                    // While a door is open and the puzzle unsolved, the parent PuzzleBehaviour is
                    // told on every refresh, not only when the door first opens.
                    GetComponentInParent<PuzzleBehaviour> ().doorOpened (stepModels[i].id);
                }

            }
        }
    }

    /// <summary>
    /// An open door takes doorTex and slides down; a closed door takes doorNormalTex and returns to
    /// the resting height.
    /// </summary>
    private void removeDoor (string doorName, bool remove) {
        var door = transform.Find ("Doors/" + doorName);
        if (remove) {
            door.GetComponentInChildren<Renderer> ().material.SetTexture ("_MainTex", doorTex);
        } else {
            door.GetComponentInChildren<Renderer> ().material.SetTexture ("_MainTex", doorNormalTex);
        }
        StartCoroutine (doorDisappearRoutine (door, remove));
    }

    private void hideCage (Transform cage, bool hide) {
        // A hidden cage goes to local y -1 and a shown one to 0, over 0.2 s; isCageHidden uses the
        // -0.5 midpoint.
        cage.DOLocalMoveY (hide ? -1 : 0, 0.2f);
    }

    private bool isCageHidden (Transform cage) {
        return cage.transform.localPosition.y < -0.5f;
    }

    private bool isDoorClosed (Transform door) {
        return door.localPosition.y > _origDoorY - 0.5f;
    }

    /// <summary>
    /// Turns on the door's Effect child and moves the door to 1.9 below the resting height, or back
    /// to it, over 0.25 s.
    /// </summary>
    IEnumerator doorDisappearRoutine (Transform door, bool remove) {
        var time = 0.25f;
        door.transform.Find ("Effect").gameObject.SetActive (true);
        door.transform.DOLocalMoveY (remove ? _origDoorY - 1.9f : _origDoorY, time);

        yield return new WaitForSeconds (time);
    }

    public void destroy () {

    }

    /// <summary>
    /// Every step on the entered tile gains one count, and the sound plays only on the change from
    /// 0 to 1. Example: two ghosts entering one step give a count of 2 and one sound.
    /// </summary>
    public void onEnteredTile (Vector3Int tile, GameObject obj) {
        Debug.Log ("Entered tile " + obj.name);

        foreach (var step in stepModels) {
            var stepObj = transform.Find ("Steps/" + step.id);
            if (stepObj != null) {
                var stepTile = TileUtils.getTilePositionFromWorld (stepObj.position);
                if (stepTile.x == tile.x && stepTile.y == tile.y && stepTile.z == tile.z) {
                    if (step.collisionCount == 0) {
                        AudioManager.playSFX (SFXType.Step);
                    }
                    step.collisionCount++;
                }
            }
        }
        refresh ();
    }

    /// <summary>
    /// Counts are clamped at 0, so an exit without a matching enter cannot go negative.
    /// </summary>
    public void onExitedTile (Vector3Int tile, GameObject obj) {
        foreach (var step in stepModels) {
            var stepObj = transform.Find ("Steps/" + step.id);
            if (stepObj != null) {
                var stepTile = TileUtils.getTilePositionFromWorld (stepObj.position);
                if (stepTile.x == tile.x && stepTile.y == tile.y && stepTile.z == tile.z) {
                    step.collisionCount = Mathf.Max (0, step.collisionCount - 1);
                }
            }
        }
        refresh ();
    }
}
