/*
 * Rune puzzle that opens a portal once every step is occupied at the same time, then carries the
 * player back to the overworld. refresh counts PuzzleSteps children with a nonzero collision count
 * and lights that many portal markers. When the count equals the marker count, refresh marks the
 * rune activated and turns on the portal. The portal's trigger calls onEnteredPortal, which starts
 * teleport once. On onStartNewLife, resetAll clears every step's count and refreshes, while
 * _activated stays set.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RuneEntity : MonoBehaviour
{
    private bool _activated;
    private bool _isTeleporting;
    
    // Start is called before the first frame update
    void Start()
    {
        refresh();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnEnable()
    {
        NineLivesEvents.onStartNewLife += resetAll;
    }

    private void OnDisable()
    {
        NineLivesEvents.onStartNewLife -= resetAll;
    }

    public void refresh()
    {
        //count the amount of collisions, set the portal to active if all collide
        Transform puzzleSteps = transform.Find("PuzzleSteps");
        Transform portal = transform.Find("Portal");

        int count = 0;

        //check for collisions
        for (int i = 0; i < puzzleSteps.childCount; i++)
        {
            var step = puzzleSteps.GetChild(i).GetComponent<RuneBehaviour>();

            count += step.getCollisionCount() > 0 ? 1 : 0;
        }

        Transform markers = portal.GetChild(0).Find("Highlights");
        for (int i = 0; i < markers.childCount; i++)
        {
            // Example: with 3 markers and 2 occupied steps, markers 0 and 1 light; every marker
            // lights once the rune is activated.
            markers.GetChild(i).gameObject.SetActive(i < count || _activated);
        }

        // The solved sound plays on the first match only, since _activated stays true afterwards.
        if (count == markers.childCount)
        {
            if (!_activated)
            {
                AudioManager.playSFX(SFXType.Solved);
            }
            _activated = true;
            portal.GetComponentInChildren<RunePortalBehaviour>().activate();
        }
    }

    public void onEnteredPortal()
    {
        // Only the first collider to enter starts the travel.
        if (_activated && !_isTeleporting)
        {
            _isTeleporting = true;
            StartCoroutine(teleport());
        }
    }

    IEnumerator teleport()
    {
        int currScene = GameUtils.getSceneIndex(SceneManager.GetActiveScene().name);
        
        // Progress rises by one only while it has not passed this scene's index, so replaying an
        // earlier area does not advance it.
        if (GameState.getInstance().progressState.progress <= currScene)
        {
            GameState.getInstance().progressState.progress++;
            GameState.getInstance().saveToFile();
        }
        
        yield return new WaitForSeconds(0.5f);
        this.transform.Find("Portal").GetComponentInChildren<RunePortalBehaviour>().beamUp();
        NineLivesEvents.onBeamUp();
        yield return new WaitForSeconds(1f);
        NineLivesEvents.travelToArea("Overworld");
    }

    public bool isActivated()
    {
        return this._activated;
    }

    private void resetAll()
    {
        Transform puzzleSteps = transform.Find("PuzzleSteps");
        for (int i = 0; i < puzzleSteps.childCount; i++)
        {
            puzzleSteps.GetChild(i).GetComponent<RuneBehaviour>().onReset();
        }
        refresh();
    }
}
