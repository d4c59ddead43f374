/*
 * Runs a chase puzzle in which animals wait at named children of "Checkpoints" and flee when a
 * tracked object steps near them. A tile entry finds the checkpoints close to that tile, picks for
 * each idle, living animal there a new checkpoint that keeps its path far from the player, and
 * hands the move to AnimalBehaviour. A catch marks the model dead and redraws the doors, which
 * show the remaining count. When all animals are dead, the doors sink, hide and report to
 * PuzzleBehaviour. A new life resets models, animals and doors unless the puzzle is inactive or
 * solved. All lookups go through child names under "Checkpoints", "Doors" and "Animals".
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// checkpointId is the current checkpoint and startingCheckpoint the reset one; an empty
/// availableCheckpoints list lets the animal use any checkpoint.
/// </summary>
[System.Serializable]
public class AnimalModel
{
    public string animalId;
    public string startingCheckpoint;
    public string checkpointId;
    public List<string> availableCheckpoints;
    public bool isDead;
}

public class AnimalEntity : MonoBehaviour, Entity
{
    public List<AnimalModel> animals;
    public Material doorOpenMat;
    public Material doorCloseMat;
    public GameObject holderPrefab;

    private bool _isActive;
    private bool _isSolved;
    /// <summary>
    /// Holds one looping pulse per occupied checkpoint, keyed by checkpoint name, and is rebuilt by
    /// drawCheckpoints.
    /// </summary>
    private Dictionary<string, Sequence> _shakeTweens = new Dictionary<string, Sequence>();
    /// <summary>
    /// Indexed in child order, because drawCheckpoints restores positions by index, so the number
    /// and order of checkpoint children must not change after Start.
    /// </summary>
    private List<Vector3> _originalCheckPositions = new List<Vector3>();
    /// <summary>
    /// Taken from the first door only, and then applied to every door in reset.
    /// </summary>
    private float _origDoorY;
    
    // Start is called before the first frame update
    void Start()
    {
        // Records the resting positions before any shake tween can move the checkpoints.
        Transform checkPointHolder = transform.Find("Checkpoints");
        for (int i = 0; i < checkPointHolder.childCount; i++)
        {
            _originalCheckPositions.Add(checkPointHolder.GetChild(i).localPosition);
        }

        _origDoorY = transform.Find("Doors").GetChild(0).Find("door").localPosition.y;
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnEnable()
    {
        NineLivesEvents.onStartNewLife += reset;
    }

    private void OnDisable()
    {
        NineLivesEvents.onStartNewLife -= reset;
    }

    /// <summary>
    /// Only active doors block, so a door that has sunk and been hidden stops blocking.
    /// </summary>
    public bool isBlocking(Vector3 pos)
    {
        Transform doorHolder = transform.Find("Doors");
        bool blocking = false;
        for (int i = 0; i < doorHolder.childCount; i++)
        {
            Transform doorObj = doorHolder.GetChild(i);
            if (!doorObj.gameObject.activeSelf)
            {
                continue;
            }
            
            Vector3Int playerTile = TileUtils.getTilePositionFromWorld(pos);
            Vector3Int doorTile = TileUtils.getTilePositionFromWorld(doorObj.position);
            blocking |= ((playerTile.x == doorTile.x) && (playerTile.y == doorTile.y) && (playerTile.z == doorTile.z));
        }

        return blocking;
    }

    /// <summary>
    /// Claims a 3x3 block of tiles around each checkpoint plus each door tile, inactive doors
    /// included; nearby checkpoints can add the same tile more than once.
    /// </summary>
    public List<Vector3Int> getTilesOccupied()
    {
        Transform checkPointHolder = transform.Find("Checkpoints");
        List<Vector3Int> positions = new List<Vector3Int>();
        for (int i = 0; i < checkPointHolder.childCount; i++)
        {
            Vector3Int tilePos = TileUtils.getTilePositionFromWorld(checkPointHolder.GetChild(i).position);
            for (int x = -1; x <= 1; x++)
            {
                for (int z = -1; z <= 1; z++)
                {
                    Vector3Int pos = tilePos + new Vector3Int(x, 0, z);
                    positions.Add(pos);
                }
            }
        }

        Transform doorHolder = transform.Find("Doors");
        for (int i = 0; i < doorHolder.childCount; i++)
        {
            Vector3Int doorTile = TileUtils.getTilePositionFromWorld(doorHolder.GetChild(i).position);
            positions.Add(doorTile);
        }

        return positions;
    }

    public EntityType getType()
    {
        return EntityType.Animal;
    }

    public void reset()
    {
        // Returns early so that a solved puzzle keeps its doors open.
        if (!_isActive || _isSolved) return;
        
        for (int i = 0; i < animals.Count; i++)
        {
            animals[i].checkpointId = animals[i].startingCheckpoint;
            animals[i].isDead = false;
            Transform anim = transform.Find("Animals/" + animals[i].animalId);
            // Each animal is placed at its starting checkpoint, found by the path "Checkpoints/"
            // plus the checkpoint name.
            anim.transform.position = transform.Find("Checkpoints/" + animals[i].checkpointId).position;
            anim.gameObject.SetActive(true);
        }

        Transform doorHolder = transform.Find("Doors");
        for (int i = 0; i < doorHolder.transform.childCount; i++)
        {
            GameObject doorObj = doorHolder.GetChild(i).gameObject;
            doorObj.SetActive(true);
            doorObj.transform.Find("Text").GetComponent<TextMeshPro>().gameObject.SetActive(true);
            var d = doorObj.transform.Find("door");
            d.localPosition = new Vector3(d.transform.localPosition.x, _origDoorY, d.transform.localPosition.z);
        }
        // The doors are redrawn after all models are set alive, so they show the full count again.
        drawDoor();
        drawCheckpoints();
    }

    public void destroy()
    {
        
    }

    public void activate(bool active, bool isSolved)
    {
        _isActive = active;
        _isSolved = isSolved;
        // reset always runs here, but it returns at once when the puzzle is now inactive or
        // solved.
        reset();
    }

    public bool isActive()
    {
        return _isActive;
    }

    public void onEnteredTile(Vector3Int tile, GameObject obj)
    {
        checkAndMoveAnimals(tile, obj);
    }
    
    public void onExitedTile(Vector3Int tile, GameObject obj)
    {
    }

    public void onCaught(string name, GameObject capturer)
    {
        //update model 
        for (int i = 0; i < animals.Count; i++)
        {
            // Every model whose id matches is marked dead.
            if (!name.Equals(animals[i].animalId))
            {
                continue;
            }
            
            animals[i].isDead = true;
        }
        
        //spawn holder
        GameObject holder = Instantiate(holderPrefab);
        // The holder appears one unit above the capturer. It rises one more unit and fades to
        // transparent over 1 s, and is then destroyed.
        holder.transform.position = capturer.transform.position + new Vector3(0.0f, 1.0f, 0.0f);
        holder.GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        holder.transform.rotation = Quaternion.Euler(new Vector3(-45.0f, -30.0f, 0.0f));
        holder.SetActive(true);

        Sequence seq = DOTween.Sequence();
        // Instantiate was given no parent, so this local position is the world position.
        Vector3 pos = holder.transform.localPosition;
        //DO animation
        holder.transform.DOLocalMoveY(pos.y + 1.0f, 1.0f);
        holder.GetComponent<SpriteRenderer>().DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 1.0f);
        // The sequence only times the Destroy call to the end of the 1 s rise and fade.
        seq.AppendInterval(1.0f);
        seq.AppendCallback(() =>
        {
            Destroy(holder.gameObject);
        });
        
        drawDoor();
    }

    public void onAnimalReached(AnimalModel animal)
    {
        drawCheckpoints();
    }

    void checkAndMoveAnimals(Vector3Int tilePos, GameObject obj)
    {
        //get all checkpoints that are in the radius of this position
        Transform pointsHolder = transform.Find("Checkpoints");
        List<string> nearbyCheckpoints = new List<string>();
        for (int i = 0; i < pointsHolder.childCount; i++)
        {
            // Only checkpoints within 2 of the entered tile by TileUtils.getManhattanDistance
            // count as nearby.
            Vector3Int checkpointTile = TileUtils.getTilePositionFromWorld(pointsHolder.GetChild(i).position);
            int dist = TileUtils.getManhattanDistance(tilePos, checkpointTile);
            if (dist > 2)
            {
                continue;
            }
            nearbyCheckpoints.Add(pointsHolder.GetChild(i).gameObject.name);
        }

        if (nearbyCheckpoints.Count == 0)
        {
            return;
        }

        Transform animalsHolder = transform.Find("Animals");

        //get all the animals that need to move
        foreach (string nearbyCheckpoint in nearbyCheckpoints)
        {
            bool animalMoved = false;
            foreach (AnimalModel animal in animals)
            {
                // A running animal is skipped. Its model still names the checkpoint it left until
                // the move ends, so it would otherwise be picked again.
                if (animalsHolder.Find(animal.animalId).GetComponent<AnimalBehaviour>().isRunning() || 
                    animal.isDead ||
                    !(animal.checkpointId.Equals(nearbyCheckpoint)))
                {
                    continue;
                }
                
                //get a new checkpoint 
                string newCheckPt = getNewCheckpointForAnimal(animal, obj.transform.position, nearbyCheckpoint);
                // With no checkpoint to flee to, the animal stays where it is.
                if (newCheckPt.Length == 0)
                {
                    continue;
                }
                moveAnimal(animal, newCheckPt);
                animalMoved = true;
            }

            // Only a checkpoint that an animal left plays the effect.
            if (animalMoved)
            {
                runAnimalLeaveEffect(nearbyCheckpoint);
            }
        }

        // A moving animal's checkpointId is updated only when it arrives, so its pulse stays at
        // the departure point until onAnimalReached redraws it.
        drawCheckpoints();
    }

    /// <summary>
    /// Returns an empty string when no candidate scores above 0. Candidates must be allowed for the
    /// animal and must differ from both the departure and the current checkpoint. Each is scored by
    /// getDistFromLine, and a higher score wins only when strictly greater, so ties keep the
    /// earlier child, and a candidate whose path passes exactly through the player is never chosen.
    /// </summary>
    string getNewCheckpointForAnimal(AnimalModel animal, Vector3 playerPos, string nearestCheckPointName)
    {
        Transform pointsHolder = transform.Find("Checkpoints");
        Vector3 nearestCheckPointPos = transform.Find("Checkpoints/" + nearestCheckPointName).position;
        float maxDist = 0.0f;
        string selectedCheckPoint = "";
        for (int i = 0; i < pointsHolder.childCount; i++)
        {
            Vector3 checkpointPos = pointsHolder.GetChild(i).position;
            string checkpointName = pointsHolder.GetChild(i).gameObject.name;
            if (animal.availableCheckpoints.Count > 0 && !animal.availableCheckpoints.Contains(checkpointName))
            {
                continue;
            }

            if (checkpointName.Equals(nearestCheckPointName))
            {
                continue;
            }

            float dist = getDistFromLine(nearestCheckPointPos, checkpointPos, playerPos);
            
            if (dist > maxDist && isValidCheckpointForAnimal(animal, checkpointName))
            {
                maxDist = dist;
                selectedCheckPoint = checkpointName;
            }
        }

        return selectedCheckPoint;
    }

    void moveAnimal(AnimalModel animal, string newCheckPt)
    {
        Transform animalHolder = transform.Find("Animals");
        for (int i = 0; i < animalHolder.childCount; i++)
        {
            Transform animalObj = animalHolder.GetChild(i);
            if (!animalObj.name.Equals(animal.animalId))
            {
                continue;
            }

            // If no checkpoint has the given name, the target stays at the origin.
            Vector3 newPos = Vector3.zero;
            Transform checkpointHolder = transform.Find("Checkpoints");
            for (int j = 0; j < checkpointHolder.childCount; j++)
            {
                Transform checkpoint = checkpointHolder.GetChild(j);
                if (!checkpoint.name.Equals(newCheckPt))
                {
                    continue;
                }

                newPos = checkpoint.position;
                break;
            }

            // A random delay of 0 to 0.1 s staggers animals that start together.
            animalObj.GetComponent<AnimalBehaviour>().moveTo(UnityEngine.Random.Range(0.0f, 0.1f), newPos, animal, newCheckPt);
        }
        
        // The sound plays once per call, whether or not an animal object matched.
        AudioManager.playSFX.Invoke(SFXType.Mouse);
    }

    /// <summary>
    /// Measures in the XZ plane how far p lies from segment l1–l2. If either end angle exceeds 90°,
    /// p lies beyond that end and float.MaxValue is returned, which outranks any perpendicular
    /// distance. Example: l1 (0,0,0), l2 (4,0,0), p (2,0,3) gives an angle of 56.3° and 3.61·sin
    /// 56.3° = 3.0; p (5,0,1) gives an angle at l2 of 135°, so the result is MaxValue.
    /// </summary>
    float getDistFromLine(Vector3 l1, Vector3 l2, Vector3 p)
    {
        Vector2 l1l2 = new Vector2(l2.x - l1.x, l2.z - l1.z);
        Vector2 l1p = new Vector2(p.x - l1.x, p.z - l1.z);
        Vector2 l2p = new Vector2(p.x - l2.x, p.z - l2.z);
        float angle = Vector2.Angle(l1l2, l1p);
        float angle2 = Vector2.Angle(-l1l2, l2p);
        if (angle > 90.0f || angle2 > 90.0f)
        {
            return float.MaxValue;
        }
        return l1p.magnitude * Mathf.Sin(angle * Mathf.Deg2Rad);
    }

    void drawDoor()
    {
        Transform doorHolder = transform.Find("Doors");
        // Starts true, so an empty animal list counts as all dead.
        bool allDead = true;
        foreach (AnimalModel animal in animals)
        {
            allDead &= animal.isDead;
        }

        int remAnimalCount = getRemainingAnimals();
        
        for (int i = 0; i < doorHolder.childCount; i++)
        {
            Transform doorObj = doorHolder.GetChild(i);
            doorObj.transform.Find("door").GetComponentInChildren<Renderer>().material = allDead ? doorOpenMat : doorCloseMat;

            // Only doors still active start sinking; a door that is already hidden is left alone.
            if (allDead && doorObj.gameObject.activeSelf)
            {
                StartCoroutine(doorDisappearRoutine(doorObj));
            }            
            
            doorObj.GetComponentInChildren<TextMeshPro>().text = remAnimalCount.ToString();
            // The count label hides once every animal is dead.
            doorObj.GetComponentInChildren<TextMeshPro>().gameObject.SetActive(!allDead);
        }
    }

    bool isValidCheckpointForAnimal(AnimalModel animal, string checkPointId)
    {
        if (animal.checkpointId.Equals(checkPointId))
        {
            return false;
        }
        
        if (animal.availableCheckpoints.Count == 0)
        {
            return true;
        }
        
        return animal.availableCheckpoints.Contains(checkPointId);
    }

    void drawCheckpoints()
    {
        //for each animal draw a checkpoint
        Transform pointsHolder = transform.Find("Checkpoints");

        //kill active shake tweens
        foreach (var shakeTween in _shakeTweens)
        { 
            _shakeTweens[shakeTween.Key].Kill(false);
        }
        _shakeTweens.Clear();

        //reset positions
        for (int i = 0; i < pointsHolder.childCount; i++)
        {
            pointsHolder.GetChild(i).localPosition = _originalCheckPositions[i];
        }
        
        List<string> drawn = new List<string>();
        foreach (AnimalModel animal in animals)
        {
            Transform checkPoint = pointsHolder.Find(animal.checkpointId);
            // The drawn list keeps one pulse per checkpoint when several animals share it; it also
            // keeps Add from meeting a duplicate key.
            if (drawn.Contains(animal.checkpointId) || animal.isDead)
            {
                continue;
            }
            
            drawn.Add(animal.checkpointId);

            checkPoint.DOKill(false);
            // Each cycle waits 0.5 s and then shakes for 0.25 s in X and Z, looping without end.
            var tween = checkPoint.DOShakePosition(0.25f, new Vector3(0.5f, 0.0f, 0.5f), 50, 90.0f, false, true);
            Sequence pulseSeq = DOTween.Sequence();
            pulseSeq.AppendInterval(0.5f);
            pulseSeq.Append(tween);
            pulseSeq.SetLoops(-1);
            _shakeTweens.Add(animal.checkpointId, pulseSeq);
        }
    }

    /// <summary>
    /// Shows the checkpoint's "fx" child, plays its particles, and hides it again after 1 s.
    /// </summary>
    void runAnimalLeaveEffect(string checkPoint)
    {
        Transform checkpoint = transform.Find("Checkpoints/" + checkPoint);
        GameObject fx = checkpoint.transform.Find("fx").gameObject;
        fx.SetActive(true);
        fx.GetComponent<ParticleSystem>().Play();
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(1.0f);
        seq.AppendCallback(() =>
        {
            fx.SetActive(false);
        });
    }

    int getRemainingAnimals()
    {
        int count = 0;
        foreach (AnimalModel am in animals)
        {
            count += am.isDead ? 0 : 1;
        }

        return count;
    }

    /// <summary>
    /// The door shakes for 3 s while its first child sinks over 1.5 s. Once the sinking ends, the
    /// door is hidden, which also removes it from isBlocking. PuzzleBehaviour is then told the
    /// door's name.
    /// </summary>
    IEnumerator doorDisappearRoutine(Transform door)
    {
        Vector3 origPos = door.transform.GetChild(0).localPosition;
        door.DOShakePosition(3.0f, new Vector3(0.1f, 0.0f, 0.1f), 20, 90.0f, false, true);
        
        float animDuration = 1.5f;
        // Sinks the first child 2.2 below its own local height.
        door.transform.GetChild(0).DOLocalMoveY(origPos.y - 2.2f, animDuration);
        
        yield return new WaitForSeconds(animDuration);
        door.gameObject.SetActive(false);
        GetComponentInParent<PuzzleBehaviour>().doorOpened(door.name);
    }

    /// <summary>
    /// Draws a small wire cube at each tile from getTilesOccupied.
    /// </summary>
    private void OnDrawGizmos()
    {
        List<Vector3Int> pos = getTilesOccupied();
        foreach (Vector3Int doorPos in pos)
        {
            Gizmos.DrawWireCube(TileUtils.getWorldPosFromTile(doorPos), 0.2f * Vector3.one);
        }
    }
}
