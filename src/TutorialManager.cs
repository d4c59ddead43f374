using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keys in lockedKeys do nothing in GameManager while this is in the scene.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public List<KeyCode> lockedKeys;

    public bool canPress(KeyCode key)
    {
        return !lockedKeys.Contains(key);
    }
}
