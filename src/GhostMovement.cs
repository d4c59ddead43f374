using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Replays one recorded life through the ghost's own MovementHandler on every new life, so the
/// level reacts to the ghost as it did to the player.
/// </summary>
public class GhostMovement : MonoBehaviour, MovementInterface
{
    private List<GhostMove> _moves = new List<GhostMove>();
    private bool _reverse;
    private bool _isCarryingOrb;
    private MovementHandler _mh;

    void Awake()
    {
        _mh = GetComponent<MovementHandler>();
    }

    void OnEnable()
    {
        NineLivesEvents.onStartNewLife += onNewLife;
        NineLivesEvents.onNullified += onNullified;
        NineLivesEvents.toggleOrb += onToggleOrb;
    }

    void OnDisable()
    {
        NineLivesEvents.onStartNewLife -= onNewLife;
        NineLivesEvents.onNullified -= onNullified;
        NineLivesEvents.toggleOrb -= onToggleOrb;
    }

    /// <summary>
    /// moves is the ghost's own copy of the list, so reversing it leaves the stored life as it is;
    /// the GhostMove objects themselves are shared and never changed.
    /// </summary>
    public void setMoves(List<GhostMove> moves, bool reverse)
    {
        _reverse = reverse;
        if (reverse)
            moves.Reverse();
        _moves = moves;
    }

    void onNewLife()
    {
        StopAllCoroutines();
        StartCoroutine(replayRoutine());
    }

    IEnumerator replayRoutine()
    {
        // A ghost made in this frame has not had Start yet, so its handler is not ready.
        yield return null;
        foreach (var move in _moves)
        {
            var points = move.movePoints;
            if (move.type == MoveType.Move)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    var point = points[_reverse ? points.Count - 1 - i : i];
                    Vector3 nextPos;
                    while (!_mh.canMove(point, out nextPos))
                        yield return null;
                    var dir = point - transform.position;
                    _mh.moveTo(nextPos, new Vector2(dir.x, dir.z).normalized);
                    yield return null;
                }
                _mh.stopMovement();
            }
            else if (move.type == MoveType.Leap || move.type == MoveType.Attack)
            {
                // Played backwards, a life starts from its end, so the ghost does not die there.
                if (_reverse)
                    continue;
                Vector3 deathPos;
                if (move.type == MoveType.Leap)
                {
                    yield return _mh.leapRoutine(points[0]);
                }
                else
                {
                    // A death in the frame of a step leaves that step out of the Move before it.
                    if (_mh.canMove(points[0], out deathPos))
                        _mh.moveTo(deathPos, Vector2.zero);
                    yield return die();
                }
                yield break;
            }
            else
            {
                float t = 0;
                while (!move.isOver(transform.position, t))
                {
                    t += Time.deltaTime;
                    yield return null;
                }
            }
        }
    }

    IEnumerator die()
    {
        Transform hero = transform.Find("hero");
        hero.Find("default").gameObject.SetActive(false);
        yield return _mh.dieRoutine(hero.Find("dead").gameObject, hero.Find("sword").gameObject);
    }

    public void kill()
    {
        StopAllCoroutines();
        StartCoroutine(die());
    }

    public void erase()
    {
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    public void destroy()
    {
        Destroy(gameObject);
    }

    void onNullified(GameObject obj)
    {
        if (obj == gameObject)
            erase();
    }

    void onToggleOrb(GameObject carrier, bool carrying)
    {
        if (carrier == gameObject)
            _isCarryingOrb = carrying;
    }

    public bool isCarryingOrb()
    {
        return _isCarryingOrb;
    }
}
