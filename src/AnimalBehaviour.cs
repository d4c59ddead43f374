/*
 * Moves one animal between checkpoints and reports catches to the AnimalEntity above it. moveTo
 * starts a DOTween sequence and sets the running flag; the sequence's last callback clears that
 * flag, stores the new checkpoint in the model and notifies the entity. A player trigger calls
 * onCaught, which reports the catch, kills the sequence and hides the animal.
 */
using DG.Tweening;
using UnityEngine;

public class AnimalBehaviour : MonoBehaviour
{
    private bool _isRunning;
    private Sequence _moveSeq;
    
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnTriggerEnter(Collider other)
    {
        // The player collider must also carry a MovementHandler, and a dead player cannot catch.
        if (!other.CompareTag("Player") || other.GetComponent<MovementHandler>().isDead())
        {
            return;
        }
        
        onCaught(other.gameObject);
        AudioManager.playSFX.Invoke(SFXType.MouseCatch);
    }

    public bool isRunning()
    {
        return _isRunning;
    }

    public void moveTo(float delay, Vector3 pos, AnimalModel animal, string newCheckPt)
    {
        // A call made while a move runs is ignored, so the first target stands.
        if (_isRunning)
        {
            return;
        }

        // Keeps the animal's own height, so both the move and the facing set below stay
        // horizontal.
        pos = new Vector3(pos.x, transform.position.y, pos.z);
        Sequence seq = DOTween.Sequence();
        float dist = Vector3.Distance(transform.position, pos);
        // The duration is distance over 10, a speed of 10 units per second: a 5-unit move takes
        // 0.5 s after the delay.
        var tween = transform.DOMove(pos, dist / 10.0f);
        seq.AppendInterval(delay);
        seq.Append(tween);
        seq.AppendCallback(() =>
        {
            _isRunning = false;
            animal.checkpointId = newCheckPt;
            transform.GetComponentInParent<AnimalEntity>().onAnimalReached(animal);
        });
        transform.rotation = Quaternion.LookRotation((pos - transform.position).normalized);
        _isRunning = true;
        _moveSeq = seq;
    }

    void onCaught(GameObject capturer)
    {
        transform.parent.parent.GetComponent<AnimalEntity>().onCaught(gameObject.name, capturer);
        // A caught animal ends its move, so it never arrives at the checkpoint it fled to.
        _moveSeq?.Kill();
        _isRunning = false;
        gameObject.SetActive(false);
    }

    void runLegAnimation(bool run)
    {
        Transform legs = transform.Find("Legs");
        for (int i = 0; i < legs.childCount; i++)
        {
            if (run)
            {
                legs.GetChild(i).DOLocalMoveY(0.25f, 1.0f, true).SetLoops(-1, LoopType.Yoyo);
            }
            else
            {
                legs.GetChild(i).DOKill();
            }
        }
    }
}
