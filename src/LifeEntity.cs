/*
 * Implements a life or coin pickup, chosen by type. In Start it hides itself if its id is already
 * in the matching saved list, and otherwise starts an endless spin. Entering its tile records the
 * id, saves progress, plays a sound, raises the collected event and disables the object.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class LifeEntity : MonoBehaviour, Entity {
	public CollectibleType type;
	public string id;
	public int lifeCount;
	private bool _isActive;
	private Sequence _spin;


	void Start() {
		if (type == CollectibleType.Life)
		{
			// Lives and coins have separate id lists, so the same id can appear in both without
			// conflict.
			_isActive = !GameState.getInstance().progressState.livesCollected.Contains(id);
		}
		else
		{
			_isActive = !GameState.getInstance().progressState.coinsCollected.Contains(id);
		}
		gameObject.SetActive(_isActive);
		
		if (_isActive)
		{
			Sequence sequence = DOTween.Sequence();
			Tween tween1 = transform.DOLocalRotate(new Vector3(0, 180, 0), 1, RotateMode.Fast).SetEase(Ease.Linear);
			Tween tween2 = transform.DOLocalRotate(new Vector3(0, 359, 0), 1, RotateMode.Fast).SetEase(Ease.Linear);
			sequence.Append(tween1);
			sequence.Append(tween2);
			// -1 loops forever. The two 1-second tweens go 0→180→359 degrees, so one full turn
			// takes about 2 seconds.
			sequence.SetLoops(-1);
			sequence.Play();
			_spin = sequence;
		}
    }

	void Update() {

	}

	public bool isBlocking(Vector3 pos) {
		return false;
	}

	public List<Vector3Int> getTilesOccupied() {
		List<Vector3Int> tiles = new List<Vector3Int>();
		Vector3Int t = TileUtils.getTilePositionFromWorld(transform.position);
		tiles.Add(t);
		return tiles;
	}

	public EntityType getType() {
		return EntityType.Life;
	}

	public void reset() {
	}

	public void destroy() {
	}

	public void onEnteredTile(Vector3Int tile, GameObject obj) {
		// The guard stops a second collection if the tile is entered again before the object is
		// disabled.
		if (_isActive)
		{
			if (type == CollectibleType.Life)
			{
				GameState.getInstance().progressState.livesCollected.Add(id);
				GameState.getInstance().addTotalLife();
				// Progress is written to file right away, so a pickup survives a restart.
				GameState.getInstance().saveToFile();
                AudioManager.playSFX(SFXType.Solved);
				// The id "last" plays the outro instead of the extra-life notification.
				if (id.Equals("last"))
				{
					NineLivesEvents.onOutro();
				}
				else
				{
					NineLivesEvents.onShowNotification("Extra life obtained!", true);
				}
			}
			else
			{
				GameState.getInstance().progressState.coinsCollected.Add(id);
				GameState.getInstance().saveToFile();
                AudioManager.playSFX(SFXType.Coin);
			}

			NineLivesEvents.onCollectibleCollected(type);
			_isActive = false;
			// The endless spin ends with the pickup.
			_spin.Kill();
			gameObject.SetActive(false);
		}
    }

	public void onExitedTile(Vector3Int tile, GameObject obj) {
		
	}

	public void activate(bool active, bool isSolved)
	{
	}

	public bool isActive() {
		return _isActive;
	}
}
