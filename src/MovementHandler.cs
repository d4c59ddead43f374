/*
 * Moves a grid-walking character, decides whether a target position can be walked on, and plays
 * its bobbing, falling, death, drowning and leap animations as coroutines. canMove checks a target
 * and produces the next position, and moveTo applies it; moveTo then raises a tile-change event
 * through onMovedTo. Flags such as _isMoving, _falling, _drowning and _isDead are set by these
 * calls and read every frame by jumpRoutine and, for the player only, by fallRoutine. _yPos holds
 * the ground height found by the last matching downward raycast, and fallRoutine pulls the body
 * toward it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MovementHandler : MonoBehaviour
{
    /// <summary>
    /// Switched on by moveTo and off by stopMovement.
    /// </summary>
    public GameObject dust;
    /// <summary>
    /// Instantiated by drownRoutine and destroyed when that routine ends.
    /// </summary>
    public GameObject splash;
    /// <summary>
    /// Instantiated at the death spot when dying while carrying the orb, and destroyed 0.5 s later.
    /// </summary>
    public GameObject splat;
    
    // Select the layers to account for when raycasting
    private int _groundLayerMask;

    private EntityManager _em;
    private bool _isMoving;
    /// <summary>
    /// Ground height the character rests at. It starts at the spawn height, is changed by isOnTag
    /// whenever its ray hits a matching collider, and fallRoutine moves toward it.
    /// </summary>
    private float _yPos;
    /// <summary>
    /// True during a long drop in fallRoutine or during a leap. While set, canMove refuses every
    /// move and the bobbing stops.
    /// </summary>
    private bool _falling;
    /// <summary>
    /// While true, fallRoutine skips its work, so a sunk body is not pulled back up to _yPos.
    /// </summary>
    private bool _drowning;
    private bool _isAttacking;
    private bool _isPlayer;
    private bool _isGhost;
    private bool _isDead;
    
    private bool _disableJump;
    
    /// <summary>
    /// Last tile reported by onMovedTo. Set to zero on enable and to the current tile on each new
    /// life.
    /// </summary>
    private Vector3Int _prevTile;
    /// <summary>
    /// Refreshed only in onReset. While true, canMove skips the Floor-tag fallback.
    /// </summary>
    private bool _isPuzzleArea;
    

    private void Start()
    {
        _isPlayer = GetComponent<PlayerMovement>() != null;
        _isGhost = GetComponent<GhostMovement>() != null;

        // Get the ground layer mask
        _groundLayerMask = 1 << 9;
        // Together with the line above, the mask covers layers 9, 10 and 12, so isOnTag's ray
        // ignores colliders on any other layer.
        _groundLayerMask |= 1 << 10;
        _groundLayerMask |= 1 << 12;

        _em = FindObjectOfType<EntityManager>();

        _yPos = transform.position.y;
    }


    void Update()
    {
    }

    private void OnEnable()
    {
        NineLivesEvents.onStartNewLife += onReset;
        NineLivesEvents.onOutro += stopMovement;
        // Recomputed here because Unity calls OnEnable before Start, so _isPlayer set in Start
        // would still be false when fallRoutine is chosen below.
        _isPlayer = GetComponent<PlayerMovement>() != null;
        // Started again on every enable. Deactivating the GameObject stops these coroutines.
        StartCoroutine(jumpRoutine());
        if (_isPlayer)
        {
            StartCoroutine(fallRoutine());
        }
        _prevTile = Vector3Int.zero;
    }

    private void OnDisable()
    {
        NineLivesEvents.onStartNewLife -= onReset;
        NineLivesEvents.onOutro -= stopMovement;
        
    }

    /// <summary>
    /// Handler for a new life: clears the death, attack and fall flags and re-reads the tile and
    /// the puzzle-area flag. _drowning is left alone; drownRoutine clears it itself.
    /// </summary>
    void onReset()
    {
        _isDead = false;
        _prevTile = TileUtils.getTilePositionFromWorld(transform.position);
        _isAttacking = false;
        _falling = false;
        _isPuzzleArea = GameUtils.isPuzzleArea();
    }

    /// <summary>
    /// Clearing _isMoving ends jumpRoutine's bobbing loop, which then puts the model back in its
    /// resting pose.
    /// </summary>
    public void stopMovement()
    {
        _isMoving = false;
        dust.SetActive(false);
    }

    public bool isDead()
    {
        return _isDead;
    }

    public bool isDrowning()
    {
        return _drowning;
    }

    /// <summary>
    /// Affects only the bobbing in jumpRoutine, not whether moves are allowed.
    /// </summary>
    public void disableJump(bool b)
    {
        _disableJump = b;
    }

    /// <summary>
    /// Returns whether pos is walkable and sets nextPos. The player gets one speed-scaled step
    /// toward pos, other movers get pos itself, and a refused move leaves nextPos at the current
    /// position.
    /// </summary>
    public bool canMove(Vector3 pos, out Vector3 nextPos)
    {
        nextPos = transform.position;
        
        if (_falling || _isAttacking)
        {
            return false;
        }
        
        bool isLand = true;
        
        // Check for collisions
        List<Entity> ents;
        // ents comes back from EntityManager and may be null.
        isLand &= _em.canMove(pos, out ents);

        // When the entity check fails and returns no entities, outside puzzle areas a Floor-tagged
        // collider under pos can still make the tile walkable. That raycast also updates _yPos.
        if (!isLand && ents == null && !_isPuzzleArea)
        {
            isLand = isOnTag(pos,"Floor");
        }

        // Water whose tile can't be stepped on blocks the move even when the tile otherwise counts
        // as land.
        if (ents != null && isWater(ents, pos) && isLand)
        {
            return false;
        }
        
        if (_isPlayer)
        {
            if (isLand)
            {
                // Only the direction toward pos is used. A pos 3 units along +x gives dirVec2
                // (1,0), so the player advances one step, not all the way to pos. Height is
                // dropped after normalizing, so a target above or below shortens the step.
                Vector3 dirVec3 = (pos - transform.position).normalized;
                Vector2 dirVec2 = new Vector2(dirVec3.x, dirVec3.z);
                nextPos = getNextPos(dirVec2, getSpeed());
            }
        }
        else
        {
            nextPos = pos;
        }
        

        return isLand;
    }

    public Vector3 getNextPos(Vector2 dir, float step)
    {
        // With step 4 and a fixed timestep of 0.02, dir (0,1) moves the object 0.08 along +z.
        return transform.position + new Vector3(dir.x * step * Time.fixedDeltaTime, 0,
            dir.y * step * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Sets the position without any checks. A zero dir keeps the current facing, because
    /// LookRotation needs a non-zero vector.
    /// </summary>
    public void moveTo(Vector3 nextPos, Vector2 dir)
    {
        _isMoving = true;
        dust.SetActive(true);
        transform.position = nextPos;
        
        if (dir != Vector2.zero)
        {
            transform.rotation = Quaternion.LookRotation(new Vector3(dir.x, 0, dir.y), Vector3.up);
        }
        
        onMovedTo(nextPos);
    }

    public void onMovedTo(Vector3 nextPos)
    {
        Vector3Int pos = TileUtils.getTilePositionFromWorld(nextPos);
        // Fires only when the tile changes, passing both the old and the new tile, so standing
        // inside one tile raises nothing.
        if (pos.x != _prevTile.x || pos.y != _prevTile.y || pos.z != _prevTile.z)
        {
            NineLivesEvents.onMovedToNewTile(_prevTile, pos, gameObject);
            _prevTile = pos;
        }
    }

    public bool isPlayer()
    {
        return _isPlayer;
    }

    bool isOnTag(Vector3 pos, string tag)
    {
        RaycastHit hitInfo;
        // A miss leaves hitInfo empty, so its collider is null. That is why the return value of
        // Raycast is not needed.
        Physics.Raycast(new Ray(pos + new Vector3(0,0.5f,0), Vector3.down), out hitInfo, 1000f, _groundLayerMask);
        if (hitInfo.collider != null && hitInfo.collider.CompareTag(tag))
        {
            _yPos = hitInfo.point.y;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true at the first non-null water entity that refuses the tile containing pos. An
    /// empty list returns false.
    /// </summary>
    public bool isWater(List<Entity> ents, Vector3 pos)
    {
        foreach (Entity ent in ents)
        {
            if (ent != null && ent.getType() == EntityType.Water)
            {
                WaterEntity water = (WaterEntity) ent;
                Vector3Int tilePos = TileUtils.getTilePositionFromWorld(pos);
                if (!water.canStepOnTile(tilePos))
                {
                    return true;
                }
            }
        }

        return false;
    }

    float getSpeed()
    {
        // Requires a MovementInterface component on the same object.
        if (!GetComponent<MovementInterface>().isCarryingOrb())
        {
            return GameUtils.SPEED;
        }
        //slow player when carrying orb
        return GameUtils.SPEED * 0.5f;
    }
    
    /// <summary>
    /// Runs for the whole time the object is enabled. While moving it bobs the model; otherwise it
    /// puts it back on the ground, upright.
    /// </summary>
    IEnumerator jumpRoutine()
    {
        // Expects child 0 to hold a model named default.
        Transform modelHolder = transform.GetChild(0);
        Transform model = modelHolder.transform.Find("default");
        while (true)
        {
            float t = 0;
            float jumpT = 0;
            while (_isMoving && !_falling && !_disableJump && !_isDead)
            {
                // |sin(3πt)| makes a hop every 1/3 s, up to 0.25 high, while the model rolls up to
                // ±6 degrees around z.
                float sin = Mathf.Sin(t * 3 * Mathf.PI);
                float jumpVal = Mathf.Abs(sin);
                modelHolder.localPosition = new Vector3(modelHolder.localPosition.x, jumpVal * 0.25f,
                    modelHolder.localPosition.z);
                var rot = model.localRotation.eulerAngles;
                model.localRotation = Quaternion.Euler(rot.x, rot.y, sin * 6);
                t += Time.deltaTime;
                jumpT += Time.deltaTime;
                // Raises the movement event a little more than every 0.15 s while bobbing.
                if (jumpT > 0.15f)
                {
                    NineLivesEvents.onMoved?.Invoke(transform.position, transform.forward);
                    jumpT = 0;
                }
                yield return null;
            }


            modelHolder.localPosition = new Vector3(modelHolder.localPosition.x, 0, modelHolder.localPosition.z);
            var rest = model.localRotation.eulerAngles;
            model.localRotation = Quaternion.Euler(rest.x, rest.y, 0);
            // Yields every idle frame so the outer loop never spins without giving control back.
            yield return null;
        }
    }

    /// <summary>
    /// When not carrying the orb, deadObj rises 1.2 units and tips back over 0.3 s, pauses, then
    /// drops back over 0.15 s. When carrying, both loops are skipped and the orb and a splat are
    /// shown instead.
    /// </summary>
    public IEnumerator dieRoutine(GameObject deadObj, GameObject swordObj)
    {
        // Cleared only by onReset. It stops jumpRoutine's bobbing.
        _isDead = true;
        deadObj.SetActive(true);
        swordObj.SetActive(true);
        stopMovement();
        float t = 0;
        var origPos = deadObj.transform.position;
        float tot = 0.3f;
        float pauseTime = 0.05f;
        // Read once, so the state at the moment of death picks the animation.
        bool isCarrying = GetComponent<MovementInterface>().isCarryingOrb();

        // rotate back and up
        while (t < tot && !isCarrying)
        {
            // Cubic ease: halfway, at t = 0.15, newT = 0.125, so deadObj is 0.15 up and tipped
            // 11.25 degrees.
            float newT = Mathf.Pow(t / tot, 3);
            deadObj.transform.position = new Vector3(origPos.x, origPos.y + newT * 1.2f, origPos.z);
            deadObj.transform.localRotation = Quaternion.Euler(new Vector3(-newT * 90, 0, 0));
            t += Time.deltaTime;
            yield return null;
        }

        // The loop ends just short of tot, so this pins the full tilt. It also applies when the
        // rise was skipped.
        deadObj.transform.localRotation = Quaternion.Euler(new Vector3(-90, 0, 0));

        yield return new WaitForSeconds(pauseTime);

        // rotate down
        t = 0;
        tot = 0.15f;
        while (t < tot && !isCarrying)
        {
            float newT = Mathf.Pow(t / tot, 3);
            deadObj.transform.position = new Vector3(origPos.x, origPos.y + (1 - newT) * 1.2f, origPos.z);
            t += Time.deltaTime;
            yield return null;
        }
        // Restores the height exactly. The -90 degree tilt stays.
        deadObj.transform.position = origPos;

        if (GetComponent<MovementInterface>() != null)
        {
            if (isCarrying)
            {
                // show orb
                Transform orbObj = transform.Find("Orb");
                // Needs a child named Orb.
                orbObj.transform.position = origPos + new Vector3(0, 0.2f, 0);

                var splatObj = Instantiate(splat);
                splatObj.transform.position = origPos;

                yield return new WaitForSeconds(0.5f);

                Destroy(splatObj);
            }
        }
        
        
    }

    /// <summary>
    /// Runs each frame for the player, pulling its height toward _yPos.
    /// </summary>
    IEnumerator fallRoutine()
    {
        while (true)
        {
            if (_drowning)
            {
                yield return null;
                continue;
            }
            if (!_isMoving)
            {
                // Refreshed here only while standing still.
                isOnTag(transform.position, "Floor");
            }

            if (transform.position.y > _yPos)
            {
                // A drop of more than 2 units is tweened over 0.25 s and flagged as falling, then
                // onFall is raised. Smaller gaps lose deltaTime × 9.8 of what remains each frame;
                // a 1-unit gap at 60 fps shrinks by about 0.16.
                if (transform.position.y - _yPos > 2)
                {
                    _falling = true;
                    transform.DOMoveY(_yPos, 0.25f).SetEase(Ease.InQuad);
                    yield return new WaitForSeconds(0.25f);
                    _falling = false;
                    NineLivesEvents.onFall.Invoke();
                }
                else
                {
                    transform.position = new Vector3(transform.position.x,
                        transform.position.y - (transform.position.y - _yPos) * Time.deltaTime * 9.8f,
                        transform.position.z);
                }
            }
            else
            {
                // At or below ground height, the body snaps to _yPos.
                transform.position = new Vector3(transform.position.x,
                    _yPos,
                    transform.position.z);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Needs children hero/default and hero/dead, and hero/sword for the player. It sinks the body
    /// at the centre of its tile, then rises it slightly and hands over to the water entity.
    /// </summary>
    public IEnumerator drownRoutine()
    {
        Transform hero = transform.Find("hero");
        hero.transform.Find("default").gameObject.SetActive(false);

        GameObject deadObj = hero.transform.Find("dead").gameObject;

        // Pauses fallRoutine so the lowered body is not pulled back up to ground height.
        _drowning = true;
        _isDead = true;
        deadObj.SetActive(true);
        stopMovement();
        float t = 0;
        var origPos = TileUtils.getTileCenter(transform.position);
        // The body sits 0.65 below the tile centre for the whole animation.
        transform.position = origPos - new Vector3(0, 0.65f, 0);
        float tot = 0.2f;
        float pauseTime = 0.05f;
        float bottom = 2;

        // fall in
        while (t < tot)
        {
            float newT = Mathf.Pow(t / tot, 3);
            // The dead model sinks 2 units over 0.2 s with a cubic ease.
            deadObj.transform.localPosition = new Vector3(0,-bottom * newT, 0);
            t += Time.deltaTime;
            yield return null;
        }
        
        var splashObj = Instantiate(splash);
        splashObj.transform.position = new Vector3(transform.position.x, origPos.y, transform.position.z);
        splashObj.GetComponentInChildren<ParticleSystem>().Play();
        transform.localRotation = Quaternion.Euler(Vector3.zero);
        deadObj.transform.localRotation = Quaternion.Euler(new Vector3(-90, 0, 0));
        
        AudioManager.playSFX(SFXType.Water);
        
        yield return new WaitForSeconds(pauseTime);

        // rotate down
        t = 0;
        tot = 1.0f;
        float offset = 0.25f;
        while (t < tot)
        {
            float newT = Mathf.Pow(t / tot, 3);
            // Over 1 s it rises from -2 to 0.25, placed 1 unit forward.
            deadObj.transform.localPosition = new Vector3(0, (1 - newT) * -bottom + offset, 1);
            t += Time.deltaTime;
            yield return null;
        }
        deadObj.transform.localPosition = new Vector3(0, offset, 1);

        yield return null;

        // Calls drown with this object on each water entity at the position.
        foreach (Entity ent in _em.getEntity(transform.position))
        {
            if (ent.getType() == EntityType.Water)
            {
                ((WaterEntity) ent).drown(gameObject);
            }
        }

        yield return new WaitForSeconds(0.25f);
        
        // Only the player raises the drown and death events and gets its normal model back.
        if (_isPlayer)
        {
            NineLivesEvents.onDrown.Invoke(gameObject);
            NineLivesEvents.onDie.Invoke(DeathType.Drowning);

            yield return new WaitForSeconds(0.5f);

            deadObj.SetActive(false);
            hero.transform.Find("sword").gameObject.SetActive(false);
            hero.transform.Find("default").gameObject.SetActive(true);
        }
        
        
        

        yield return null;

        Destroy(splashObj);
        // Cleared last, so fallRoutine resumes only after the whole sequence.
        _drowning = false;
    }

    /// <summary>
    /// Moves straight to pos over 0.15 s while a quarter sine stretches the model height from 0.8
    /// to 1.0, then drowns. _falling blocks canMove and _drowning pauses fallRoutine during the
    /// move.
    /// </summary>
    public IEnumerator leapRoutine(Vector3 pos)
    {
        _falling = true;
        _drowning = true;
        var t = 0.0f;
        var tot = 0.15f;
        var currPos = transform.position;
        var diff = pos - currPos;
        var inner = transform.Find("hero/default");
        
        while (t < tot)
        {
            transform.position = currPos + diff * (t/tot);
            var val = Mathf.Sin(t / tot * Mathf.PI/2);
            inner.localScale = new Vector3(1, 0.8f + val * 0.2f, 1);
            t += Time.deltaTime;
            yield return null;
        }

        transform.position = pos;
        inner.localScale = Vector3.one;
        inner.localPosition = Vector3.zero;

        yield return null;
        // Runs drownRoutine as a nested coroutine, so the flags below are reset only after it
        // finishes.
        yield return drownRoutine();
        _falling = false;
        _drowning = false;
    }
    
    void OnDrawGizmos()
    {
        // Draws the last reported tile and, as a small red cube, the current position.
        Gizmos.DrawCube(TileUtils.getWorldPosFromTile(_prevTile), Vector3.one * 0.5f);
        Gizmos.color = Color.red;
        Gizmos.DrawCube(transform.position, Vector3.one * 0.25f);
    }
}
