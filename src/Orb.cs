/*
 * The orb trigger forwards contact with a living, Player-tagged collider to the onOrbCollision
 * event. The other classes here only hold data for OrbEntity: an orb's carrier and last switch
 * time, whether a slot is filled, and a door id with the slot names it needs.
 */
using System.Collections.Generic;
using UnityEngine;

public class Orb : MonoBehaviour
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
            Debug.Log("Collided with " + other.name);
            NineLivesEvents.onOrbCollision(other.gameObject, gameObject);
        }
    }
}

public class OrbModel
{
    public GameObject gameObject;
    public float lastSwitchTime;
    public GameObject carrier;
    public bool deposited;
}

public class SlotModel
{
    public GameObject gameObject;
    public bool isFilled;
}

[System.Serializable]
public class OrbDoor
{
    public string id;
    /// <summary>
    /// Names of children under "Slots" that must all be filled to open the door.
    /// </summary>
    public List<string> slots;
}
