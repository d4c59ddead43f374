/*
 * Turret plant that fires pooled projectiles in a fixed grid direction while active and unsolved.
 * OnEnable fetches the ObjectPooler, subscribes reset to onStartNewLife and starts
 * projectileRoutine. Every 0.25 seconds that routine takes pool object 0, places it on the plant,
 * shakes the plant and launches it along dir for time seconds. activate stores the active and
 * solved flags and calls reset, which re-enables the object when active and unsolved. destroy
 * disables the object, which halts the routine until the next enable.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Plant1Entity : MonoBehaviour, Entity
{
    public GameObject projectilePrefab;
    public float time;
    private List<GameObject> enteredObjects = new List<GameObject>();
    private bool _isAlive;
    private bool _isActive;
    private bool _isSolved;
    public Vector2Int dir;
    private ObjectPooler _pool;

    void Start()
    {
        // A time of 1 or less, including the default 0, is replaced with 2.5 seconds of flight.
        if (time <= 1) time = 2.5f;
    }

    void Update()
    {
    }

    private void OnEnable()
    {
        _pool = FindObjectOfType<ObjectPooler>();
        NineLivesEvents.onStartNewLife += this.reset;
        // Started on every enable, since disabling the turret stops the routine.
        StartCoroutine(projectileRoutine());
    }

    private void OnDisable()
    {
        // Paired with the subscription in OnEnable so each enable adds one handler and each
        // disable removes it; repeated enables do not stack handlers.
        NineLivesEvents.onStartNewLife -= this.reset;
    }

    public void onEnteredTile(Vector3Int tile, GameObject obj)
    {
    }

    public void onExitedTile(Vector3Int tile, GameObject obj)
    {
        enteredObjects.Remove(obj);
    }

    public void destroy()
    {
        _isAlive = false;
        gameObject.SetActive(false);
    }

    public void activate(bool active, bool isSolved)
    {
        _isActive = active;
        _isSolved = isSolved;
        reset();
    }

    public bool isActive()
    {
        return _isActive;
    }

    public bool isBlocking(Vector3 pos)
    {
        return false;
    }

    public List<Vector3Int> getTilesOccupied()
    {
        List<Vector3Int> tiles = new List<Vector3Int>();
        Vector3Int tile = TileUtils.getTilePositionFromWorld(transform.position);
        tiles.Add(tile);
        return tiles;
    }

    public EntityType getType()
    {
        return EntityType.Plant1;
    }

    /// <summary>
    /// An inactive or solved plant is left in whatever enabled state it has; only the entered list
    /// is cleared.
    /// </summary>
    public void reset()
    {
        if (_isActive && !_isSolved)
        {
            gameObject.SetActive(true);
        }

        enteredObjects.Clear();
    }

    bool isInBetween(Vector3Int start, Vector3 end, Vector3 test)
    {
        return ((test.x - start.x) * (test.x - end.x) < 0 | (test.z - start.z) * (test.z - end.z) < 0);
    }

    private GameObject getProjectile()
    {
        return _pool.getObject(0);
    }

    private IEnumerator projectileRoutine()
    {
        // Loops until solved; the coroutine stops when the object is disabled and OnEnable starts it
        // again.
        while (!_isSolved)
        {
            if (_isActive)
            {
                var proj = getProjectile();
                proj.transform.position = this.transform.position;
                this.transform.DOShakePosition(0.1f, new Vector3(0.1f, 0, 0), 10, 90, false);
                // dir maps x to world x and y to world z, so dir (1,0) aims one unit along +x. The
                // projectile moves at its own fixed speed for the whole flight time, so this point
                // only sets its heading.
                Vector3 end = transform.position + new Vector3(dir.x, 0, dir.y);
                proj.GetComponent<PlantProj1Behaviour>().move(end, time);
                AudioManager.playSFX(SFXType.PelletStart);
            }

            yield return new WaitForSeconds(0.25f);
        }
    }
}
