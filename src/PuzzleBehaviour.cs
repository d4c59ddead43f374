using UnityEngine;

/// <summary>
/// Root of a puzzle; its GameObject is named as the puzzle id, e.g. "0_1".
/// </summary>
public class PuzzleBehaviour : MonoBehaviour
{
    public string exitDoor;

    public void activate(bool active)
    {
        bool isSolved = GameState.getInstance().progressState.solved.Contains(name);
        foreach (var entity in GetComponentsInChildren<Entity>(true))
        {
            entity.activate(active, isSolved);
        }
    }

    public void doorOpened(string door)
    {
        var solved = GameState.getInstance().progressState.solved;
        if (door == exitDoor && !solved.Contains(name))
        {
            solved.Add(name);
            NineLivesEvents.onPuzzleSolved(name);
        }
    }
}
