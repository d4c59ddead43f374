/*
 * Runs the play loop of a scene by turning NineLivesEvents into respawns and scene changes; the
 * events cover deaths, drownings, puzzle and area triggers, coins and undo requests. When the
 * player dies, MoveRecorder's moves are stored as a life in the GameState singleton. restart()
 * then warps the player to the spawn point and rebuilds one ghost per stored life, or in a final
 * level the fixed lives read from a JSON resource. A scene change unloads the current scene, loads
 * the next additively and makes it active, then cleanRestart wipes the ghosts and raises
 * onStartNewLife. While the kill and scene-change coroutines run, _resetting is set, and resetGame
 * ignores requests during that time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine.AI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cinemachine;
using UnityEngine.UI;
using Random = UnityEngine.Random;


public class GameManager : MonoBehaviour
{
    public GameObject player;
    public GameObject ghostPrefab;
    public GameObject undoDialog;
    public GameObject exitDialog;
    public GameObject introMask;
    public Transform ghostParent;

    public Material playerMat;
    TutorialManager _tm;
    /// <summary>
    /// Id of the puzzle step trigger the player is standing on, or empty; enterArea reads it to
    /// decide where Return leads.
    /// </summary>
    string _activePuzzleStep = "";
    string _activeArea = "";
    /// <summary>
    /// Puzzle scene most recently left; getSpawnCenter uses it to place the player at that puzzle
    /// when the area has no SpawnEntity.
    /// </summary>
    string _lastSolved = "";
    EntityManager _em;
    bool _resetting;
    bool _paused;

    void Awake()
    {
        // Turns off the Unity logger, so the Debug.Log calls in this class print nothing.
        Debug.unityLogger.logEnabled = false;

    }

    void Start()
    {
        // The intro plays only when the preference is 1, and the preference is cleared so it does
        // not play again; introRoutine starts the music itself when it finishes.
        if (PlayerPrefs.GetInt("show_intro") == 1)
        {
            StartCoroutine(introRoutine());
            PlayerPrefs.SetInt("show_intro", 0);
        }
        else
        {
            AudioManager.onStartMusic.Invoke();
        }
        _tm = FindObjectOfType<TutorialManager>();
        StartCoroutine(initializeRoutine());
    }

    // Update is called once per frame
    void Update()
    {
        // Once onOutro sets _paused, nothing in this class clears it, so keyboard input stays
        // ignored.
        if (_paused)
            return;
        
        // The else-if chain handles one key per frame, with priority Space, then Backspace, then
        // Return; canPress lets a TutorialManager block keys.
        if (Input.GetKeyDown(KeyCode.Space) && canPress(KeyCode.Space))
        {
            resetGame(DeathType.Suicide);
        }
        else if (Input.GetKeyDown(KeyCode.Backspace) && canPress(KeyCode.Backspace))
        {
            NineLivesEvents.onShowUndo.Invoke(true);
        }
        else if (Input.GetKeyDown(KeyCode.Return) && canPress(KeyCode.Return))
        {
            enterArea();
        }
    }

    void OnEnable()
    {
        _em = FindObjectOfType<EntityManager>();
        // Each handler added here is removed in OnDisable; when adding an event, keep both lists
        // in step.
        NineLivesEvents.onKill += onKilled;
        NineLivesEvents.onDrown += onDrown;
        NineLivesEvents.onChangeSpawnTile += onChangedSpawnTile;
        NineLivesEvents.onPuzzleSolved += onPuzzleSolved;
        NineLivesEvents.onPuzzleStepEntered += onPuzzleStepEntered;
        NineLivesEvents.onAreaStepEntered += onAreaStepEntered;
        NineLivesEvents.travelToArea += travelToArea;
        NineLivesEvents.onBeamUp += onBeamUp;
        NineLivesEvents.onCleanStart += cleanRestart;
        NineLivesEvents.onUndo += cancelLife;
        NineLivesEvents.onLeaveArea += leaveArea;
        NineLivesEvents.onCollectibleCollected += onCollected;
        NineLivesEvents.onEnterArea += enterArea;
        NineLivesEvents.onNullified += onNullified;
        NineLivesEvents.onOutro += onPaused;
        NineLivesEvents.onShowUndo += onShowUndo;
    }

    void OnDisable()
    {
        NineLivesEvents.onKill -= onKilled;
        NineLivesEvents.onDrown -= onDrown;
        NineLivesEvents.onChangeSpawnTile -= onChangedSpawnTile;
        NineLivesEvents.onPuzzleSolved -= onPuzzleSolved;
        NineLivesEvents.onPuzzleStepEntered -= onPuzzleStepEntered;
        NineLivesEvents.onAreaStepEntered -= onAreaStepEntered;
        NineLivesEvents.travelToArea -= travelToArea;
        NineLivesEvents.onBeamUp -= onBeamUp;
        NineLivesEvents.onCleanStart -= cleanRestart;
        NineLivesEvents.onUndo -= cancelLife;
        NineLivesEvents.onLeaveArea -= leaveArea;
        NineLivesEvents.onEnterArea -= enterArea;
        NineLivesEvents.onCollectibleCollected -= onCollected;
        NineLivesEvents.onNullified -= onNullified;
        NineLivesEvents.onOutro -= onPaused;
        NineLivesEvents.onShowUndo -= onShowUndo;
    }

    void onPaused()
    {
        _paused = true;
    }

    void onShowUndo(bool b)
    {
        // Only true opens the dialog; false is ignored here.
        if (b)
        {
            showUndo();
        }
    }

    void travelToArea(string newArea)
    {
        StartCoroutine(changeScene(newArea));
    }

    void onPuzzleSolved(string puzzleId)
    {
        // A solved puzzle sends the player back to its area and saves progress before leaving.
        StartCoroutine(travelToPuzzleAndBack(puzzleId, true, true));
    }

    void onPuzzleStepEntered(string puzzleId, bool entered)
    {
        // Leaving the trigger clears the id, so Return no longer enters that puzzle.
        _activePuzzleStep = entered ? puzzleId : "";
    }

    void onAreaStepEntered(string areaName, bool entered)
    {
        _activeArea = entered ? areaName : "";
    }

    void onChangedSpawnTile()
    {
        // Lives are wiped only in normal levels; in a final level the ghosts come from the JSON
        // resource and stay.
        if (GameUtils.isNormalLevel())
        {
            killGhosts();
        }
    }

    void cleanRestart()
    {
        // Lives are cleared before restart, so restart spawns no ghosts from them.
        killGhosts();
        restart();
        NineLivesEvents.onStartNewLife.Invoke();
    }

    void onCollected(CollectibleType type)
    {
        // Coin ids have the form c{areaIndex}_{n} for n from 1 to the area's count; area 2 with 3
        // coins needs c2_1, c2_2 and c2_3 all collected. With a count of 0, reachedCount stays
        // true, so any coin pickup leaves the area.
        if (type == CollectibleType.Coin)
        {
            int areaIndex = GameUtils.getSceneIndex(SceneManager.GetActiveScene().name);
            int count = GameUtils.getCoinCount(areaIndex);
            string prefix = $"c{areaIndex}_";
            bool reachedCount = true;
            for (int i = 1; i <= count; i++)
            {
                reachedCount &= GameState.getInstance().progressState.coinsCollected.Contains($"{prefix}{i}");
            }

            if (reachedCount)
            {
                leaveArea();
            }
        }
    }

    void leaveArea()
    {
        string scene = SceneManager.GetActiveScene().name;
        // A scene name containing '_' counts as a puzzle: progress is saved and the player returns
        // to its area. Overworld exits to MenuScene, and any other scene goes to Overworld.
        string[] split = scene.Split('_');
        _activePuzzleStep = "";
        if (split.Length > 1)
        {
            _lastSolved = scene;
            GameState.getInstance().saveToFile();
            StartCoroutine(travelToPuzzleAndBack(scene, true));
        }
        else if (scene.Equals("Overworld"))
        {
            SceneManager.LoadScene("MenuScene");
        }
        else
        {
            travelToArea("Overworld");
        }
    }

    void enterArea()
    {
        // A puzzle step wins over an area step, and each is cleared once used, so a second Return
        // does nothing until a trigger is entered again.
        if (_activePuzzleStep.Length > 0)
        {
            StartCoroutine(travelToPuzzleAndBack(_activePuzzleStep, false));
            _activePuzzleStep = "";
        }
        else if (_activeArea.Length > 0)
        {
            travelToArea(_activeArea);
            _activeArea = "";
        }
    }

    /// <summary>
    /// With isReplay, lifeCount counts back from the newest life: with 5 past lives and lifeCount 1
    /// the index is 3, so restart spawns ghosts 0 to 2 and finishRecording overwrites life 3.
    /// Without replay, the newest lifeCount lives are dropped and -10 marks that the next run is
    /// appended.
    /// </summary>
    void cancelLife(int lifeCount = 0, bool isReplay = false)
    {
        int index = GameUtils.getSceneIndex(SceneManager.GetActiveScene().name);
        if(isReplay)
        {
            int replayIndex = GameState.getInstance().pastLives.Count - lifeCount - 1;
            GameState.getInstance().setReplayLife(replayIndex);
        }
        else
        {
            GameState.getInstance().killGhosts(lifeCount);
            GameState.getInstance().setReplayLife(-10);
        }
        // The recorder is cleared so the cancelled run is not stored as a life.
        player.GetComponent<MoveRecorder>().reset();
        for (int i = 0; i < ghostParent.childCount; i++)
        {
            ghostParent.GetChild(i).GetComponent<GhostMovement>().erase();
        }

        restart();
        NineLivesEvents.onStartNewLife.Invoke();
    }

    void showUndo()
    {
        undoDialog.gameObject.SetActive(true);
    }

    void killGhosts()
    {
        // The recorder is cleared with the lives, so a partial run is not kept either.
        player.GetComponent<MoveRecorder>().reset();
        GameState.getInstance().killGhosts();

        for (int i = 0; i < ghostParent.childCount; i++)
        {
            ghostParent.GetChild(i).GetComponent<GhostMovement>().erase();
        }
    }

    void onNullified(GameObject gObj)
    {
        // In a final level, nullifying the player counts as suicide, and then the all-dead check
        // may start a clean restart.
        if (gObj == player && !GameUtils.isNormalLevel())
            resetGame(DeathType.Suicide);

        if (!GameUtils.isNormalLevel())
        {
            resetOnEveryonesDeath();
            return;
        }
    }

    void onKilled(GameObject obj, DeathType type)
    {
        // Player deaths go through resetGame and ghosts are simply killed; other objects are
        // ignored. In a final level, any death runs the all-dead check.
        if (obj == player)
        {
            resetGame(type);
        }
        else if (obj.GetComponent<GhostMovement>() != null)
        {
            obj.GetComponent<GhostMovement>().kill();
        }

        if (!GameUtils.isNormalLevel())
        {
            resetOnEveryonesDeath();
        }
    }

    void onDrown(GameObject obj)
    {
        // Drowning skips the self-kill animation and the _resetting guard. It records the life and
        // respawns directly, and raises onResetGame in every kind of level, where resetGame does
        // so only in normal levels.
        if (obj == player)
        {
            StartCoroutine(onKilled());
            NineLivesEvents.onResetGame?.Invoke();
        }
    }

    public void resetGame(DeathType deathType)
    {
        // Drops overlapping kills, such as Space pressed again during the death animation.
        if (_resetting)
            return;

        StartCoroutine(playerKillRoutine(deathType));
        // onResetGame fires as the kill starts, before the death animation ends.
        if (NineLivesEvents.onResetGame != null && GameUtils.isNormalLevel()) 
            NineLivesEvents.onResetGame.Invoke();
    }

    void resetOnEveryonesDeath()
    {
        // Every MovementHandler must report dead; if none are found, isEveryoneDead stays true and
        // a clean start is raised.
        var movementHandlers = FindObjectsOfType<MovementHandler>();
        bool isEveryoneDead = true;
        foreach (var mh in movementHandlers)
        {
            isEveryoneDead &= mh.isDead();
        }

        if (isEveryoneDead)
        {
            NineLivesEvents.onCleanStart.Invoke();
        }
    }

    IEnumerator initializeRoutine()
    {
        restart();
        yield return null;
        NineLivesEvents.onStartNewLife.Invoke();
    }

    IEnumerator playerKillRoutine(DeathType deathType)
    {
        // The flag stays set through the death animation and the respawn delays, so resetGame
        // calls in that time are dropped.
        _resetting = true;
        yield return player.GetComponent<PlayerMovement>().selfKillRoutine(deathType);
        yield return onKilled();
        _resetting = false;
    }
    
    /// <summary>
    /// Stores the finished run, then after 0.25 s respawns, and after another 0.5 s raises
    /// onStartNewLife. Both steps happen only in normal levels; a final level restarts through
    /// resetOnEveryonesDeath instead.
    /// </summary>
    IEnumerator onKilled()
    {
        finishRecording();
        yield return new WaitForSeconds(0.25f);
        if (GameUtils.isNormalLevel())
        {
            restart();
            yield return new WaitForSeconds(0.5f);
            NineLivesEvents.onStartNewLife.Invoke();
        }
    }

    void finishRecording()
    {
        var moves = player.GetComponent<MoveRecorder>().getMoves();
        bool isReverse = player.GetComponent<MoveRecorder>().isReverse();
        int replayLifeIndex = GameState.getInstance().getReplayLife();
        // -10 means a fresh run, which addLife appends (or uses to clear every life at the cap).
        // Any other index is the life chosen by cancelLife: it is overwritten, and the index is
        // reset.
        if (replayLifeIndex == -10)
        {
            GameState.getInstance().addLife(moves, isReverse);
        }
        else
        {
            Debug.Log($"Undo life index {replayLifeIndex}");
            Debug.Log($"Past lives {GameState.getInstance().pastLives.Count}");
            GameState.getInstance().pastLives[replayLifeIndex] = moves;
            // reverseLives can be shorter than pastLives, so the flag is written only where the
            // slot exists; isReverseAt reads missing slots as false.
            if(GameState.getInstance().reverseLives.Count > replayLifeIndex)
                GameState.getInstance().reverseLives[replayLifeIndex] = isReverse;
            GameState.getInstance().setReplayLife(-10);
        }

        player.GetComponent<MoveRecorder>().reset();
    }

    void restart()
    {
        var spawnCenter = getSpawnCenter();
        // isStopped may be set only while the agent is on a NavMesh; Warp then moves it to the
        // spawn point either way.
        if (player.GetComponent<NavMeshAgent>().isOnNavMesh)
        {
            player.GetComponent<NavMeshAgent>().isStopped = true;
        }
        player.GetComponent<NavMeshAgent>().Warp(spawnCenter);
        // Puts the "hero/dead" child back to unit scale, zero local height and no rotation.
        Transform currentCorpseParent = player.transform.Find("hero/dead");
        currentCorpseParent.localScale = Vector3.one;
        currentCorpseParent.localPosition = new Vector3(currentCorpseParent.localPosition.x, 0f, currentCorpseParent.localPosition.z);
        currentCorpseParent.transform.localRotation = Quaternion.Euler(Vector3.zero);

        // Existing ghosts are destroyed before new ones are built from the stored lives.
        for (int i = 0; i < ghostParent.childCount; i++)
        {
            ghostParent.GetChild(i).GetComponent<GhostMovement>().destroy();
        }
        
        if (GameUtils.isNormalLevel())
        {
            int newGhostCount = GameState.getInstance().pastLives.Count;
            // During a replay, only lives before the replay index become ghosts; replay index 2
            // spawns ghosts 0 and 1.
            if (GameState.getInstance().getReplayLife() != -10)
            {
                newGhostCount = GameState.getInstance().getReplayLife();
            }

            Debug.Log($"Ghost count {newGhostCount}");
            for (int i = 0; i < newGhostCount; i++)
            {
                bool isReverse = GameState.getInstance().isReverseAt(i);
                createGhost(i, GameState.getInstance().getMovesAt(i), isReverse);
            }
        }
        else
        {
            createFinalLevel();
        }
    }

    /// <summary>
    /// The spawn point is chosen in order: a SpawnEntity in the scene, which is also told to
    /// activate its puzzle; then the PuzzleEntity whose id matches _lastSolved; otherwise the world
    /// origin.
    /// </summary>
    Vector3 getSpawnCenter()
    {
        var se = FindObjectOfType<SpawnEntity>();
        if (se != null)
        {
            se.onActivatePuzzle(se.puzzle);
            return se.transform.position;
        }

        if (_lastSolved.Length > 0)
        {
            var peList = FindObjectsOfType<PuzzleEntity>();
            foreach (var pe in peList)
            {
                if (pe.puzzleId.Equals(_lastSolved))
                {
                    return pe.transform.position;
                }
            }
        }

        return Vector3.zero;
    }

    void onBeamUp()
    {
        player.gameObject.SetActive(false);
    }

    GameObject createGhost(int i, List<GhostMove> ghostMoves, bool reverse)
    {
        var ghostInstance = Instantiate(ghostPrefab, ghostParent);
        ghostInstance.GetComponent<GhostMovement>().setMoves(ghostMoves, reverse);
        // The ghost starts at the first point of its first move, so both lists must be non-empty.
        ghostInstance.transform.position = ghostMoves[0].movePoints[0];
        return ghostInstance;
    }

    /// <summary>
    /// Lives come from a TextAsset in Resources named after the active scene. The life at index
    /// active is skipped, and the last life uses the player material. With 4 lives and active 1,
    /// ghosts 0, 2 and 3 spawn, and ghost 3 uses playerMat.
    /// </summary>
    void createFinalLevel()
    {
        string jsonData = Resources.Load<TextAsset>(SceneManager.GetActiveScene().name).text;
        var ghostLives = JsonUtility.FromJson<GhostLives>(jsonData);
        for (int i = 0; i < ghostLives.lives.Count; i++)
        {
            if (i != ghostLives.active)
            {
                var isReverse = ghostLives.lives[i].reverse;
                var ghost = createGhost(i, ghostLives.lives[i].moves, isReverse);
                if (i == ghostLives.lives.Count - 1)
                {
                    var renderers = ghost.GetComponentsInChildren<Renderer>(true);
                    foreach (var ren in renderers)
                    {
                        ren.sharedMaterial = playerMat;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Saves and announces the change, then waits 0.5 s. It then unloads the active scene,
    /// re-enables a player hidden by onBeamUp, loads the target additively and makes it active.
    /// Finally it rebuilds light probes and announces the new scene; single-frame yields separate
    /// the steps.
    /// </summary>
    IEnumerator changeScene(string sceneName)
    {
        _resetting = true;
        GameState.getInstance().saveToFile();
        NineLivesEvents.onChangeScene.Invoke();
        yield return new WaitForSeconds(.5f);
        SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene().name);
        yield return null;
        player.gameObject.SetActive(true);
        var loadSceneParameters = new LoadSceneParameters(LoadSceneMode.Additive);
        var newScene = SceneManager.LoadScene(sceneName, loadSceneParameters);
        yield return null;
        SceneManager.SetActiveScene(newScene);

        yield return null;
        LightProbes.TetrahedralizeAsync();

        yield return null;
        NineLivesEvents.onNewAreaLoaded.Invoke(newScene.name);
        // Cleared so the new area does not spawn the player at a puzzle from the previous one.
        _lastSolved = "";
        _resetting = false;
        cleanRestart();
    }

    IEnumerator travelToPuzzleAndBack(string puzzleName, bool isReturning, bool saveGame = false)
    {
        _resetting = true;
        // The save and its 1 s pause happen only when returning with saveGame set.
        if (isReturning & saveGame)
        {
            _activePuzzleStep = "";
            GameState.getInstance().saveToFile();
            yield return new WaitForSeconds(1f);
        }

        string areaName = GameUtils.getAreaName(puzzleName);
        // isReturning picks the direction: unload the puzzle and load its area, or unload the area
        // and load the puzzle.
        string unloadScene = isReturning ? puzzleName : areaName;
        string loadScene = isReturning ? areaName : puzzleName;

        NineLivesEvents.onChangeScene.Invoke();
        yield return new WaitForSeconds(.5f);
        SceneManager.UnloadSceneAsync(unloadScene);
        yield return null;
        
        var loadSceneParameters = new LoadSceneParameters(LoadSceneMode.Additive);
        var newScene = SceneManager.LoadScene(loadScene, loadSceneParameters);
        yield return null;
        SceneManager.SetActiveScene(newScene);
        yield return null;
        NineLivesEvents.onNewAreaLoaded.Invoke(newScene.name);

        if (isReturning)
        {
            // Set before cleanRestart, so getSpawnCenter can place the player at the solved puzzle
            // if the area has no SpawnEntity.
            _lastSolved = puzzleName;
        }
        
        _resetting = false;
        cleanRestart();
    }

    /// <summary>
    /// Types each of two texts one character per frame and holds each for up to 2.5 s or until a
    /// key is pressed. The text and the black mask then fade from alpha 1 to 0 over 2 s; at t = 1
    /// the alpha is 0.5.
    /// </summary>
    IEnumerator introRoutine()
    {
        introMask.SetActive(true);
        var introTmp = introMask.GetComponentInChildren<TextMeshProUGUI>();
        string introText = TextUtils.getText("intro_text");
        introTmp.maxVisibleCharacters = 0;
        introTmp.text = introText;
        for (int i = 0; i < introText.Length; i++)
        {
            introTmp.maxVisibleCharacters++;
            yield return null;
        }

        float t = 0f;
        while (t < 2.5f)
        {
            yield return null;
            t += Time.deltaTime;
            if (Input.anyKeyDown)
                break;
        }

        introTmp.maxVisibleCharacters = 0;
        introText = TextUtils.getText("intro_text_2");
        introTmp.text = introText;
        for (int i = 0; i < introText.Length; i++)
        {
            introTmp.maxVisibleCharacters++;
            yield return null;
        }

        t = 0f;
        while (t < 2.5f)
        {
            yield return null;
            t += Time.deltaTime;
            if (Input.anyKeyDown)
                break;
        }

        t = 0f;
        while (t < 2f)
        {
            introTmp.color = new Color(1f, 1f, 1f,1 - (t/2));
            introMask.GetComponentInChildren<Image>().color = new Color(0f, 0f, 0f, 1 - t/2);
            t += Time.deltaTime;
            yield return null;
        }
        introMask.SetActive(false);
        AudioManager.onStartMusic.Invoke();
    }

    bool canPress(KeyCode key)
    {
        // Without a TutorialManager, every key is allowed.
        if (_tm == null)
            return true;

        return _tm.canPress(key);
    }
}
