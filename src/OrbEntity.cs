/*
 * Runs an orb puzzle in which players carry orbs to slots, and doors open once all their listed
 * slots are filled. OnEnable builds orb and slot models from the "Orbs" and "Slots" children,
 * records each orb's start position and subscribes to orb collisions. Slot triggers call
 * onSlotCollision directly. refresh colours each slot's path and opens or closes the doors. reset
 * sends orbs back to their start positions, frees carriers and marks the slots filled only for an
 * already solved puzzle.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class OrbEntity : MonoBehaviour, Entity
{
    public Color pathColor;
    public List<OrbDoor> orbDoors;

    private bool _isActive;
    private bool _isSolved;
    private Transform _orbParent;
    private Transform _slotParent;
    /// <summary>
    /// Start positions that match _orbs by index.
    /// </summary>
    private List<Vector3> _orbPositions = new List<Vector3>();
    private List<OrbModel> _orbs = new List<OrbModel>();
    private List<SlotModel> _slots = new List<SlotModel>();

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnEnable()
    {
        _orbParent = transform.Find("Orbs");
        _slotParent = transform.Find("Slots");

        // Clearing the lists keeps a repeated enable from duplicating models; the subscription is
        // paired with the unsubscribe in OnDisable.
        _orbPositions.Clear();
        _orbs.Clear();
        _slots.Clear();

        for (int o = 0; o < _orbParent.childCount; o++)
        {
            _orbPositions.Add(_orbParent.GetChild(o).position);

            OrbModel om = new OrbModel();
            om.gameObject = _orbParent.GetChild(o).gameObject;
            _orbs.Add(om);
        }

        for (int s = 0; s < _slotParent.childCount; s++)
        {
            SlotModel sm = new SlotModel();
            sm.gameObject = _slotParent.GetChild(s).gameObject;
            sm.isFilled = false;
            _slots.Add(sm);
        }

        NineLivesEvents.onOrbCollision += onOrbCollision;
    }

    void OnDisable()
    {
        NineLivesEvents.onOrbCollision -= onOrbCollision;
        reset();
    }

    public bool isBlocking(Vector3 pos)
    {
        // Only x and z are compared, and only closed doors block.
        Vector3Int tpos = TileUtils.getTilePositionFromWorld(pos);
        Transform doors = transform.Find("Doors");

        for (int d = 0; d < doors.childCount; d++)
        {
            Transform door = doors.GetChild(d);
            if (!isDoorOpen(door.gameObject))
            {
                Vector3Int dpos = TileUtils.getTilePositionFromWorld(door.position);
                if (tpos.x == dpos.x && tpos.z == dpos.z)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public List<Vector3Int> getTilesOccupied()
    {
        // Carried orbs are parented to their carrier, so they are missing from this list until
        // they go back under _orbParent.
        List<Vector3Int> tiles = new List<Vector3Int>();

        for (int o = 0; o < _orbParent.childCount; o++)
        {
            Vector3Int tpos = TileUtils.getTilePositionFromWorld(_orbParent.GetChild(o).position);
            tiles.Add(tpos);
        }

        for (int s = 0; s < _slotParent.childCount; s++)
        {
            Vector3Int tpos = TileUtils.getTilePositionFromWorld(_slotParent.GetChild(s).position);
            tiles.Add(tpos);
        }

        Transform doors = transform.Find("Doors");
        for (int d = 0; d < doors.childCount; d++)
        {
            Vector3Int tpos = TileUtils.getTilePositionFromWorld(doors.GetChild(d).position);
            tiles.Add(tpos);
        }

        return tiles;
    }

    public EntityType getType()
    {
        return EntityType.Orb;
    }

    public void reset()
    {
        for (int o = 0; o < _orbs.Count; o++)
        {
            // The orb is moved back under _orbParent before being placed, and index o matches the
            // position recorded in OnEnable.
            _orbs[o].gameObject.transform.parent = _orbParent;
            _orbs[o].gameObject.transform.position = _orbPositions[o];
            _orbs[o].gameObject.transform.localRotation = Quaternion.Euler(0, 0, 0);
            // The carrier is told to drop the orb before the reference is cleared.
            toggleOrbStamina(_orbs[o].carrier, false);
            _orbs[o].carrier = null;
            _orbs[o].deposited = false;
        }

        for (int s = 0; s < _slots.Count; s++)
        {
            // A solved puzzle starts with every slot filled, so refresh opens all of its doors.
            _slots[s].isFilled = _isSolved;
        }

        refresh();
    }

    public void destroy()
    {
    }

    public void onEnteredTile(Vector3Int tile, GameObject obj)
    {
    }

    public void onExitedTile(Vector3Int tile, GameObject obj)
    {
    }

    public void activate(bool active, bool isSolved)
    {
        this._isActive = active;
        this._isSolved = isSolved;

        reset();
    }

    public bool isActive()
    {
        return _isActive;
    }

    private void refresh()
    {
        int s = 0;
        Transform paths = transform.Find("Paths");
        Transform doors = transform.Find("Doors");
        Transform slots = transform.Find("Slots");

        Color sColor = new Color(0.4f, 0.8f, 1);
        
        foreach (SlotModel slot in _slots)
        {
            // Path child s belongs to slot s by index, so "Paths" needs at least as many children
            // as there are slots, in the same order.
            Transform path = paths.GetChild(s);
            SpriteRenderer[] renderers = path.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer r in renderers)
            {
                r.color = slot.isFilled ? sColor : Color.white;
            }

            s++;
        }

        foreach (OrbDoor door in orbDoors)
        {
            Transform d = doors.Find(door.id);
            // open starts true and is ANDed per slot, so a door with no slots is open, and one
            // empty slot keeps a door closed.
            bool open = true;
            foreach (string id in door.slots)
            {
                SlotModel slot = getSlotModel(slots.Find(id).gameObject);
                open &= slot.isFilled;
            }

            openDoor(d.gameObject, open);
        }
    }

    public void onOrbCollision(GameObject collider, GameObject orb)
    {
        OrbModel m = getOrbModel(orb);

        if (m == null)
        {
            return;
        }

        // A deposited orb stays in its slot.
        if (m.deposited)
        {
            return;
        }

        // A collider can carry only one orb at a time.
        if (isAlreadyCarryingOrb(collider))
        {
            return;
        }
        
        // lastSwitchTime is only set when an orb is taken from another carrier, so a first pickup
        // is instant and later steals are blocked for 2 seconds. For example, after a switch at
        // 10.0 s, a grab at 11.5 s is ignored and one at 12.1 s succeeds.
        if (Time.realtimeSinceStartup - m.lastSwitchTime > 2f)
        {
            toggleOrbStamina(m.carrier, false);
            if (m.carrier != null)
            {
                m.lastSwitchTime = Time.realtimeSinceStartup;
            }

            m.carrier = collider;
            m.gameObject.transform.parent = collider.transform;
            m.gameObject.name = "Orb";
            // The orb rides 2.5 units above its carrier.
            m.gameObject.transform.localPosition = new Vector3(0, 2.5f, 0);
            
            toggleOrbStamina(collider, true);
        }
    }

    public void onSlotCollision(GameObject collider, GameObject slot)
    {
        SlotModel sm = getSlotModel(slot);
        // A filled slot ignores further contact. Any orb can fill any slot.
        if (sm.isFilled)
        {
            return;
        }

        foreach (OrbModel om in _orbs)
        {
            if (om.carrier == collider)
            {
                sm.isFilled = true;
                om.deposited = true;
                om.carrier = null;
                om.gameObject.transform.parent = _orbParent;
                om.gameObject.transform.position = slot.transform.position;
                om.gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
                toggleOrbStamina(collider, false);
                AudioManager.playSFX(SFXType.BlockPlace);
                break;
            }
        }

        // refresh runs even when nothing was deposited.
        refresh();
    }

    private OrbModel getOrbModel(GameObject orb)
    {
        foreach (OrbModel om in _orbs)
        {
            if (orb == om.gameObject)
            {
                return om;
            }
        }

        return null;
    }

    private SlotModel getSlotModel(GameObject slot)
    {
        foreach (SlotModel sm in _slots)
        {
            if (sm.gameObject == slot)
            {
                return sm;
            }
        }

        return null;
    }

    private bool isDoorOpen(GameObject door)
    {
        // This threshold lies between the closed height of 0.5 and the open target of -1.2, so a
        // door counts as open only once its tween has passed -0.5.
        return door.transform.localPosition.y < -.5f;
    }

    private bool isAlreadyCarryingOrb(GameObject carrier)
    {
        foreach (OrbModel om in _orbs)
        {
            if (om.carrier == carrier)
            {
                return true;
            }
        }

        return false;
    }

    private void openDoor(GameObject door, bool open)
    {
        if (!open)
        {
            // Closing is instant, while opening is tweened.
            door.transform.localPosition = new Vector3(door.transform.localPosition.x, 0.5f,
                door.transform.localPosition.z);
            return;
        }

        if (!isDoorOpen(door))
        {
            door.transform.DOLocalMoveY(-1.2f, 0.5f);
            // A solved puzzle opens its doors without reporting them to the parent
            // PuzzleBehaviour.
            if (!_isSolved)
            {
                GetComponentInParent<PuzzleBehaviour>().doorOpened(door.name);
            }
        }
    }

    private void toggleOrbStamina(GameObject carrier, bool addOrb)
    {
        if (carrier == null)
        {
            // A null carrier, which orbs have before their first pickup, raises no event.
            return;
        }

        NineLivesEvents.toggleOrb(carrier, addOrb);
    }
}
