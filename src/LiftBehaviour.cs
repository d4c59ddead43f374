using UnityEngine;
using DG.Tweening;

public class LiftBehaviour : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    
    /// <summary>
    /// Any object tagged Player entering the trigger toggles the parent lift; the parent must hold
    /// a LiftEntity.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            LiftEntity lift = transform.parent.GetComponent<LiftEntity>();
            lift.toggleLift();
        }
    }
}
