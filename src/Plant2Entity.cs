/*
 * Spike trap covering the 3x3 tiles around its position that kills a player or animal stepping in
 * and then sinks for a while. _state holds the phase: 0 raised and armed, 1 spikes out, 2 body
 * lowered. refresh maps a state onto the Thin body position and the Thin/Spikes scale. Players
 * trigger the trap through onEnteredTile and animals through OnTriggerEnter, in both cases only
 * while active, in state 0 and with no cycle running. showSpikesRoutine runs the cycle; activate
 * stores the active flag, and reset stops any cycle and sets state 0 when active or 2 when
 * inactive.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Plant2Entity : MonoBehaviour, Entity
{
    private int _state;
    private Transform _spikes;
    private Transform _body;
    private Vector3 _bodyPos;
    private bool _isSpikesRunning;
    private bool _isActive;

    // Start is called before the first frame update
    void Start()
    {
    }

    private void OnEnable()
    {
        // reset and refresh rely on these lookups; the saved local position is where the body
        // returns in states 0 and 1.
        _spikes = transform.Find("Thin/Spikes");
        _body = transform.Find("Thin");
        _bodyPos = _body.transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void onEnteredTile(Vector3Int tile, GameObject other)
    {
        if (!this._isActive)
        {
            return;
        }
        
        Debug.Log("Entered spike tile "+other.name+" state "+_state+" spikes "+_isSpikesRunning);
        if (other.gameObject.CompareTag("Player"))
        {
            if (_state == 0 && !_isSpikesRunning)
            {
                StartCoroutine(showSpikesRoutine(other.gameObject));
            }
        }
    }

    public void onExitedTile(Vector3Int tile, GameObject obj)
    {
    }

    public void destroy()
    {
    }

    public void activate(bool active, bool isSolved)
    {
        this._isActive = active;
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
        Vector3Int origin = TileUtils.getTilePositionFromWorld(transform.position);
        // Offsets -1 to 1 on x and z give nine tiles centred on the plant's own tile.
        for (int i=-1; i<=1; i++)
        {
            for (int j=-1; j<=1; j++)
            {
                var pos = origin + new Vector3Int(i, 0, j);
                tiles.Add(pos);
            }
        }
        return tiles;
    }

    public EntityType getType()
    {
        return EntityType.Plant2;
    }
    
    public void reset()
    {
        // A cycle still running ends here with its tweens, so it cannot change the state later;
        // clearing the flag lets the trap be triggered again.
        StopAllCoroutines();
        _spikes.DOKill();
        _body.DOKill();
        _isSpikesRunning = false;
        if (_isActive)
        {
            Debug.Log("Spike state is 0");
            _state = 0;
        }
        else
        {
            _state = 2;
        }
        this.refresh();
    }

    private void refresh()
    {
        if (_state == 0)
        {
            _body.transform.localPosition = _bodyPos;
            _spikes.transform.localScale = Vector3.zero;
        }
        else if (_state == 1)
        {
            _body.transform.localPosition = _bodyPos;
            _spikes.transform.localScale = Vector3.one;                
        }
        else if (_state == 2)
        {
            // State 2 lowers the body 0.6 units below its saved local position.
            _body.transform.localPosition = _bodyPos - new Vector3(0, 0.6f, 0);
            _spikes.transform.localScale = Vector3.zero;
        }
        
        
    }
    private void OnTriggerEnter(Collider other)
    {
        if (!_isActive)
        {
            return;
        }
        
        if (other.gameObject.CompareTag("Animal"))
        {
            if (_state == 0 && !this._isSpikesRunning)
            {
                StartCoroutine(showSpikesRoutine(other.gameObject));
            }
        }
    }

    private IEnumerator showSpikesRoutine(GameObject other)
    {
        if (_state == 0)
        {
            this._isSpikesRunning = true;
            // Spikes grow from zero to scale (4,2,4) in 0.1 seconds, larger than the unit scale
            // refresh uses for state 1.
            _spikes.transform.DOScale(new Vector3(4, 2, 4),0.1f);
            AudioManager.playSFX(SFXType.Spike);

            bool finish = false;
            // A player in a normal level whose MovementHandler reports isPlayer sets finish, which
            // skips the long lowered wait below.
            if (other.CompareTag("Player") && GameUtils.isNormalLevel() && other.GetComponent<MovementHandler>().isPlayer())
            {
                finish = true;
            }

            _state = 1;
            if (other.CompareTag("Player"))
            {
                NineLivesEvents.onKill(other.gameObject, DeathType.Spike);
            }
            else if (other.CompareTag("Animal"))
            {
                other.GetComponentInParent<AttackAnimalEntity>().kill();
            }

            Debug.Log("Spike state set "+_state);
            yield return new WaitForSeconds(0.5f);
            _spikes.transform.DOScale(Vector3.zero, 0.1f);
            yield return new WaitForSeconds(0.2f);
            _body.transform.DOLocalMoveY(-1, 0.5f);
            yield return new WaitForSeconds(0.5f);
            Debug.Log("Spike state set after "+_state);

            // Without finish, the body stays down in state 2 for up to 7.5 seconds. The loop also
            // ends if _state leaves 2, and then the rise takes 0.1 seconds instead of 0.5.
            if (!finish && _state == 1)
            {
                _state = 2;
                // Stays lowered 7.5 seconds, polling every 0.5 seconds.
                for (float tm = 0f; tm < 7.5f && _state == 2; tm += 0.5f)
                {
                    yield return new WaitForSeconds(0.5f);
                }

                _body.transform.DOLocalMoveY(0, _state == 2 ? 0.5f : 0.1f);
            }
            else
            {
                _body.transform.DOLocalMoveY(0, 0.1f);
                yield return new WaitForSeconds(0.1f);
            }

            // Re-arms the trap; clearing the flag lets the next entry start a new cycle.
            _state = 0;
            this._isSpikesRunning = false;

        }
    }
}
