/*
 * Runs the ending camera sequence. Entering the puzzle step 8_8 enables this virtual camera at
 * priority 11 and activates the second one, and any other step drops this camera to 9. On the
 * outro event, the second camera goes to priority 12 and exitRoutine waits 8 s, fades the black
 * mask in, shows the text, fades the music and loads the menu scene.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OutroCamBehaviour : MonoBehaviour
{

    public CinemachineVirtualCamera outroCam2;
    public Image mask;
    public TextMeshProUGUI text;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnEnable()
    {
        NineLivesEvents.onPuzzleStepEntered += onPuzzleStep;
        NineLivesEvents.onOutro += onOutro;
    }

    private void OnDisable()
    {
        NineLivesEvents.onPuzzleStepEntered -= onPuzzleStep;
        NineLivesEvents.onOutro -= onOutro;
    }

    void onPuzzleStep(string puzzleId, bool entered)
    {
        if (puzzleId.Equals("8_8"))
        {
            GetComponent<CinemachineVirtualCamera>().enabled = true;
            outroCam2.gameObject.SetActive(true);
            GetComponent<CinemachineVirtualCamera>().Priority = 11;
        }
        else
        {
            GetComponent<CinemachineVirtualCamera>().Priority = 9;
        }

    }

    private void onOutro()
    {
        outroCam2.Priority = 12;
        StartCoroutine(exitRoutine());
    }

    IEnumerator exitRoutine()
    {
        float t = 0;
        yield return new WaitForSeconds(8);
        mask.gameObject.SetActive(true);
        while (t < 2.5f)
        {
            // Alpha rises linearly, reaching 0.5 at 1.25 s. The assignment after the loop pins it
            // at exactly 1.
            mask.color = new Color(0, 0, 0, t / 2.5f);
            t += Time.deltaTime;
            yield return null;
        }

        mask.color = new Color(0, 0, 0, 1);
        yield return new WaitForSeconds(1);
        text.gameObject.SetActive(true);
        t = 0;
        while (t < 1.5f)
        {
            text.color = new Color(1, 1, 1, t / 1.5f);
            t += Time.deltaTime;
            yield return null;
        }

        text.color = new Color(1, 1, 1, 1);
        AudioManager.fadeMusic(true, false);
        
        yield return new WaitForSeconds(2);

        SceneManager.LoadScene("MenuScene");
    }
}
