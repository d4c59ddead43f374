using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records the player's life as GhostMoves: Idle while standing, Move with a point per frame while
/// walking, and a Leap or Attack that ends the life.
/// </summary>
public class MoveRecorder : MonoBehaviour
{
    private List<GhostMove> _moves = new List<GhostMove>();
    private GhostMove _current;
    private Vector3 _lastPos;

    void OnEnable()
    {
        NineLivesEvents.onStartNewLife += reset;
    }

    void OnDisable()
    {
        NineLivesEvents.onStartNewLife -= reset;
    }

    void LateUpdate()
    {
        // Nothing is recorded before the first life starts, nor after the move that ends a life.
        if (_current == null || _current.type == MoveType.Leap || _current.type == MoveType.Attack)
            return;

        var pos = transform.position;
        var step = pos - _lastPos;
        _lastPos = pos;
        if (step.x != 0 || step.z != 0)
        {
            if (_current.type == MoveType.Move)
                _current.movePoints.Add(pos);
            else
                record(MoveType.Move, pos);
        }
        else if (_current.type != MoveType.Idle)
        {
            record(MoveType.Idle, pos);
        }
    }

    public void record(MoveType type, Vector3 point, DeathType deathType = DeathType.Suicide)
    {
        if (_current != null)
            _current.end();
        _current = new GhostMove();
        _current.type = type;
        _current.movePoints.Add(point);
        _current.attackDirection = transform.forward;
        _current.deathType = deathType;
        _moves.Add(_current);
    }

    /// <summary>
    /// Starts a new life whose first move holds the current position.
    /// </summary>
    public void reset()
    {
        _moves = new List<GhostMove>();
        _current = null;
        _lastPos = transform.position;
        record(MoveType.Idle, _lastPos);
    }

    public List<GhostMove> getMoves()
    {
        if (_current != null)
            _current.end();
        return _moves;
    }

    public bool isReverse()
    {
        return GetComponent<PlayerMovement>().isReverse();
    }
}
