/*
 * Builds overworld, area and final-level scenes to check collectibles kept across a reload, portal
 * lock and completion displays, puzzle doors, the final level's fixed lives, camera zoom, the
 * intro and outro, generated water textures, gizmos and tutorial key locks. Helpers create entity
 * hierarchies with the child names the components look up, such as Label, Lock, Coin/Count and
 * Gate, and the tests read those children back. Restart tests reset Host and GameState, and
 * sometimes restore the save file, before starting again.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldTests : GameTest
{
    static LifeEntity collectible(string id, CollectibleType type, float x, float z)
    {
        var item = World.entity<LifeEntity>(id, null, x, z);
        item.type = type;
        // The id passed in names both the node and the collectible's id, which is what ends up in
        // progress.coinsCollected or livesCollected.
        item.id = id;
        return item;
    }

    /// <summary>
    /// Portals stand in row z = 2. successColor is red, so a completed portal's label and sprite
    /// can be checked against red.
    /// </summary>
    static void portal(int area, float x)
    {
        var p = World.entity("Portal" + area, null, x, 2);
        World.node("Label", p.transform).AddComponent<TextMeshPro>();
        World.node("Effect", p.transform);
        World.node("Sprite", p.transform).AddComponent<SpriteRenderer>();
        World.node("Count", World.node("Coin", p.transform).transform).AddComponent<TextMeshPro>();
        World.node("Lock", p.transform);
        var entity = p.AddComponent<OverworldPortalEntity>();
        entity.areaIndex = area;
        entity.successColor = Color.red;
    }

    static GameObject door(string puzzle, float z)
    {
        var d = World.entity<DoorEntity>("Door" + puzzle, null, 0, z);
        d.puzzleId = puzzle;
        // Returns the Gate child, lifted to y 0.5, whose active state shows whether the door is
        // shut.
        return World.node("Gate", d.transform, y: 0.5f);
    }

    [Fact]
    public void collectedLivesAndCoinsAreSavedAndStayGoneAfterAReload()
    {
        System.Action build = () =>
        {
            World.buildArea0();
            collectible("c0_1", CollectibleType.Coin, 1, 0);
        };
        start("Area0", build);
        var notes = new List<string>();
        NineLivesEvents.onShowNotification += (text, show) => notes.Add(text);
        // Walking right picks up the coin at (1,0). The test expects buildArea0 to supply the life
        // "l0_1" found in livesCollected.
        hold(KeyCode.RightArrow, 20);
        Assert.Equal(tile(2, 0), tile(player));
        Assert.Equal(1, progress.totalLives);
        Assert.Single(notes);
        Assert.Empty(Object.FindObjectsOfType<LifeEntity>());
        // The save file is copied here so it can be written back after the reset and reused by the
        // restarted game.
        var save = File.ReadAllText(Host.persistentDataPath + "/save.dat");

        // The game starts again over the same save file.
        Host.reset();
        GameState.deleteInstance();
        File.WriteAllText(Host.persistentDataPath + "/save.dat", save);
        World.start("Area0", build);
        Host.frames(2);
        // After loading the save, collected items are absent from the start, and walking over
        // their tiles again changes neither the lists nor totalLives.
        Assert.Empty(Object.FindObjectsOfType<LifeEntity>());
        hold(KeyCode.RightArrow, 20);
        Assert.Equal(1, progress.totalLives);
        Assert.Equal(new[] { "c0_1" }, progress.coinsCollected);
        Assert.Equal(new[] { "l0_1" }, progress.livesCollected);
    }

    [Fact]
    public void portalsShowTheirLockOrCompletionDoorsOpenForSolvedPuzzlesAndTheSpawnShowsItsFire()
    {
        // Progress 1 with "0_1" solved: Portal0 shows as completed and Portal1 stays locked.
        progress.progress = 1;
        progress.solved.Add("0_1");
        GameObject open = null, shut = null;
        start("Overworld", () =>
        {
            World.floor(-2, -2, 2, 2);
            World.spawn("", 0, 0);
            portal(0, 1);
            portal(1, 2);
            open = door("0_1", 1);
            shut = door("0_2", -1);
        });
        var unlocked = GameObject.Find("Portal0").transform;
        Assert.Equal(Color.red, unlocked.Find("Label").GetComponent<TextMeshPro>().color);
        Assert.Equal(Color.red, unlocked.GetComponentInChildren<SpriteRenderer>().color);
        Assert.False(unlocked.Find("Lock").gameObject.activeSelf);
        var locked = GameObject.Find("Portal1").transform;
        Assert.True(locked.Find("Lock").gameObject.activeSelf);
        Assert.False(locked.Find("Label").gameObject.activeSelf);
        // The locked portal shows a price of three coins.
        Assert.Equal("x3", locked.Find("Coin/Count").GetComponent<TextMeshPro>().text);
        // Unlocked by three coins, it shows its label again.
        progress.coinsCollected.AddRange(new[] { "c0_1", "c0_2", "c0_3" });
        // reset() re-reads progress after the three coins are added, which hides the coin price
        // and shows the label.
        locked.GetComponent<OverworldPortalEntity>().reset();
        Assert.True(locked.Find("Label").gameObject.activeSelf);
        Assert.False(locked.Find("Coin").gameObject.activeSelf);

        // The door for solved "0_1" at z = 1 has its gate hidden, while "0_2" at z = -1 stays
        // shut.
        Assert.False(open.activeSelf);
        Assert.True(shut.activeSelf);
        hold(KeyCode.UpArrow, 60);
        // Walking up passes the open door and stops at (0,2), the floor's top edge.
        Assert.Equal(tile(0, 2), tile(player));
        hold(KeyCode.DownArrow, 120);
        // Walking down is stopped at (0,0) by the shut gate at (0,-1), and the spawn's fire child
        // is active.
        Assert.Equal(tile(0, 0), tile(player));
        Assert.True(GameObject.Find("Spawn/fire").activeSelf);
    }

    [Fact]
    public void theFinalLevelPlaysItsFixedLivesAndStartsCleanWhenEveryMoverIsDead()
    {
        start("8_8", () =>
        {
            World.floor(-1, -1, 3, 3);
            World.spawn("8_8", 0, 0);
        });
        // The final level starts with two preset ghosts at (1,0) and (2,0). The first has its own
        // material, and the second shares the player's.
        var ghosts = new[] { gm.ghostParent.GetChild(0).gameObject, gm.ghostParent.GetChild(1).gameObject };
        Assert.Equal(2, gm.ghostParent.childCount);
        Assert.Equal(tile(1, 0), tile(ghosts[0]));
        Assert.Equal(tile(2, 0), tile(ghosts[1]));
        Assert.NotSame(gm.playerMat, ghosts[0].GetComponentInChildren<Renderer>().sharedMaterial);
        Assert.Same(gm.playerMat, ghosts[1].GetComponentInChildren<Renderer>().sharedMaterial);

        // The player is nullified and the first ghost is killed, but with the second ghost still
        // alive the level does not restart yet.
        NineLivesEvents.onNullified(player);
        NineLivesEvents.onKill(ghosts[0], DeathType.Spike);
        Host.frame();
        Assert.True(player.GetComponent<MovementHandler>().isDead());
        Assert.True(ghosts[0].GetComponent<MovementHandler>().isDead());
        // Unity's overloaded equality treats destroyed objects as null, so this checks the second
        // ghost still exists.
        Assert.True(ghosts[1] != null);

        NineLivesEvents.onKill(ghosts[1], DeathType.Spike);
        Host.run(1);
        // Once every mover is dead, both old ghosts are destroyed and replaced by two new ones,
        // and the player is alive again at the spawn.
        Assert.True(ghosts[0] == null && ghosts[1] == null);
        Assert.Equal(2, gm.ghostParent.childCount);
        Assert.False(player.GetComponent<MovementHandler>().isDead());
        Assert.Equal(tile(0, 0), tile(player));
    }

    [Fact]
    public void theScrollWheelZoomsTheCameraBetweenThreeAndNine()
    {
        start();
        var cam = Object.FindObjectOfType<Camera>();
        // Forty scroll-downs are more than enough to reach the cap of 9, and sixty scroll-ups
        // reach the floor of 3.
        for (int i = 0; i < 40; i++)
        {
            Host.scroll(-1);
            Host.frame();
        }
        Assert.Equal(9f, cam.orthographicSize);
        for (int i = 0; i < 60; i++)
        {
            Host.scroll(1);
            Host.frame();
        }
        Assert.Equal(3f, cam.orthographicSize);
    }

    [Fact]
    public void theIntroTypesAndFadesBeforeTheMusicAndTheLastLifesOutroEndsInTheMenu()
    {
        // Turns the intro on for this run.
        PlayerPrefs.SetInt("show_intro", 1);
        OutroCamBehaviour outro = null;
        start("Area0", () =>
        {
            World.floor(-1, -1, 3, 1);
            World.spawn("", 0, 0);
            // The last life sits at (2,0), behind a puzzle tile for "8_8" at (1,0), so picking it
            // up ends the game through the outro.
            World.entity<PuzzleEntity>("PuzzleTile", null, 1, 0).puzzleId = "8_8";
            collectible("last", CollectibleType.Life, 2, 0);
            outro = World.node("OutroCam").AddComponent<OutroCamBehaviour>();
            // The outro camera's CinemachineVirtualCamera starts disabled, and OutroCam2, the mask
            // and the text start inactive, so the asserts can see them being switched on.
            outro.gameObject.AddComponent<CinemachineVirtualCamera>().enabled = false;
            outro.outroCam2 = World.node("OutroCam2", active: false).AddComponent<CinemachineVirtualCamera>();
            outro.mask = World.node("Mask", active: false).AddComponent<Image>();
            outro.text = World.node("Text", active: false).AddComponent<TextMeshProUGUI>();
        });
        var text = gm.introMask.GetComponentInChildren<TextMeshProUGUI>();
        var music = Object.FindObjectOfType<AudioManager>().musicSource;
        Assert.Equal(TextUtils.getText("intro_text"), text.text);
        // Typing has only just begun, so one to three characters are visible.
        Assert.InRange(text.maxVisibleCharacters, 1, 3);
        Host.run(4);
        Assert.Equal(TextUtils.getText("intro_text_2"), text.text);
        Assert.Empty(music.played);
        // By 4 seconds the second intro text is shown and no music has started. By 9 seconds the
        // mask is hidden, the text has faded to alpha 0 and one track has been played.
        Host.run(5);
        Assert.False(gm.introMask.activeSelf);
        Assert.Equal(0f, text.color.a, 1);
        Assert.Single(music.played);

        hold(KeyCode.RightArrow, 20);
        var brain = Object.FindObjectOfType<CinemachineBrain>();
        // Picking up the last life raises the outro camera's priority to 11 and hands the brain
        // over to OutroCam2.
        Assert.Equal(11, outro.GetComponent<CinemachineVirtualCamera>().Priority);
        Assert.Same(outro.outroCam2, brain.ActiveVirtualCamera);
        Host.run(14);
        // After 14 seconds the mask and text are fully opaque and the music volume is below 1.
        // After 1.5 seconds more the menu scene is loaded.
        Assert.Equal(1f, outro.mask.color.a);
        Assert.Equal(1f, outro.text.color.a);
        Assert.True(music.volume < 1);
        Host.run(1.5f);
        Assert.Equal("MenuScene", activeScene);
    }

    static WaterBehaviour water(float x, int area, bool distance)
    {
        var w = World.node("Water", null, x).AddComponent<WaterBehaviour>();
        w.gameObject.AddComponent<Renderer>();
        w.areaIndex = area;
        // The two flags are always opposite, so each water object builds either the mask texture
        // or the distance texture.
        w.genTex = !distance;
        w.genDistTex = distance;
        return w;
    }

    static Texture2D texture(WaterBehaviour w) => (Texture2D)w.GetComponent<Renderer>().material.GetTexture("_MainTex");

    [Fact]
    public void waterMakesItsMaskAndDistanceTexturesAndTheSnapshotWritesAPng()
    {
        WaterBehaviour mask = null, dist = null;
        WaterSnapshot snap = null;
        start("Area0", () =>
        {
            World.floor(-2, -2, 2, 2);
            World.spawn("", 0, 0);
            mask = water(0, 0, false);
            dist = water(0, 0, true);
            var cam = World.node("WaterCam").AddComponent<Camera>();
            cam.targetTexture = new RenderTexture(8, 4, 0);
            snap = cam.gameObject.AddComponent<WaterSnapshot>();
            // securityCamera is a non-public instance field, so it is set by reflection to the
            // camera rendering into the 8 by 4 texture.
            typeof(WaterSnapshot).GetField("securityCamera", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(snap, cam);
        });
        // Pixel (25 + x, 25 + z) samples tile (x, z). The edge tile (2,-2) is white in the mask,
        // and (3,0), just outside the floor, is black.
        Assert.Equal(Color.white, texture(mask).GetPixel(25 + 2, 25 - 2));
        Assert.Equal(Color.black, texture(mask).GetPixel(25 + 3, 25));
        Assert.Equal(0f, texture(dist).GetPixel(25, 25).r);
        // Distance values grow outside the floor: 0 on the floor, 1/3 one tile past the edge at x
        // = 3, and 1 three tiles past it at x = 5.
        Assert.Equal(1f / 3, texture(dist).GetPixel(25 + 3, 25).r, 3);
        Assert.Equal(1f, texture(dist).GetPixel(25 + 5, 25).r);

        snap.StartCoroutine(snap.SaveCameraView());
        Host.frame();
        var png = File.ReadAllBytes(Host.persistentDataPath + "/camera_image.png");
        // A PNG starts with 0x89 'P' 'N' 'G'. The IHDR width and height are big-endian, so their
        // low bytes at offsets 19 and 23 hold 8 and 4.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
        Assert.Equal(8, png[19]);
        Assert.Equal(4, png[23]);
    }

    [Fact]
    public void waterTexturesFollowTheirAreasRules()
    {
        WaterBehaviour bridged = null, river = null, steep = null;
        // Layer 10 is named "Bridge", and the first floor tile is put on it.
        Host.setLayer("Bridge", 10);
        start("Area0", () =>
        {
            var tiles = World.floor(-2, -2, 2, 2);
            tiles.GetChild(0).gameObject.layer = 10;
            World.spawn("", 0, 0);
            var flow = World.entity<WaterEntity>("River", null, 0, 0);
            // The river entity has one tile of its own at (1,1).
            World.floorTile(World.node("Tiles", flow.transform).transform, 1, 1);
            bridged = water(0, 3, false);
            river = water(0, 4, false);
            steep = water(0, 1, true);
        });
        // In area 3 the texture is bilinear, and the bridge tile at (-2,-2) reads black while its
        // neighbour (-2,-1) reads white.
        Assert.Equal(FilterMode.Bilinear, texture(bridged).filterMode);
        Assert.Equal(Color.black, texture(bridged).GetPixel(25 - 2, 25 - 2));
        Assert.Equal(Color.white, texture(bridged).GetPixel(25 - 2, 25 - 1));
        // In area 4 the river tile (1,1) is clear while ordinary floor stays white.
        Assert.Equal(Color.clear, texture(river).GetPixel(25 + 1, 25 + 1));
        Assert.Equal(Color.white, texture(river).GetPixel(25, 25));
        // Area 1 gives 0.25 one tile past the edge, where area 0 gave 1/3.
        Assert.Equal(0.25f, texture(steep).GetPixel(25 + 3, 25).r, 3);
    }

    [Fact]
    public void gizmosDrawTheTileGridThePathAndTheMoversTiles()
    {
        start("Area0", () =>
        {
            World.buildArea0();
            World.node("Grid", null, 0.4f, 0, 2.6f).AddComponent<TilesDisplayScript>();
        });
        hold(KeyCode.RightArrow, 10);
        // Asks for a path from (0,0) to (0,2), which the asserts find drawn as a flat 0.1-high box
        // on (0,0,2).
        Object.FindObjectOfType<EntityManager>().calculatePath(tile(0, 0), tile(0, 2));
        Host.drawGizmos();
        var grid = Gizmos.drawn.FindAll(s => s.wire && s.size == new Vector3(1, 0.25f, 1));
        // The grid has 50 by 50 wire boxes centred on the node rounded to tiles: (0.4, 2.6) rounds
        // to (0, 3), so centres run from (-25,-22) to (24,27).
        Assert.Equal(2500, grid.Count);
        Assert.True(grid[0].center == new Vector3(-25, 0, -22) && grid[2499].center == new Vector3(24, 0, 27));
        Assert.Contains(Gizmos.drawn, s => s.center == new Vector3(0, 0, 2) && s.size == new Vector3(1, 0.1f, 1));
        // The player's tile is marked with a half-size cube, and its exact position with a red
        // gizmo.
        Assert.Contains(Gizmos.drawn, s => s.center == tile(player) && s.size == Vector3.one * 0.5f);
        Assert.Contains(Gizmos.drawn, s => s.center == player.transform.position && s.color == Color.red);
    }

    [Fact]
    public void aTutorialManagersLockedKeysDoNothing()
    {
        start("Area0", () =>
        {
            World.buildArea0();
            World.node("Tutorial").AddComponent<TutorialManager>().lockedKeys = new List<KeyCode> { KeyCode.Space };
        }, lives: 3);
        // Space is locked, so pressing it records no past life and does not kill the player.
        press(KeyCode.Space);
        Host.run(1.5f);
        Assert.Empty(GameState.getInstance().pastLives);
        Assert.False(player.GetComponent<MovementHandler>().isDead());
        // Backspace is not locked and still opens the undo dialog.
        press(KeyCode.Backspace);
        Assert.True(gm.undoDialog.activeSelf);
    }
}
