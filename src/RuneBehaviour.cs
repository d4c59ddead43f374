/*
 * One rune step belonging to the RuneEntity two levels up its hierarchy. It counts Player-tagged
 * colliders inside its trigger and plays a step sound when the count goes from 0 to 1. After every
 * enter or exit it asks the RuneEntity to recount, then shows its Highlights while occupied or
 * once the rune is activated. onReset clears the count when a new life starts.
 */
using DG.Tweening;
using UnityEngine;

public class RuneBehaviour : MonoBehaviour
{
    private int _collidingEntities = 0;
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
        if (other.CompareTag("Player"))
        {
            _collidingEntities++;
            if (_collidingEntities == 1)
            {
                AudioManager.playSFX(SFXType.Step);
            }
        }

        refreshRuneEntity();
        refresh();
    }
    
    
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Clamped at zero so an exit with no matching enter, such as after onReset, cannot
            // make the count negative.
            _collidingEntities = Mathf.Max(0, _collidingEntities-1);
        }
        refreshRuneEntity();
        refresh();
    }

    private void refresh()
    {
        var rune = transform.parent.parent.GetComponent<RuneEntity>();
        Transform highlights = transform.Find("Highlights");
        bool finish = rune.isActivated();

        for (int i = 0; i < highlights.childCount; i++)
        {
            highlights.gameObject.SetActive(_collidingEntities > 0 | finish);
        }
        
    }

    private void refreshRuneEntity()
    {
        var rune = transform.parent.parent.GetComponent<RuneEntity>();
        rune.refresh();
    }

    public void onReset()
    {
        this._collidingEntities = 0;
        refresh();
    }

    public int getCollisionCount()
    {
        return _collidingEntities;
    }
}
