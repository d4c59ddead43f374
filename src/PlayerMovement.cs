/*
 * Steers the player from the keyboard each frame. Update takes one direction and asks
 * MovementHandler whether the point half a tile ahead can be entered; if so it moves there, and if
 * not it stops and, when that point is water, records a Leap with MoveRecorder and starts the
 * handler's leap coroutine. selfKillRoutine records an Attack with the death type and runs the
 * handler's death routine with the hero's dead and sword models, while onNewLife restores the
 * default model. Two flags set by events, reversed and carrying an orb, keep their values until
 * the next life.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Walks the player with the arrow keys or WASD through its MovementHandler, leaps into water it
/// can't stand on, and plays its own death.
/// </summary>
public class PlayerMovement : MonoBehaviour, MovementInterface
{
    private MovementHandler _mh;
    private MoveRecorder _recorder;
    private EntityManager _em;
    private bool _isReverse;
    private bool _isCarryingOrb;

    void Start()
    {
        _mh = GetComponent<MovementHandler>();
        _recorder = GetComponent<MoveRecorder>();
        _em = FindObjectOfType<EntityManager>();
    }

    void OnEnable()
    {
        NineLivesEvents.onStartNewLife += onNewLife;
        NineLivesEvents.onReverse += onReverse;
        NineLivesEvents.toggleOrb += onToggleOrb;
    }

    void OnDisable()
    {
        NineLivesEvents.onStartNewLife -= onNewLife;
        NineLivesEvents.onReverse -= onReverse;
        NineLivesEvents.toggleOrb -= onToggleOrb;
    }

    void Update()
    {
        // While dead or drowning, input is ignored entirely, including the stopMovement call
        // below.
        if (_mh.isDead() || _mh.isDrowning())
            return;

        // Only one axis at a time: with Right and Up both held, Right wins, so there are no
        // diagonal moves.
        Vector2 dir = getDirection();
        if (dir == Vector2.zero)
        {
            _mh.stopMovement();
            return;
        }

        // Asks for the point half a tile ahead, so the player stops inside its tile when the next
        // one is refused.
        Vector3 target = transform.position + new Vector3(dir.x, 0, dir.y) * (TileUtils.TILE_DIM * 0.5f);
        // A direction's y goes to world z: from (2, 0, 5) with a tile dimension of 1, up gives the
        // target (2, 0, 5.5).
        Vector3 nextPos;
        if (_mh.canMove(target, out nextPos))
        {
            _mh.moveTo(nextPos, dir);
            return;
        }

        _mh.stopMovement();
        var ents = _em.getEntity(target);
        if (ents != null && _mh.isWater(ents, target))
        {
            Vector3 centre = TileUtils.getTileCenter(target);
            _recorder.record(MoveType.Leap, centre);
            StartCoroutine(_mh.leapRoutine(centre));
        }
    }

    Vector2 getDirection()
    {
        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
            return new Vector2(1, 0);
        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
            return new Vector2(-1, 0);
        if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
            return new Vector2(0, 1);
        if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
            return new Vector2(0, -1);
        return Vector2.zero;
    }

    /// <summary>
    /// Needs a child "hero" holding "default", "dead" and "sword"; Transform.Find gives null for a
    /// missing one and the next call then throws.
    /// </summary>
    public IEnumerator selfKillRoutine(DeathType deathType)
    {
        _recorder.record(MoveType.Attack, transform.position, deathType);
        Transform hero = transform.Find("hero");
        hero.Find("default").gameObject.SetActive(false);
        yield return _mh.dieRoutine(hero.Find("dead").gameObject, hero.Find("sword").gameObject);
    }

    void onNewLife()
    {
        _isReverse = false;
        _isCarryingOrb = false;
        Transform hero = transform.Find("hero");
        hero.Find("dead").gameObject.SetActive(false);
        hero.Find("sword").gameObject.SetActive(false);
        hero.Find("default").gameObject.SetActive(true);
    }

    void onReverse(bool isPlayer, GameObject obj)
    {
        if (obj == gameObject)
            _isReverse = true;
    }

    void onToggleOrb(GameObject carrier, bool carrying)
    {
        if (carrier == gameObject)
            _isCarryingOrb = carrying;
    }

    public bool isReverse()
    {
        return _isReverse;
    }

    public void carry(bool b)
    {
        _mh.disableJump(b);
    }

    public bool isCarryingOrb()
    {
        return _isCarryingOrb;
    }
}
