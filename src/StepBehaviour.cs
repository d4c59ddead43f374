/*
 * Counts Player-tagged colliders inside this step's trigger and exposes the count through
 * getCollisionCount; refresh and onReset have no effect.
 */
using DG.Tweening;
using UnityEngine;

public class StepBehaviour : MonoBehaviour
{
    int _collidingEntities;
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
        }
        refresh();
    }
    
    
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Each exit undoes one enter; unlike the rune step, the count is not clamped at zero.
            _collidingEntities--;
        }
        refresh();
    }

    private void refresh()
    {
    }

    public void onReset()
    {
    }

    public int getCollisionCount()
    {
        return _collidingEntities;
    }
}
