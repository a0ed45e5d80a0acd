/*
 * Drives the camera mod through a simulated game loop and checks its effects on the camera, the
 * player, the HUD, the damage text and the config file. A static constructor points the config
 * path at a fresh temp directory and seeds one user option. It then runs Program.Start once while
 * capturing console output, and keeps that log and the rewritten file for the start-up test. Tests
 * change options by rewriting lines and calling SaveSettings, set player or camera fields, and
 * advance with Program.Frame. Since the state persists between tests, most tests reset first with
 * ThirdPerson, and some set changed options back at the end.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

// The plug-in loads once, as the example loads it; the mod's state is static, so each test plays the frames it needs.
public class CameraModTests
{
    /// <summary>
    /// These hold the config path, the console output of Program.Start, and the config text as
    /// Start left it; all three are set once in the static constructor.
    /// </summary>
    private static readonly string configFile, startLog, startFile;
    private static readonly Player player;

    static CameraModTests()
    {
        BepInEx.Paths.ConfigPath = Directory.CreateTempSubdirectory("CameraMod").FullName;
        configFile = Path.Combine(BepInEx.Paths.ConfigPath, "CameraMod.Renrara_.cfg");
        // Seeds a non-default first-person FOV so the start-up test can check that Start keeps a
        // user's value while writing the options the file lacks.
        File.WriteAllText(configFile, "[Camera Options]\nFirst Person FOV: = 100\n");
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Output is redirected only around Program.Start and restored right after, so startLog
        // holds just the start-up lines, such as the FOV values the first test looks for.
        Console.SetOut(log);
        Program.Start();
        Console.SetOut(console);
        startLog = log.ToString();
        // Read after Start so it reflects the file as the mod rewrote it.
        startFile = File.ReadAllText(configFile);
        player = Program.player;
    }

    /// <summary>
    /// For each "key = value" option, replaces the first line starting with the text before '='
    /// (trailing space included) with the whole option; e.g. "First Person FOV: = 85" replaces the
    /// line "First Person FOV: = 100". If no line matches, FindIndex gives -1 and the assignment
    /// throws. Only the file changes; the mod sees it after SaveSettings.
    /// </summary>
    private static void Edit(params string[] options)
    {
        string[] lines = File.ReadAllLines(configFile);
        foreach (string option in options)
            lines[Array.FindIndex(lines, l => l.StartsWith(option.Substring(0, option.IndexOf('='))))] = option;
        File.WriteAllLines(configFile, lines);
    }

    /// <summary>
    /// SaveSettings is what makes the mod reload the file, as
    /// SavingTheGamesSettings_ReloadsTheConfig shows.
    /// </summary>
    private static void Options(params string[] options)
    {
        Edit(options);
        Program.settings.SaveSettings();
    }

    /// <summary>
    /// attackHold is passed to every frame, so a bow stays drawn across the whole run.
    /// </summary>
    private static void Frames(int count, bool attackHold = false)
    {
        for (int i = 0; i < count; i++)
            Program.Frame(attackHold);
    }

    /// <summary>
    /// Resets the player fields other tests change (view, left item, ship, dodge, swimming), moves
    /// the camera out to distance 4 and plays two frames, so each test starts from the same
    /// third-person state whatever ran before.
    /// </summary>
    private static void ThirdPerson()
    {
        player.m_eye.rotation = player.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        player.m_leftItem = null;
        player.m_controlledShip = null;
        player.m_inDodge = player.m_swimming = false;
        Program.gameCamera.m_distance = 4f;
        Frames(2);
    }

    /// <summary>
    /// Only zooms in to distance 0; it relies on a prior ThirdPerson for the rest of the player
    /// state.
    /// </summary>
    private static void FirstPerson()
    {
        Program.gameCamera.m_distance = 0f;
        Frames(2);
    }

    private static void Equip(ItemDrop.ItemData.ItemType type)
    {
        player.m_leftItem = new ItemDrop.ItemData();
        player.m_leftItem.m_shared.m_itemType = type;
    }

    private static float Fov
    {
        get { return Program.gameCamera.m_camera.fieldOfView; }
    }

    /// <summary>
    /// Setup runs after the reset so its change survives into the frames. The method then settles
    /// at the given distance, turns only the eye and plays one frame, returning how far the body
    /// followed. In first person, looking to 90 leaves the body at 50, while looking to 30 leaves
    /// it at 0.
    /// </summary>
    private static float BodyYawAfterLooking(float yaw, float distance, Action setup = null)
    {
        ThirdPerson();
        setup?.Invoke();
        Program.gameCamera.m_distance = distance;
        Frames(2);
        player.m_eye.rotation = Quaternion.Euler(0f, yaw, 0f);
        Frames(1);
        return player.m_body.rotation.eulerAngles.y;
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        // Compares by the sum of the absolute differences of the three components; a total under
        // 0.001 passes.
        Assert.True(Math.Abs(expected.x - actual.x) + Math.Abs(expected.y - actual.y) + Math.Abs(expected.z - actual.z) < 0.001f, expected + " != " + actual);
    }

    private static void Shadows(ShadowCastingMode mode, GameObject helmet)
    {
        // Every renderer on the helmet or its children must have the given mode.
        Assert.All(helmet.GetComponentsInChildren<Renderer>(), r => Assert.Equal(mode, r.shadowCastingMode));
    }

    [Fact]
    public void Start_WritesEveryOptionAndKeepsTheUsersValue()
    {
        // The seeded 100 survives Start, while the untouched third-person FOV comes out at 65.
        Assert.Contains("1ST FOV:100", startLog);
        Assert.Contains("3RD FOV:65", startLog);
        string[] lines = startFile.Split('\n');
        // Section headers must appear in exactly this order.
        Assert.Equal(new[] { "[Camera Options]", "[GUI Options]", "[Other Options]", "[General]", "[Options]" }, lines.Where(l => l.StartsWith("[")));
        Assert.Equal(16, lines.Count(l => l.Contains(" = ")));
        Assert.Contains("First Person FOV: = 100", lines);
        Assert.Contains("Third Person FOV: = 65", lines);
        Assert.Contains("## First person field of view, game's default is 65", lines);
        Assert.Equal(16, Harmony.GetAllPatchedMethods().Count());
    }

    [Fact]
    public void ZoomingAllTheWayIn_PutsTheCameraAtTheEyes()
    {
        Options("First Person FOV: = 85", "Smooth camera = false");
        ThirdPerson();
        // In third person the camera sits 4 units behind at height 1.7 and uses the third-person
        // FOV of 65.
        Near(new Vector3(0f, 1.7f, -4f), Program.gameCamera.m_camera.transform.position);
        Assert.Equal(65f, Fov);
        FirstPerson();
        Assert.Equal(0f, Program.gameCamera.m_distance);
        Assert.Equal(0.1f, Program.gameCamera.m_nearClipPlaneMin);
        Assert.Equal(0.1f, Program.gameCamera.m_nearClipPlaneMax);
        // At distance 0 with smoothing off, the camera rises to 1.95 and moves 0.071 forward, and
        // the first-person FOV applies.
        Near(new Vector3(0f, 1.95f, 0.071f), Program.gameCamera.m_camera.transform.position);
        Assert.Equal(85f, Fov);
    }

    [Fact]
    public void SmoothCamera_KeepsTheGamesHeightUnlessAimingOrSwimming()
    {
        Options("Smooth camera = true");
        ThirdPerson();
        FirstPerson();
        // With smoothing on, first person keeps height 1.7; swimming, or drawing a bow, switches
        // it to 1.95.
        Near(new Vector3(0f, 1.7f, 0.071f), Program.gameCamera.m_camera.transform.position);
        player.m_swimming = true;
        Frames(1);
        Near(new Vector3(0f, 1.95f, 0.071f), Program.gameCamera.m_camera.transform.position);
        ThirdPerson();
        FirstPerson();
        Equip(ItemDrop.ItemData.ItemType.Bow);
        Frames(1, true);
        Near(new Vector3(0f, 1.95f, 0.071f), Program.gameCamera.m_camera.transform.position);
        // Turns smoothing back off for the tests that don't set it.
        Options("Smooth camera = false");
    }

    [Fact]
    public void BowZoom_EasesToTheBowFovWhileDrawnAndBack()
    {
        Options("First Person FOV: = 85", "Bow Zoom : = true", "Bow Zoom FOV: = 40", "Bow Zoom Speed: = 2");
        ThirdPerson();
        FirstPerson();
        // Eye turned to 30 so the bone check has a nonzero reference; bone 1 is expected at 120.
        player.m_eye.rotation = Quaternion.Euler(0f, 30f, 0f);
        Equip(ItemDrop.ItemData.ItemType.Bow);
        Frames(4, true);
        // Halfway from 85 to 40 after four held frames at speed 2. Twelve more reach 40; after
        // release it takes five frames back to 62.5 and four more to 85.
        Assert.Equal(62.5f, Fov, 3);
        Assert.Equal(120f, player.m_visEquipment.m_bodyModel.bones[1].rotation.eulerAngles.y, 3);
        Frames(12, true);
        Assert.Equal(40f, Fov, 3);
        Frames(5);
        Assert.Equal(62.5f, Fov, 3);
        Frames(4);
        Assert.Equal(85f, Fov);
    }

    [Fact]
    public void BowZoom_OnlyWithTheOptionABowAndInFirstPerson()
    {
        // With the option off, a drawn bow leaves the first-person FOV alone.
        Options("First Person FOV: = 85", "Bow Zoom : = false", "Bow Zoom FOV: = 40", "Bow Zoom Speed: = 2");
        ThirdPerson();
        FirstPerson();
        Equip(ItemDrop.ItemData.ItemType.Bow);
        Frames(4, true);
        Assert.Equal(85f, Fov);
        Options("Bow Zoom : = true");
        ThirdPerson();
        FirstPerson();
        Equip(ItemDrop.ItemData.ItemType.Shield);
        Frames(4, true);
        Assert.Equal(85f, Fov);
        Equip(ItemDrop.ItemData.ItemType.Bow);
        Frames(4, true);
        // Moving out while drawing switches straight to the third-person 65, and moving back in
        // gives 85 on the next frame, with no easing.
        Program.gameCamera.m_distance = 4f;
        Frames(1, true);
        Assert.Equal(65f, Fov);
        Program.gameCamera.m_distance = 0f;
        Frames(1, true);
        Assert.Equal(85f, Fov);
    }

    [Fact]
    public void FpvMouseSensitivity_InFirstPersonOnlyWithTheOption()
    {
        // The game's own sensitivity, which third person must bring back.
        Program.settings.m_mouseSensitivity = 2f;
        Options("Change FPV mouse sensitivity = true", "FPV mouse sensitivity = 0.5");
        ThirdPerson();
        FirstPerson();
        Assert.Equal(0.5f, PlayerController.m_mouseSens);
        ThirdPerson();
        Assert.Equal(2f, PlayerController.m_mouseSens);
        Options("Change FPV mouse sensitivity = false");
        // With the option off, a value set directly must pass through first person untouched.
        PlayerController.m_mouseSens = 3f;
        FirstPerson();
        Assert.Equal(3f, PlayerController.m_mouseSens);
    }

    [Fact]
    public void Body_TurnsWithTheHeadPastTheTurnRange()
    {
        Assert.Equal(50f, BodyYawAfterLooking(90f, 0f), 3);
        Assert.Equal(50f, player.transform.rotation.eulerAngles.y, 3);
        // Yaws the player back to 0 and plays one frame with (0,0,1) as Program.Frame's second
        // argument; the player must end facing 50 again rather than keep the reset.
        player.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        Program.Frame(false, new Vector3(0f, 0f, 1f));
        Assert.Equal(50f, player.transform.rotation.eulerAngles.y, 3);
    }

    [Fact]
    public void Body_StaysWithinTheTurnRangeInThirdPersonOnAShipOrDodging()
    {
        // 30 lies inside the turn range, so the body stays at 0. The other cases look to 90, but
        // in third person, on a ship or while dodging the body still doesn't turn.
        Assert.Equal(0f, BodyYawAfterLooking(30f, 0f), 3);
        Assert.Equal(0f, BodyYawAfterLooking(90f, 4f), 3);
        Assert.Equal(0f, BodyYawAfterLooking(90f, 0f, () => player.m_controlledShip = new GameObject("Karve").AddComponent<Ship>()), 3);
        Assert.Equal(0f, BodyYawAfterLooking(90f, 0f, () => player.m_inDodge = true), 3);
    }

    [Fact]
    public void SlightlyTaller_InFirstPersonOnlyWithTheOption()
    {
        Options("Slightly Taller = false");
        ThirdPerson();
        FirstPerson();
        Assert.Equal(new Vector3(1f, 1f, 1f), player.transform.localScale);
        // With the option off, the LOD reference point keeps its original value.
        Assert.Equal(player.m_originalLocalRef, player.m_lodGroup.localReferencePoint);
        Options("Slightly Taller = true");
        // One frame applies the option without re-entering first person, scaling y by 1.06.
        Frames(1);
        Assert.Equal(new Vector3(1f, 1.06f, 1f), player.transform.localScale);
        ThirdPerson();
        Assert.Equal(new Vector3(1f, 1f, 1f), player.transform.localScale);
    }

    [Fact]
    public void Helmet_CastsOnlyItsShadowInFirstPerson()
    {
        VisEquipment vis = player.m_visEquipment;
        vis.m_helmetItem = "HelmetBronze";
        ThirdPerson();
        Shadows(ShadowCastingMode.On, vis.m_helmetItemInstance);
        // A second VisEquipment, not the player's, with the same helmet; in first person it must
        // keep casting normal shadows.
        VisEquipment other = new GameObject("Greydwarf").AddComponent<VisEquipment>();
        other.m_helmetItem = "HelmetBronze";
        Program.gameCamera.m_distance = 0f;
        Frames(1);
        other.Update();
        Shadows(ShadowCastingMode.On, other.m_helmetItemInstance);
        Frames(1);
        Shadows(ShadowCastingMode.ShadowsOnly, vis.m_helmetItemInstance);
        // The helmet prefab in ObjectDB is also left as it was, so only the player's instance
        // changes.
        Shadows(ShadowCastingMode.On, ObjectDB.instance.m_items[0]);
        ThirdPerson();
        Shadows(ShadowCastingMode.On, vis.m_helmetItemInstance);
        // Clears the helmet so later tests' frames don't carry it.
        vis.m_helmetItem = "";
    }

    [Fact]
    public void DamageText_LargerLongerAndYourOwnAtTheBottomInFirstPerson()
    {
        Options("DamageText font size = 28", "DamageText delay = 0.5");
        DamageText text = Program.damageText;
        ThirdPerson();
        FirstPerson();
        text.m_worldTexts.Clear();
        Camera camera = Program.gameCamera.m_camera;
        // Expected spot: 50 pixels left of centre, 10% up from the bottom, one unit in front of
        // the camera.
        Vector3 bottom = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth * 0.5f - 50f, camera.pixelHeight * 0.1f, 1f));
        text.AddInworldText(DamageText.TextType.Normal, new Vector3(20f, 1f, 0f), 20f, 35f, false);
        text.AddInworldText(DamageText.TextType.Normal, player.transform.position, 50f, 12f, true);
        text.AddInworldText(DamageText.TextType.Blocked, new Vector3(5f, 1f, 0f), 5f, 0f, false);
        // The far hit keeps its place at the configured size. The text marked true at the player's
        // position and the blocked text both go to the bottom spot, and the first of those is half
        // size.
        Assert.Equal(new[] { 28, 14, 28 }, text.m_worldTexts.Select(t => t.m_fontSize));
        Assert.Equal(new[] { new Vector3(20f, 1f, 0f), bottom, bottom }, text.m_worldTexts.Select(t => t.m_worldPos));
        // With the 0.5 delay, all three texts remain after 12 frames and are gone after 13.
        Frames(12);
        Assert.Equal(3, text.m_worldTexts.Count);
        Frames(1);
        Assert.Empty(text.m_worldTexts);
    }

    [Fact]
    public void DamageText_AsTheGameHasItInThirdPersonOrWithoutACamera()
    {
        Options("DamageText font size = 28", "DamageText delay = 0.5");
        DamageText text = Program.damageText;
        ThirdPerson();
        text.m_worldTexts.Clear();
        // Fixed at 20 so the expected sizes don't depend on earlier tests.
        text.m_largeFontSize = 20;
        text.AddInworldText(DamageText.TextType.Normal, new Vector3(0f, 1f, 0f), 0f, 12f, true);
        // Third person gives 16 here, keeps the given position, and the text is gone within 7
        // frames, sooner than first person's 13.
        Assert.Equal(16, text.m_worldTexts[0].m_fontSize);
        Assert.Equal(new Vector3(0f, 1f, 0f), text.m_worldTexts[0].m_worldPos);
        Frames(7);
        Assert.Empty(text.m_worldTexts);
        FirstPerson();
        text.m_largeFontSize = 20;
        // Without a GameCamera instance, first person keeps the game's size and position too. The
        // instance is restored right after the call so later frames and tests have a camera.
        GameCamera.instance = null;
        text.AddInworldText(DamageText.TextType.Normal, new Vector3(0f, 1f, 0f), 0f, 12f, true);
        GameCamera.instance = Program.gameCamera;
        Assert.Equal(20, text.m_worldTexts[0].m_fontSize);
        Assert.Equal(new Vector3(0f, 1f, 0f), text.m_worldTexts[0].m_worldPos);
    }

    [Fact]
    public void ShipControls_SitLowInFirstPerson()
    {
        ThirdPerson();
        player.m_controlledShip = new GameObject("Karve").AddComponent<Ship>();
        Frames(1);
        // Third person leaves the ship controls at (960, 540); first person moves them down to y
        // 216.
        Near(new Vector3(960f, 540f, 0f), Program.hud.m_shipControlsRoot.transform.position);
        FirstPerson();
        Near(new Vector3(960f, 216f, 0f), Program.hud.m_shipControlsRoot.transform.position);
    }

    [Fact]
    public void SavingTheGamesSettings_ReloadsTheConfig()
    {
        Options("First Person FOV: = 85", "Bow Zoom : = false");
        ThirdPerson();
        FirstPerson();
        // Only the file changes: a frame keeps 85 until SaveSettings reloads it.
        Edit("First Person FOV: = 100");
        Frames(1);
        Assert.Equal(85f, Fov);
        Program.settings.SaveSettings();
        Frames(1);
        Assert.Equal(100f, Fov);
        // Puts back 85 for the tests that follow.
        Options("First Person FOV: = 85");
    }

    [Fact]
    public void GameStart_TurnsCamCullOffOnEveryMaterial()
    {
        // Created before the Game component, so the test checks that a material which already
        // exists is reached.
        Material sky = new Material();
        sky.SetFloat("_CamCull", 1f);
        // Only the Game component is added; the material isn't attached to anything, yet its
        // _CamCull must then read 0.
        new GameObject("_GameMain").AddComponent<Game>();
        Assert.Equal(0f, sky.GetFloat("_CamCull"));
    }
}
