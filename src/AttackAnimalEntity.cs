/*
 * Guards a rectangle of tiles against living objects that walk into it. When one enters an
 * in-bounds tile it becomes the target or waits in a queue, and chaseTarget turns the body toward
 * it for about half a second and then charges. The charge runs each frame until the animal reaches
 * the target, the target dies, or the target stands outside the bounds. Reaching a living target
 * raises a ram kill, holds the pose for half a second and drops that target, and the next queued
 * object or idleness follows. _state selects which of the four child models refresh shows, and
 * reset or activate puts the animal back at its spawn in the idle state. OnEnable must run before
 * the other methods, since it looks up _animal and turns minT/maxT into absolute tiles.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class AttackAnimalEntity : MonoBehaviour, Entity
{
    /// <summary>
    /// Objects inside the guarded area, in arrival order; when the target is dropped, the earliest
    /// one left takes over.
    /// </summary>
    private List<GameObject> _enteredObjects = new List<GameObject>();
    
    private bool _isActive;
    private bool _isSolved;
    private Transform _animal;
    private float _speed = 10f;
    private GameObject  _target;
    /// <summary>
    /// Seconds spent aiming in chaseTarget; a charge starts once this passes 0.5, and it goes back
    /// to 0 whenever the target changes.
    /// </summary>
    private float _timeToAttack = 0;

    /// <summary>
    /// Half-width in tiles of the square used by getTilesOccupied and by onExitedTile's nearby
    /// check.
    /// </summary>
    private float _dim = GameUtils.ATTACK_ANIMAL_DIM;
    private Vector3 _origPos;

    /// <summary>
    /// Bounds are authored relative to the entity's own tile and made absolute in the first OnEnable,
    /// so they must be offsets, not world tiles.
    /// </summary>
    public Vector3Int minT;
    public Vector3Int maxT;
    private bool _isBoundsSet;
    /// <summary>
    /// True for the whole charge, including the half-second pause after it, so onExitedTile cannot
    /// drop the target midway.
    /// </summary>
    private bool _isCharging = false;
    private AttackState _state;

    private void Start()
    {
        // Each animal charges at its own speed in world units per second, so at 10 and 60 frames
        // per second it covers about 0.17 per frame.
        _speed = Random.Range(8f, 12f);
    }

    void Update()
    {

    }

    private void OnEnable()
    {
        // getTilesOccupied, reset and refresh all dereference _animal, so this lookup has to come
        // first.
        _animal = transform.Find("AttackAnimal");
        _origPos = transform.position;

        Vector3Int tpos = TileUtils.getTilePositionFromWorld(_origPos);
        // Added once only, so a re-enabled animal keeps its bounds on the same tiles.
        if (!_isBoundsSet)
        {
            minT += tpos;
            maxT += tpos;
            _isBoundsSet = true;
        }
    }
    
    public bool isBlocking(Vector3 pos)
    {
        return false;
    }

    public List<Vector3Int> getTilesOccupied()
    {
        Vector3Int tpos = TileUtils.getTilePositionFromWorld(_animal.position);
        List<Vector3Int> tiles = new List<Vector3Int>();
        // The (int) cast truncates toward zero. With a _dim of 1.5 this gives t and u from -1 to
        // 1, a 3x3 square of up to 9 tiles.
        for (int t = (int) -_dim; t <= _dim; t++)
        {
            for (int u = (int) -_dim; u <= _dim; u++)
            {
                Vector3Int p = tpos + new Vector3Int(t, 0, u);
                
                // Tiles outside the bounds are left out, so an animal near an edge reports fewer
                // tiles.
                if (isInBounds(p))
                {
                   tiles.Add(p); 
                }
            }
        }
        
        return tiles;
    }

    public EntityType getType()
    {
        return EntityType.AttackAnimal;
    }

    public void reset()
    {
        _enteredObjects.Clear();
        _target = null;

        // Only x and z are compared, so the position event fires only when the animal really ends
        // up on a different tile.
        Vector3Int begin = TileUtils.getTilePositionFromWorld(transform.position);
        Vector3Int end = TileUtils.getTilePositionFromWorld(_origPos);

        transform.position = _origPos;
        // The body gets a random grazing heading for each reset.
        _animal.Find("Body").localRotation = Quaternion.Euler(new Vector3(0, Random.Range(0, 360), 0));

        if (begin.x != end.x || begin.z != end.z)
        {
            NineLivesEvents.onPositionUpdated(this, true);
        }

        // Idle reads no target, so it is safe to call after _target has been cleared.
        refresh(AttackState.Idle);
    }

    public void destroy()
    {
    }

    public void onEnteredTile(Vector3Int tile, GameObject obj)
    {
        // Solved puzzles and dead animals ignore arrivals, and an object that is already queued is
        // not added twice.
        if (_isSolved)
        {
            return;
        }
            
        if (_state == AttackState.Dead)
        {
            return;
        }
        
        if (_enteredObjects.Contains(obj))
        {
            return;
        }

        if (!isInBounds(tile))
        {
            return;
        }
        
        // Only living objects are queued. obj must carry a MovementHandler.
        if (!obj.GetComponent<MovementHandler>().isDead())
        {
            _enteredObjects.Add(obj);
            
            // Later arrivals only queue; they are chased after removeObject promotes them.
            if (_target == null)
            {
                _target = obj;
                // A chase left without a target may not have resumed yet to end itself.
                StopAllCoroutines();
                StartCoroutine(chaseTarget());
                // Alert aims at _target, so the target has to be set before this call.
                refresh(AttackState.Alert);
            }
        }
    }

    public void onExitedTile(Vector3Int tile, GameObject obj)
    {
        // The tile argument is not used here. The object's current tile is compared with the
        // animal root's tile: with a _dim of 2, an offset of (2, -1) keeps the object queued,
        // while (3, 0) removes it.
        Vector3Int tpos = TileUtils.getTilePositionFromWorld(obj.transform.position);
        Vector3Int mpos = TileUtils.getTilePositionFromWorld(transform.position);
        if (Mathf.Abs(tpos.x - mpos.x) <= _dim && Mathf.Abs(tpos.z - mpos.z) <= _dim)
        {
            return;
        }

        // A target that is being charged stays queued; chaseTarget removes it itself when the
        // charge ends.
        if (obj == _target && _isCharging)
        {
            return;
        }
        
        removeObject(obj);
    }

    private bool isInBounds(Vector3Int tile)
    {
        // Both ends are inclusive, and y is ignored.
        return tile.x >= minT.x && tile.z >= minT.z && tile.x <= maxT.x && tile.z <= maxT.z;
    }
    
    private void removeObject(GameObject obj)
    {
        // kill has already cleared the queue and the target.
        if (_state == AttackState.Dead)
        {
            return;
        }
        
        _enteredObjects.Remove(obj);
        
        if (obj == _target)
        {
            if (_enteredObjects.Count > 0)
            {
                // The earliest remaining arrival becomes the target, and Alert re-aims at it. The
                // chaseTarget loop that is still running keeps going with this new _target.
                _target = _enteredObjects[0]; 
                refresh(AttackState.Alert);
            }
            else
            {
                _target = null;

                refresh(AttackState.Idle);
            }

            // The new target also gets a full half-second of aiming before any charge.
            _timeToAttack = 0;
        }
    }

    public void activate(bool active, bool isSolved)
    {
        this._isActive = active;
        this._isSolved = isSolved;
        // reset returns the animal to its spawn and to Idle under the new flags.
        reset();
    }

    public bool isActive()
    {
        return _isActive;
    }
    
    public bool isEnabled()
    {
        // Only kill makes this false; reset sets Idle, which enables the animal again.
        return _state != AttackState.Dead;
    }

    public void kill()
    {
        // Dead does not read _target, so the target is cleared only after the state has changed;
        // with it null, the chase loop exits.
        refresh(AttackState.Dead);

        _target = null;
        _enteredObjects.Clear();

        NineLivesEvents.onAttackAnimalKilled(gameObject);
    }

    private void refresh(AttackState state)
    {
        if (state == AttackState.Alert)
        {
            // Alert and Attacking both need a non-null _target.
            _animal.Find("Body").localRotation = Quaternion.LookRotation(_target.transform.position - transform.position);
            if (_state != state)
            {
                // The hop (one jump of height 1 lasting 0.1 s) plays only on entering Alert, so
                // re-aiming at a new target does not hop again.
                _animal.Find("Body").DOJump(transform.position, 1, 1, .1f);
            }
        }
        else if (state == AttackState.Attacking)
        {
            _animal.Find("Body").localRotation = Quaternion.LookRotation(_target.transform.position - transform.position);
        }
        else if (state == AttackState.Dead)
        {
            if (_state != state)
            {
                _animal.Find("Body").DOJump(transform.position, 1, 1, .1f);
            }
        }
        
        // _state is updated only after the checks above have compared against the previous state.
        _state = state;
        showStateModel();
    }

    private void showStateModel()
    {
        // Each state shows exactly one model, and AttackFinished reuses the attack model.
        _animal.Find("Body/cow").gameObject.SetActive(_state == AttackState.Alert);
        _animal.Find("Body/cow_graze").gameObject.SetActive(_state == AttackState.Idle);
        _animal.Find("Body/cow_attack").gameObject.SetActive(_state == AttackState.Attacking ||
                                                            _state == AttackState.AttackFinished);
        _animal.Find("Body/cow_dead").gameObject.SetActive(_state == AttackState.Dead);
    }

    IEnumerator chaseTarget()
    {
        _timeToAttack = 0;
        
        while (_target != null)
        {
            // In each frame the loop either adds to the aiming time or, once past 0.5 s, runs one
            // whole charge before looping again.
            if (_timeToAttack > 0.5f)
            {
                _isCharging = true;
                refresh(AttackState.Attacking);
                NineLivesEvents.onAttackAnimalStart(gameObject);
                bool canMove = true;
                MovementHandler handler = _target.GetComponent<MovementHandler>();
                Transform body = _animal.Find("Body");
                // The charge stops when the floor distance falls to 0.5 or below, when the target
                // dies, or when the target is found outside the bounds.
                while (_target != null &&
                       TileUtils.floorDistance(_target.transform.position, transform.position) > 0.5f &&
                       !handler.isDead() && 
                       canMove)
                {
                    // canMove is checked before moving, so the frame that finds the target out of
                    // bounds still takes one last step.
                    canMove = isInBounds(TileUtils.getTilePositionFromWorld(_target.transform.position));

                    Vector3 dir = (_target.transform.position - transform.position).normalized;
                    // y is zeroed after normalizing, so with a height difference the horizontal
                    // step is a little less than _speed * deltaTime.
                    dir = new Vector3(dir.x, 0, dir.z);
                    transform.position += dir * (_speed * Time.deltaTime);
                    body.rotation = Quaternion.LookRotation(dir);
                    yield return null;
                }
                
                // The root has moved during the charge, so listeners are told its tiles changed.
                NineLivesEvents.onPositionUpdated(this, false);
                NineLivesEvents.onAttackAnimalFinished(gameObject);
                
                // A kill counts only when the charge ended because the animal reached a living,
                // in-bounds target.
                if (canMove && _target != null && !handler.isDead())
                {
                    NineLivesEvents.onKill(_target, DeathType.Ram);
                    refresh(AttackState.AttackFinished);
                    // The finished pose is held for half a second; removeObject then promotes the
                    // next queued object or goes idle.
                    yield return new WaitForSeconds(0.5f);
                    removeObject(_target);
                }
                else
                {
                    removeObject(_target);
                }

                _isCharging = false;
            }
            else
            {
                // While aiming, the body keeps facing the target every frame.
                _animal.Find("Body").localRotation = Quaternion.LookRotation(_target.transform.position - transform.position);
                _timeToAttack += Time.deltaTime;
                yield return null;
            }
        }
    }
}
