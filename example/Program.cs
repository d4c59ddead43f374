using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: plays the engine's part for the game's scripts. It builds the scenes, then reads typed
/// lines from standard input and prints the scene, the player's tile, the lives stored and the
/// ghosts alive after each.
///   right N / left N / up N / down N   hold that arrow key for N frames
///   space / backspace / return         press the key once (and run one frame)
///   undo N / replay N                  click the undo dialog
///   scroll N                           scroll the mouse wheel by N for one frame
///   wait N                             run N frames
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.reset();
        World.start();
        Host.frames(2);
        print("start");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            int n = words.Length > 1 ? int.Parse(words[1]) : 1;
            switch (words[0])
            {
                case "right": hold(KeyCode.RightArrow, n); break;
                case "left": hold(KeyCode.LeftArrow, n); break;
                case "up": hold(KeyCode.UpArrow, n); break;
                case "down": hold(KeyCode.DownArrow, n); break;
                case "space": press(KeyCode.Space); break;
                case "backspace": press(KeyCode.Backspace); break;
                case "return": press(KeyCode.Return); break;
                case "undo": GameObject.FindObjectOfType<UndoDialog>()?.undo(n); Host.frame(); break;
                case "replay": GameObject.FindObjectOfType<UndoDialog>()?.replay(n); Host.frame(); break;
                case "scroll": Host.scroll(n); Host.frame(); break;
                case "wait": Host.frames(n); break;
                default: Console.WriteLine($"unknown: {line}"); continue;
            }
            print(line.Trim());
        }
    }

    static void hold(KeyCode key, int frames)
    {
        Host.hold(key, true);
        Host.frames(frames);
        Host.hold(key, false);
        Host.frame();
    }

    static void press(KeyCode key)
    {
        Host.press(key);
        Host.frame();
    }

    static void print(string what)
    {
        var gm = GameObject.FindObjectOfType<GameManager>();
        string tile = "-";
        string ghosts = "";
        if (gm != null)
        {
            var t = TileUtils.getTilePositionFromWorld(gm.player.transform.position);
            tile = $"({t.x}, {t.z})";
            for (int i = 0; i < gm.ghostParent.childCount; i++)
            {
                var ghost = gm.ghostParent.GetChild(i);
                if (!ghost.gameObject.activeInHierarchy)
                    continue;
                var g = TileUtils.getTilePositionFromWorld(ghost.position);
                ghosts += $" ({g.x}, {g.z})";
            }
        }
        Console.WriteLine($"{what,-12} scene {SceneManager.GetActiveScene().name,-10} player {tile,-9} " +
                          $"lives {GameState.getInstance().pastLives.Count}  ghosts:{ghosts}");
    }
}
