using UnityEngine;

public class Slot : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !other.GetComponent<MovementHandler>().isDead())
        {
            // The slot must sit two levels below the OrbEntity, under its Slots child.
            OrbEntity parent = transform.parent.parent.GetComponent<OrbEntity>();
            parent.onSlotCollision(other.gameObject, gameObject);
        }
    }

}
