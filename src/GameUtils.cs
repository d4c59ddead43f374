/*
 * Maps scene names to area indices and answers area rules: coins needed to enter, completion and
 * lives allowed. Most helpers build on getSceneIndex, and the access and completion checks read
 * shared progress from GameState's singleton.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene names: "Overworld", "MenuScene", areas "Area{i}" (i = 0..8) and puzzles "{i}_{n}" of area i.
/// </summary>
public static class GameUtils
{
    public const float SPEED = 4f;
    public const int ATTACK_ANIMAL_DIM = 1;

    public static string getSceneName(int index)
    {
        return "Area" + index;
    }

    /// <summary>
    /// The area index of an area or puzzle scene ("Area3" and "3_2" give 3), else -1.
    /// </summary>
    public static int getSceneIndex(string sceneName)
    {
        if (sceneName.StartsWith("Area"))
            sceneName = sceneName.Substring(4);
        else if (!sceneName.Contains("_"))
            return -1;

        int index;
        // "Area3" is cut to "3" and "3_2" splits to "3", both giving 3; "AreaX" fails TryParse and
        // gives -1.
        return int.TryParse(sceneName.Split('_')[0], out index) ? index : -1;
    }

    public static string getAreaName(string puzzleId)
    {
        return getSceneName(getSceneIndex(puzzleId));
    }

    public static bool isPuzzleArea()
    {
        return SceneManager.GetActiveScene().name.Contains("_");
    }

    public static bool isNormalLevel()
    {
        return SceneManager.GetActiveScene().name != "8_8";
    }

    public static int getCoinCount(int areaIndex)
    {
        return 3;
    }

    public static int getCoinsNeeded(int areaIndex)
    {
        return 3 * areaIndex;
    }

    public static bool canAccessArea(int areaIndex)
    {
        // With 12 coins collected, areas 0 to 4 can be entered, since area 4 needs 3 * 4.
        return GameState.getInstance().progressState.coinsCollected.Count >= getCoinsNeeded(areaIndex);
    }

    public static bool isAreaComplete(int areaIndex)
    {
        // With progress 3, areas 0, 1 and 2 count as complete.
        return areaIndex < GameState.getInstance().progressState.progress;
    }

    public static int getMaxLivesForArea(string sceneName)
    {
        // "Area2" or "2_5" allow 3 lives; a scene with no index gives 0.
        return getSceneIndex(sceneName) + 1;
    }
}
