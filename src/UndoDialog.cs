/*
 * Closes its own dialog, then raises onUndo with the life count: false for undo, true for replay.
 */
using UnityEngine;

public class UndoDialog : MonoBehaviour
{
    public void undo(int lifeCount)
    {
        gameObject.SetActive(false);
        NineLivesEvents.onUndo(lifeCount, false);
    }

    public void replay(int lifeCount)
    {
        gameObject.SetActive(false);
        NineLivesEvents.onUndo(lifeCount, true);
    }
}
