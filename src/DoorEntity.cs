/*
 * A puzzle door that blocks its one tile unless the puzzle named by puzzleId is in the saved
 * solved list. That list is read once in Start, and then the door is raised or lowered to match.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DoorEntity : MonoBehaviour, Entity {
	public string puzzleId;
	private bool _isBlocking;
	private float _origDoorY;

	void Start() {
		// Captured before refresh, so the open offset is measured from the door's authored height.
		_origDoorY = transform.GetChild(0).localPosition.y;

		if (GameState.getInstance().progressState.solved.Contains(puzzleId))
		{
			_isBlocking = false;
		}
		else
		{
			_isBlocking = true;
		}
		
		refresh();
    }

	void Update() {

	}

	public bool isBlocking(Vector3 pos) {
		return _isBlocking;
	}

	public List<Vector3Int> getTilesOccupied() {
		List<Vector3Int> tiles = new List<Vector3Int>();
		tiles.Add(TileUtils.getTilePositionFromWorld(transform.position));
		return tiles;
	}

	public EntityType getType() {
		return EntityType.PuzzleDoorTile;
	}

	public void reset() {
	}

	public void destroy() {
	}

	public void onEnteredTile(Vector3Int tile, GameObject obj) {
    }

	public void onExitedTile(Vector3Int tile, GameObject obj) {
	}

	public void activate(bool active, bool isSolved)
	{
	}

	public bool isActive() {
		return true;
	}

	private void refresh() {
		// An open door drops 1.7 below that height and is hidden; a closed one sits at the
		// authored height. Only the y value is kept, because x and z are set to 0.
		float finalY = _isBlocking ? _origDoorY : _origDoorY - 1.7f;
		transform.GetChild(0).localPosition = new Vector3(0, finalY, 0);
		transform.GetChild(0).gameObject.SetActive(_isBlocking);
    }
}
